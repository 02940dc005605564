/*
 * Declares the handshake messages: the auth key request, the master query, the connection request
 * that carries the enciphered seed, and the reply that returns the result, the transaction id
 * base, the assigned address and an enciphered seed. Their StructField orders start at 9, so in
 * Order they follow the eight header fields numbered 1 to 8 in XnlMessage.
 */
namespace Garlevik.Xnl.Messages
{
	internal sealed class XnlConnectionReply : XnlMessage
	{
		private byte _resultCode;
		private byte _transactionIdBase;
		private ushort _assignedXnlAddress;
		private ushort _logicalAddress;
		/// <summary>
		/// Eight bytes, which Xnl reads back as two big-endian 32-bit words and compares with the
		/// seed it sent.
		/// </summary>
		private byte[] _encryptedSeed = new byte[8];

		[StructField(Order = 9)]
		public byte ResultCode
		{
			set { _resultCode = value; }
			get { return _resultCode; }
		}

		[StructField(Order = 10)]
		public byte TransactionIdBase
		{
			set { _transactionIdBase = value; }
			get { return _transactionIdBase; }
		}

		[StructField(Order = 11)]
		public ushort AssignedXnlAddress
		{
			set { _assignedXnlAddress = value; }
			get { return _assignedXnlAddress; }
		}

		[StructField(Order = 12)]
		public ushort LogicalAddress
		{
			set { _logicalAddress = value; }
			get { return _logicalAddress; }
		}

		[StructField(Order = 13)]
		public byte[] EncryptedSeed
		{
			set { _encryptedSeed = value; }
			get { return _encryptedSeed; }
		}
	}

	internal sealed class XnlConnectionRequest : XnlMessage
	{
		private ushort _preferredXnlAddress;
		private byte _deviceType;
		private byte _authenticationIndex;
		private byte[] _authenticationKey = new byte[8];

		public XnlConnectionRequest()
			: base()
		{
			// The payload is 12 bytes: 2 for the preferred address, 1 for the device type, 1 for
			// the authentication index and 8 for the key. MsgLength therefore goes from the
			// default 12 to 24, and the written buffer is 26 bytes.
			MsgLength += 12;
            XnlOpcode = (ushort)global::Garlevik.Xnl.XnlOpcode.XnlDeviceConnRequest;
			XnlFlag = 0;
			ProtocolId = 0;
			PayloadLength = 12;

			DeviceType = 0x0A;
			AuthenticationIndex = 0x01;
		}

		[StructField(Order = 9)]
		public ushort PreferredXnlAddress
		{
			set { _preferredXnlAddress = value; }
			get { return _preferredXnlAddress; }
		}

		[StructField(Order = 10)]
		public byte DeviceType
		{
			set { _deviceType = value; }
			get { return _deviceType; }
		}

		[StructField(Order = 11)]
		public byte AuthenticationIndex
		{
			set { _authenticationIndex = value; }
			get { return _authenticationIndex; }
		}


		[StructField(Order = 12)]
		public byte[] AuthenticationKey
		{
			set { _authenticationKey = value; }
			get { return _authenticationKey; }
		}
	}

	public sealed class XnlDeviceMasterQuery : XnlMessage
	{
		/// <summary>
		/// The master query and the auth key request keep the default PayloadLength of 0 and
		/// MsgLength of 12, so each goes out as a bare header.
		/// </summary>
		public XnlDeviceMasterQuery()
		{
			XnlOpcode = (ushort)global::Garlevik.Xnl.XnlOpcode.XnlDeviceMasterQuery;
		}
	}

	internal sealed class XnlAuthKeyRequest : XnlMessage
	{
		public XnlAuthKeyRequest()
		{
			XnlOpcode = (ushort)global::Garlevik.Xnl.XnlOpcode.XnlDeviceAuthKeyRequest;
		}
	}
}
