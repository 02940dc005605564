/*
 * Runs an XNL client over TCP, with the shared _state field steering two worker threads. Connect
 * opens the socket and starts a reader thread and a retry thread. The reader parses each incoming
 * message and drives the handshake: master discovery, then the auth key exchange, then a
 * connection reply whose deciphered seed must match the seed sent. After that it acks data
 * messages and raises events. Send stamps addresses and transaction ids and records messages that
 * need an answer; the retry thread resends those every 500 ms until they are answered or have gone
 * out four times.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace Garlevik.Xnl
{
	using Message = Messages.XnlMessage;

	public sealed class Xnl : IXnl
	{
		/// <summary>
		/// Volatile because the caller's thread and both worker threads read and write it without a
		/// lock. WaitConnect is the stop signal for both loops.
		/// </summary>
		private volatile XnlState _state = XnlState.WaitConnect;
		private TcpClient _client;
		private string _radio;
		private NetworkStream _stream;
		private Thread _messageThread;
		private Thread _cleanupThread;
		private string _authKey = string.Empty;
		private string _delta = string.Empty;
		private byte _transactionIdBase;
		private byte _transactionId;
		private byte _xnlFlags;
		private ushort _master = 0;
		private ushort _xnlAddress = 0;
		/// <summary>
		/// Holds the enciphered seed sent in the connection request, so the reply's deciphered seed
		/// can be compared with it.
		/// </summary>
		private uint[] _encryptedSeed = new uint[2];

		public Xnl(string ip, string authKey, string delta)
		{
			if (string.IsNullOrEmpty(ip) || string.IsNullOrEmpty(authKey) || string.IsNullOrEmpty(delta))
			{
				throw new ArgumentException();
			}

			_authKey = authKey;
			_delta = delta;

			Init(ip);
		}

		public bool Connected
		{
			get { return _state == XnlState.Connected; }
		}

		public event ErrorDelegate OnError;
		public event OnConnectDelegate OnConnect;
		public event SysMapBroadcastDelegate OnSysMapReceived;
		public event MessageReceivedDelegate OnMessageReceived;

		public void Connect()
		{
			try
			{
				_client = new TcpClient();
				// Waits at most 5 seconds for the TCP connect to port 8002. On timeout the socket
				// is closed and XnlConnectionException is thrown.
				IAsyncResult iar = _client.BeginConnect(_radio, 8002, null, null);
				bool success = iar.AsyncWaitHandle.WaitOne(5000, true);
				if (!success)
				{
					_client.Close();
					throw new Exceptions.XnlConnectionException();
				}

				_client.EndConnect(iar);
				_stream = _client.GetStream();

				_state = XnlState.DiscoverMaster;
				_messageThread = new Thread(MessageReaderThread);
				_messageThread.Name = "Message Reader";
				_messageThread.Start();
				_cleanupThread = new Thread(CleanupThread);
				_cleanupThread.Name = "Cleanup";
				_cleanupThread.Start();
			}
			catch (Exceptions.XnlConnectionException)
			{
				// Rethrown as is so the general handler below does not wrap the timeout again;
				// that handler closes the socket and wraps any other failure.
				throw;
			}
			catch (Exception e)
			{
				_client.Close();
				throw new Exceptions.XnlConnectionException("Connection failed", e);
			}
		}

		public void Disconnect()
		{
			// State is set to WaitConnect before the socket closes. The reader's blocked read then
			// fails, and its handler sees the stop state, so it skips OnError and a second
			// Disconnect. The call does nothing when already disconnected.
			if (_state != XnlState.WaitConnect)
			{
				_state = XnlState.WaitConnect;
				_client.Close();
				_client = null;
			}
		}

		/// <summary>
		/// Holds messages awaiting an ack or reply, keyed by transaction id. Its lock also guards
		/// the transaction id and flag counters, which advance only inside Send.
		/// </summary>
		private readonly Dictionary<ushort, Messages.XnlMessage> _sentMessages = new Dictionary<ushort, Messages.XnlMessage>();

		public void Send(Messages.XnlMessage message, MessageSendStatusDelegate callback)
		{
			lock (_sentMessages)
			{
				message.SourceAddr = _xnlAddress;

				if (message.DestinationAddr == 0)
					message.DestinationAddr = _master;

				// Ids are assigned only once connected, and only to messages that have none, so
				// handshake messages go out with id 0. Acks keep the id of the message they
				// answer, and master queries are never tracked.
				if (message.TransactionId == 0 && !_sentMessages.ContainsKey(message.TransactionId)
						&& _state == XnlState.Connected
						&& !(message is Messages.XnlDataMsgAck) && !(message is Messages.XnlDeviceMasterQuery))
				{
					message.TransactionId = NextTransactionId();
				
					if (message is Messages.XnlDataMessage)
					{
							message.XnlFlag = NextXnlFlags();
					}
				}

				byte[] buffer = new byte[message.MsgLength + 2];
				Util.Write(message, buffer, 0, ByteOrder.BigEndian, true);
				_stream.Write(buffer, 0, buffer.Length);
                // A resend from the cleanup thread finds its id already present, so it is not
                // added again and keeps its first callback.
                if (!_sentMessages.ContainsKey(message.TransactionId)
                    && !(message is Messages.XnlDataMsgAck) && !(message is Messages.XnlDeviceMasterQuery))
                {
                    message.SentCount = 1;
                    message.Callback = callback;
                    _sentMessages.Add(message.TransactionId, message);
                }

				// Restarts the 500 ms retry timer and bumps SentCount, so a newly tracked message
				// ends the first send with a count of 2.
				message.TimeTickSent = Environment.TickCount;
			}
		}

		public void Join()
		{
			_messageThread.Join();
		}

		public void Join(int timeout)
		{
			_messageThread.Join(timeout);
		}

		private void Init(string ip)
		{
			_radio = ip;
			_state = XnlState.WaitConnect;
		}

		private void MessageReaderThread()
		{
			try
			{
				while (_state != XnlState.WaitConnect)
				{
					if (_state == XnlState.WaitConnect)
					{
						Thread.Sleep(100);
						continue;
					}

					Message message = ReadXnlMessage();
					ProcessMessage(message);

					// Until a master status broadcast arrives, a master query goes out after each
					// message read, at most once every 5 seconds.
					if (_state == XnlState.DiscoverMaster)
					{
						SendDeviceMasterQuery();
						Thread.Sleep(5000);
					}
				}
			}
			catch (Exception e)
			{
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
				if (_state != XnlState.WaitConnect)
				{
					if (OnError != null)
					{
						OnError.Invoke(XnlError.ConnectionFailure);
					}
					Disconnect();
				}
			}
		}

		private void CleanupThread()
		{
			while (_state != XnlState.WaitConnect)
			{
				try
				{
					lock (_sentMessages)
					{
						// RemoveSentMessage changes the dictionary during this foreach, so the
						// enumerator throws InvalidOperationException on its next step. The catch
						// below ends that pass, and the next pass runs after the 100 ms sleep.
						// Monitor locks are reentrant, so nested Send calls can take the same
						// lock.
						foreach (ushort key in _sentMessages.Keys)
						{
							Message message;
							bool success = _sentMessages.TryGetValue(key, out message);
							if (!success)
							{
								continue;
							}
							// The count reaches 5 after the first send and three resends (2, 3, 4,
							// 5), so a message goes out four times before its callback receives
							// Failed.
							if (message.SentCount == 5)
							{
								RemoveSentMessage(message.TransactionId, SendStatus.Failed);
								continue;
							}
							if (message.TimeTickSent != 0 && Environment.TickCount - message.TimeTickSent > 500)
							{
								Send(message, message.Callback);
							}
						}
					}
				}
				catch (InvalidOperationException) { }

				Thread.Sleep(100);
			}
		}

		private void ProcessMessage(Message message)
		{
			// A null returned for an unknown opcode matches none of these tests and is dropped.
			if (message is Messages.XnlDataMsgAck)
			{
				RemoveSentMessage(message.TransactionId, SendStatus.Success);
			}
			else if (message is Messages.XnlDataMessage)
			{
				Messages.XnlDataMsgAck dataMsgAck = new Messages.XnlDataMsgAck();
				dataMsgAck.TransactionId = message.TransactionId;
				dataMsgAck.XnlFlag = message.XnlFlag;
				dataMsgAck.DestinationAddr = message.SourceAddr;
				Send(dataMsgAck, null);
				if (OnMessageReceived != null)
				{
					OnMessageReceived.Invoke(message);
				}
			}
			else if (message is Messages.XnlAuthKeyReply)
			{
				// Removing the auth key request first frees transaction id 0, which the connection
				// request sent next also uses. Without that, Send would find the key taken and
				// would not track the request.
				RemoveSentMessage(message.TransactionId, SendStatus.Success);
				Messages.XnlAuthKeyReply authKeyReply = (Messages.XnlAuthKeyReply)message;
				_xnlAddress = authKeyReply.TemporaryXnlAddress;
				SendConnectionRequest(authKeyReply.AuthenticationSeed);
			}
			else if (message is Messages.XnlConnectionReply)
			{
				RemoveSentMessage(message.TransactionId, SendStatus.Success);
				Messages.XnlConnectionReply connReply = (Messages.XnlConnectionReply)message;

				if (connReply.ResultCode == (byte)ConnectionResultCode.Failure)
				{
					RaiseError(XnlError.ConnectionFailure);
					return;
				}

				// The reply seed is deciphered with the same key and delta and must equal the seed
				// this client enciphered. A mismatch or a failure result code raises
				// ConnectionFailure and leaves the state at Connecting.
				uint[] decipheredSeed = new uint[2];
				uint[] replySeed = new uint[2];
				replySeed[0] = BitConverter.ToUInt32(Util.ExtractBytes(connReply.EncryptedSeed, 0, ByteOrder.BigEndian, 4), 0);
				replySeed[1] = BitConverter.ToUInt32(Util.ExtractBytes(connReply.EncryptedSeed, 4, ByteOrder.BigEndian, 4), 0);
				Util.Decipher(replySeed, ref decipheredSeed, _authKey, _delta);
				if (_encryptedSeed[0] != decipheredSeed[0] || _encryptedSeed[1] != decipheredSeed[1])
				{
					RaiseError(XnlError.ConnectionFailure);
					return;
				}

				_xnlAddress = connReply.AssignedXnlAddress;
				_transactionIdBase = connReply.TransactionIdBase;
				_state = XnlState.Connected;
				if (OnConnect != null)
				{
					OnConnect.Invoke();
				}
			}
			else if (message is Messages.XnlMasterStatusBroadcast)
			{
				// Ignored once connected; before that, each broadcast records the master and sends
				// a new auth key request.
				if (_state != XnlState.Connected)
				{
					Messages.XnlMasterStatusBroadcast masterStatus = (Messages.XnlMasterStatusBroadcast)message;
					_master = masterStatus.SourceAddr;
					SendAuthKeyRequest();
					_state = XnlState.Connecting;
				}
			}
			else if (message is Messages.XnlSysmapBroadcast)
			{
				Messages.XnlSysmapBroadcast sysmapBroadcast = (Messages.XnlSysmapBroadcast)message;
				if (OnSysMapReceived != null)
				{
					OnSysMapReceived.Invoke(sysmapBroadcast.SysmapArray);
				}
			}
		}

		private void RemoveSentMessage(ushort transactionId, SendStatus status)
		{
			lock (_sentMessages)
			{
				Message msg;
				bool success = _sentMessages.TryGetValue(transactionId, out msg);
				if (success)
				{
					if (msg != null && _sentMessages.Remove(transactionId))
					{
						if (msg.Callback != null)
						{
							msg.Callback.Invoke(msg, status);
						}
					}
				}
			}
		}

		private Message ReadXnlMessage()
		{
			byte[] buffer;
			int bytesRead;
			int count;
			Message message = new Message();
			// Reads the fixed 14-byte header first. Read can return fewer bytes than asked, so it
			// loops, and a return of 0 means the peer closed.
			buffer = new byte[message.MsgLength + 2];
			bytesRead = 0;
			while (bytesRead < buffer.Length)
			{
				count = _stream.Read(buffer, bytesRead, buffer.Length - bytesRead);
				if (count == 0)
				{
					throw new IOException("Connection closed by remote device");
				}
				bytesRead += count;
			}
			Util.Read(message, buffer, 0, ByteOrder.BigEndian, false);

			Message newMessage = null;
			switch ((XnlOpcode)message.XnlOpcode)
			{
				case XnlOpcode.XnlDataMsg:
					newMessage = new Messages.XnlDataMessage();
					((Messages.XnlDataMessage)newMessage).Payload = new byte[message.PayloadLength];
					break;
				case XnlOpcode.XnlDataMsgAck:
					newMessage = new Messages.XnlDataMsgAck();
					break;
				case XnlOpcode.XnlDeviceAuthKeyReply:
					newMessage = new Messages.XnlAuthKeyReply();
					break;
				case XnlOpcode.XnlDeviceConnReply:
					newMessage = new Messages.XnlConnectionReply();
					break;
				case XnlOpcode.XnlDeviceSysmapBrdcst:
					newMessage = new Messages.XnlSysmapBroadcast();
					break;
				case XnlOpcode.XnlMasterStatusBroadcast:
					newMessage = new Messages.XnlMasterStatusBroadcast();
					break;
			}

			// The payload is consumed even for unknown opcodes, so the stream stays aligned on the
			// next header.
			buffer = new byte[message.PayloadLength];
			bytesRead = 0;
			while (bytesRead < buffer.Length)
			{
				count = _stream.Read(buffer, bytesRead, buffer.Length - bytesRead);
				if (count == 0)
				{
					throw new IOException("Connection closed by remote device");
				}
				bytesRead += count;
			}

			if (newMessage != null)
			{
				newMessage.Copy(message);
				Util.Read(newMessage, buffer, 0, ByteOrder.BigEndian, false);
			}

			return newMessage;
		}

		private void SendConnectionRequest(byte[] authSeed)
		{
			Messages.XnlConnectionRequest connRequest = new Messages.XnlConnectionRequest();
			connRequest.PreferredXnlAddress = _xnlAddress;
			connRequest.DestinationAddr = _master;

			// Each 4-byte half of the seed goes through ReverseBytes before BitConverter reads it
			// in host order; this changes the reply's own array. The enciphered words are written
			// back with their GetBytes output reversed, which on a little-endian host stores each
			// word most significant byte first.
			Util.ReverseBytes(authSeed, 0, 4);
			Util.ReverseBytes(authSeed, 4, 4);

			uint[] clearSeed = new uint[2];
			clearSeed[0] = BitConverter.ToUInt32(authSeed, 0);
			clearSeed[1] = BitConverter.ToUInt32(authSeed, 4);
			Util.Encipher(clearSeed, ref _encryptedSeed, _authKey, _delta);
			Array.Copy(BitConverter.GetBytes(_encryptedSeed[0]).Reverse().ToArray(), 0, connRequest.AuthenticationKey, 0, 4);
			Array.Copy(BitConverter.GetBytes(_encryptedSeed[1]).Reverse().ToArray(), 0, connRequest.AuthenticationKey, 4, 4);

			Send(connRequest, Handle_MessageSendStatus);
		}

		private void SendAuthKeyRequest()
		{
			Messages.XnlMessage authKeyRequest = new Messages.XnlAuthKeyRequest();
			authKeyRequest.DestinationAddr = _master;
			Send(authKeyRequest, Handle_MessageSendStatus);
		}

		private void SendDeviceMasterQuery()
		{
			Message queryMessage = new Messages.XnlDeviceMasterQuery();
			Send(queryMessage, null);
		}

		private void Handle_MessageSendStatus(Messages.XnlMessage message, SendStatus status)
		{
			if (status == SendStatus.Failed)
			{
				RaiseError(XnlError.NoReply);
			}
		}

		private void RaiseError(XnlError error)
		{
			if (OnError != null)
			{
				OnError.Invoke(error);
			}
		}

		/// <summary>
		/// The counter runs 1 to 255 and then wraps to 0, and sits in the low byte under the base.
		/// For example, with base 0x12 and counter 0xFF the next id is 0x1200.
		/// </summary>
		private ushort NextTransactionId()
		{
			if (_transactionId < 0xFF)
			{
				_transactionId++;
			}
			else
			{
				_transactionId = 0;
			}
			return (ushort)((_transactionIdBase << 8) | _transactionId);
		}

		private byte NextXnlFlags()
		{
			if (_xnlFlags < 7)
			{
				_xnlFlags++;
			}
			else
			{
				_xnlFlags = 0;
			}
			return _xnlFlags;
		}
	}
}
