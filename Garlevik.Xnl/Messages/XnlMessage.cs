/*
 * Defines the common XNL message: eight header fields serialized in StructField order, plus send
 * bookkeeping (send time, send count, completion callback and caller state) that carries no
 * StructField mark. Subclasses set their opcode and add payload fields from order 9 onward. Xnl
 * parses each incoming header into a plain XnlMessage, builds the subclass for its opcode, copies
 * the header across with Copy and then reads the payload into that subclass.
 */
namespace Garlevik.Xnl.Messages
{
	using Message = XnlMessage;

	public class XnlMessage
	{
		/// <summary>
		/// These are the header bytes after the length field: opcode 2, protocol id 1, flag 1,
		/// destination 2, source 2, transaction id 2 and payload length 2, which sum to 12. The
		/// length field itself is not counted, so a bare header is 14 bytes on the wire.
		/// </summary>
		private ushort _msgLength = 12;
		private ushort _xnlOpcode;
		private byte _protocolId;
		private byte _xnlFlag;
		private ushort _destinationAddr;
		private ushort _sourceAddr;
		private ushort _transactionId;
		private ushort _payloadLength;

		private long _timeTickSent;
		private uint _sentCount = 0;
		private MessageSendStatusDelegate _callback;
		private object _state;

		[StructField(Order = 1)]
		public ushort MsgLength
		{
			get { return _msgLength; }
			set { _msgLength = value; }
		}

		[StructField(Order = 2)]
		public ushort XnlOpcode
		{
			set { _xnlOpcode = value; }
			get { return _xnlOpcode; }
		}

		[StructField(Order = 3)]
		public byte ProtocolId
		{
			set { _protocolId = value; }
			get { return _protocolId; }
		}

		[StructField(Order = 4)]
		public byte XnlFlag
		{
			set { _xnlFlag = value; }
			get { return _xnlFlag; }
		}

		[StructField(Order = 5)]
		public ushort DestinationAddr
		{
			set { _destinationAddr = value; }
			get { return _destinationAddr; }
        }

		[StructField(Order = 6)]
		public ushort SourceAddr
		{
			set { _sourceAddr = value; }
			get { return _sourceAddr; }
        }

		[StructField(Order = 7)]
		public ushort TransactionId
		{
			set { _transactionId = value; }
			get { return _transactionId; }
        }

		[StructField(Order = 8)]
		public ushort PayloadLength
		{
			set { _payloadLength = value; }
			get { return _payloadLength; }
        }

		public long TimeTickSent
		{
			// Each assignment counts as one transmission: Send stores the send time after every
			// write, and the cleanup loop gives up on a message when this count reaches 5.
			set
			{
				_timeTickSent = value;
				_sentCount++;
			}
			get { return _timeTickSent; }
        }

		public object State
		{
			get { return _state; }
			set { _state = value; }
		}

		internal uint SentCount
		{
			get { return _sentCount; }
			set
			{
				_sentCount = value;
			}
		}

		internal MessageSendStatusDelegate Callback
		{
			get { return _callback; }
			set { _callback = value; }
		}

		/// <summary>
		/// Copies the header fields only; the target keeps its own send time, count, callback and
		/// State.
		/// </summary>
		public virtual void Copy(Message message)
		{
			_msgLength = message._msgLength;
			XnlOpcode = message.XnlOpcode;
			_protocolId = message._protocolId;
			_xnlFlag = message._xnlFlag;
			_destinationAddr = message._destinationAddr;
			_sourceAddr = message._sourceAddr;
			_transactionId = message._transactionId;
			_payloadLength = message._payloadLength;
		}
	}

	internal sealed class XnlDataMsgAck : XnlMessage
	{
		public XnlDataMsgAck()
		{
			MsgLength = 12;
			XnlOpcode = (ushort)global::Garlevik.Xnl.XnlOpcode.XnlDataMsgAck;
			ProtocolId = 1;
			PayloadLength = 0;
		}
	}

	internal sealed class XnlAuthKeyReply : XnlMessage
	{
		private byte[] _authSeed = new byte[8];
		private ushort _temporaryXnlAddress;

		[StructField(Order = 9)]
		public ushort TemporaryXnlAddress
		{
			set { _temporaryXnlAddress = value; }
			get { return _temporaryXnlAddress; }
		}

		[StructField(Order = 10)]
		public byte[] AuthenticationSeed
		{
			set { _authSeed = value; }
			get { return _authSeed; }
		}
	}

	public class SysmapDevice
	{
		[StructField(Order = 0)]
		public ushort LogicalIdentifier
        {
            get;
            set;
        }

		[StructField(Order = 1)]
		public ushort XNLAddress
		{
			get;
            set;
		}
		[StructField(Order = 2)]
		public byte AutheticationIndex
		{
			get;
            set;
		}
	}

	internal sealed class XnlSysmapBroadcast : XnlMessage
	{
		private ushort _sizeOfSysmapArray;
		private SysmapDevice[] _sysmapArray;

		[StructField(Order = 9)]
		public ushort SizeOfSysmapArray
		{
			// Setting the count replaces the array with that many empty devices. A reader that
			// fills fields in Order therefore sets order 9 first and finds order 10 already sized.
			// A count of 0 yields an empty array.
			set
			{
				_sizeOfSysmapArray = value;
				_sysmapArray = new SysmapDevice[value];
				for (int i = 0; i < _sysmapArray.Length; i++)
				{
					_sysmapArray[i] = new SysmapDevice();
				}
			}
			get { return _sizeOfSysmapArray; }
		}

		[StructField(Order = 10)]
		public SysmapDevice[] SysmapArray
		{
			set { _sysmapArray = value; }
			get { return _sysmapArray; }
		}
	}

	public sealed class XnlDataMessage : XnlMessage
	{
		private byte[] _payload;

		[StructField(Order = 9)]
		public byte[] Payload
		{
			// Keeps both length fields in step with the payload: a 5-byte payload gives
			// PayloadLength 5 and MsgLength 17. A null value throws NullReferenceException.
			set
			{
				_payload = value;
				MsgLength = (ushort)(12 + value.Length);
				PayloadLength = (ushort)value.Length;
			}
			get { return _payload; }
		}
	}

	internal sealed class XnlMasterStatusBroadcast : XnlMessage
	{
		private uint _xnlVersion;
		private ushort _masterLogicalId;
		private bool _isDataMsgSent;

		public uint XnlVersion
		{
			set { _xnlVersion = value; }
			get { return _xnlVersion; }
		}

		public ushort MasterLogicalId
		{
			set { _masterLogicalId = value; }
			get { return _masterLogicalId; }
		}

		public bool IsDataMsgSent
		{
			set { _isDataMsgSent = value; }
			get { return _isDataMsgSent; }
		}
	}

	public class XnlSysmapRequest : XnlMessage
	{
	}
}
