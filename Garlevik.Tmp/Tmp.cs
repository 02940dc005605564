/*
 * Sends and receives protocol messages over one UDP socket. Connect binds the socket and starts a
 * background thread that parses each datagram into a Message and raises OnMessageReceived. Send
 * builds a text Message with the next sequence number, and SendAck answers a received message at
 * its source endpoint. Connect must come before Send, SendAck and Join, and Disconnect ends the
 * receiver thread by closing the socket.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;

namespace Garlevik.Tmp
{
	public delegate void MessageReceivedDelegate(Message message, object state);
	public delegate void AckDelegate(AckStatus status);
	
	#region Enums
	public enum Capability : byte
	{
		Limited = 0,
		Internal = 1,
		External = 2,
		Full = 3
	}
	
	public enum PduTypeEnum : byte
	{
		Message = 0x0,
		Acknowledgment = 0xF
	}
	
	public enum EncodingEnum : byte
	{
		UnicodeLE = 4
	}
	
	public enum AckStatus : byte
	{
		Success = 0
	}
	#endregion
	
	
	#region Interface
	public interface ITmp
	{
		event MessageReceivedDelegate OnMessageReceived;
		
		void Send(int radioID, string text, AckDelegate callback, object state);
		void Send(IPAddress address, string text, AckDelegate callback, object state);
		void Send(int groupID, string text);
		void SendAck(Message message);
		
		void Connect(string localIPAddress, int port);
		void Disconnect();
		
		void Join();
	}
	#endregion
	
	
	#region Class Declarations
	public class Tmp : ITmp
	{
		/// <summary>
		/// Sequence numbers wrap within 0 to 127, matching the seven sequence bits a Message can
		/// carry.
		/// </summary>
		const int MAX_SEQ_NUM = 127;
		int _port = 4007;
		IPAddress _localIP = null;
		UdpClient _udp = null;
		Thread _receiver = null;
		
		IDictionary<long, object> _sentMessages = new Dictionary<long, object>();
		public event MessageReceivedDelegate OnMessageReceived;
		
		byte _caiNetworkID = 12;
		byte _caiGroupNetworkID = 225;
		byte _seqNum = 0;
		
		public Tmp(byte caiNetworkID, byte caiGroupNetworkID)
		{
			_caiNetworkID = caiNetworkID;
			_caiGroupNetworkID = caiGroupNetworkID;
		}
		
		void ReceiverThread()
		{
			// The socket is captured locally so that after Disconnect replaces _udp with null, the
			// mismatch shows that the close was deliberate.
			UdpClient udp = _udp;
			while(true)
			{
				IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
				
				try
				{
					byte[] data = udp.Receive(ref endpoint);
					ProcessMessage(data, endpoint);
				}
				catch
				{
					// We are closing the receiver thread; any other error leaves it receiving
					if (udp != _udp)
					{
						return;
					}
				}
			}
		}
		
		void ProcessMessage(byte[] data, IPEndPoint endPoint)
		{
			Message message;
			
			try
			{
				message = Message.ReadFromByteArray(data);
			}
			catch
			{
				// Datagrams that do not hold a complete message are dropped
				return;
			}
			
			// The source endpoint is stored on the message so SendAck can reply to it.
			message.FromIPAddress = endPoint.Address;
			message.FromPort = endPoint.Port;
			
			// Handlers run on the receiver thread, so a slow handler delays reading further
			// datagrams.
			if (OnMessageReceived != null)
			{
				OnMessageReceived(message, null);
			}	
		}
		
		#region ITmp Members
		public void Send(IPAddress address, string text, AckDelegate callback, object state)
		{
			Message message = new Message(PduTypeEnum.Message, false);
			UnicodeEncoding encoder = new UnicodeEncoding(false, false);
			
			// Each Send uses a fresh sequence number, and the first call after construction gets
			// 1.
			message.SequenceNumber = NextSeqNumber();
			message.Payload = encoder.GetBytes(text);
			
			// An acknowledgment is requested exactly when a callback is given.
			if (callback != null)
			{
				message.RequestAck = true;
			}
			else
			{
				message.RequestAck = false;	
			}
			
			byte[] data = message.ToByteArray();
			// The destination port is the same port the local socket was bound to in Connect.
			_udp.Send(data, data.Length, new IPEndPoint(address, _port));
		}

		public void Send(int radioID, string text, AckDelegate callback, object state)
		{
			Send(Util.GetIPAddress(_caiNetworkID, radioID), text, callback, state);
		}
		
		public void Send(int groupID, string text)
		{
			Send(Util.GetIPAddress(_caiGroupNetworkID, groupID), text, null, null);
		}
		
		public void Connect(string localIPAddress, int port)
		{
			_localIP = IPAddress.Parse(localIPAddress);
			_port = port;
			
			_udp = new UdpClient(new IPEndPoint(_localIP, _port));
			
			_receiver = new Thread(this.ReceiverThread);
			_receiver.Start();
		}
		
		public void Disconnect()
		{
			if (_udp != null)
			{
				// Closing the socket makes the blocked Receive throw, which lets the receiver
				// thread exit.
				_udp.Close();
				_udp = null;
			}
		}
		
		public void SendAck(Message message)
		{
			Message ack = new Message(PduTypeEnum.Acknowledgment, true);
			// Because the PDU type is Acknowledgment, the sequence setter does not add the
			// encoding bit and ToByteArray writes no payload.
			ack.SequenceNumber = message.SequenceNumber;
			
			byte[] data = ack.ToByteArray();
			
			_udp.Send(data, data.Length, 
				new IPEndPoint(message.FromIPAddress, message.FromPort));
		}
		
		public void Join()
		{
			// Blocks until the receiver thread ends, which happens only after Disconnect.
			_receiver.Join();	
		}
		#endregion
		
		byte NextSeqNumber()
		{
			if (_seqNum < MAX_SEQ_NUM)
			{
				_seqNum += 1;
			}
			else
			{
				// After 127 the counter wraps to 0, so the numbers run 1, 2, ..., 127, 0, 1.
				_seqNum = 0;
			}
			
			return _seqNum;
		}
	}
	#endregion
}
