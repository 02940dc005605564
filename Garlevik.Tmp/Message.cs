/*
 * Models one protocol PDU as a little-endian byte layout: a ushort length, a first header byte, an
 * address size and address, up to two optional extension header bytes, then a payload. The fields
 * marked with StructField are written and read through Util in their Order, and the optional
 * header bytes and payload are handled by hand after them. Bit properties pack and unpack the
 * flags, PDU type, sequence number and encoding inside the three header bytes. A high bit in one
 * header byte marks that the next header byte is present.
 */
using System;
using System.Net;
using System.Text;

namespace Garlevik.Tmp
{
	public class Message
	{
		
		#region Constants
		/// <summary>
		/// The PDU type occupies the low four bits of the first header, so PduTypeEnum values must
		/// fit in 0x0F.
		/// </summary>
		const byte PDU_TYPE_MASK =      0x0F;
		const byte CONTROL_MASK =       0x10;
		const byte REQUEST_ACK_MASK =   0x40;
		const byte EXTENSION_MASK =     0x80;
		const byte ENCODING_MASK =      0x1F;
		#endregion
		
		#region Raw Properties
		byte _firstHeader = 0;
		
		byte[] _address;
		byte _secondHeader = 0;
		byte _thirdHeader = 0;
		byte[] _payload;
		
		IPAddress _fromIPAddress;
		int _fromPort;
		#endregion
		
		#region Derived Properties
		[StructField(Order=1)]
		public virtual ushort Length
		{
			get 
			{
				// The 2 counts the first header byte and the address size byte. For example, an
				// empty address, both extension headers and a 10-byte payload give 2 + 0 + 1 + 1 +
				// 10 = 14.
				int length = 2 + Address.Length;
				
				if (SecondHeader != 0) length += 1;
				if (ThirdHeader != 0) length += 1;
				if (Payload != null) length += Payload.Length;
				
				return (ushort) length;
			}
			
			set {}
		}
		
		[StructField(Order=2)]
		public byte FirstHeader
		{
			get { return _firstHeader; }
			set { _firstHeader = value; }
		}
		
		[StructField(Order=3)]
		public byte AddressSize
		{
			get { return (byte) Address.Length; }
			set
			{
				// Replaces Address with a zero-filled array of the given length and drops its old
				// contents, so the size must be set before the address bytes are filled.
				Address = new byte[value];
			}
		}
		
		[StructField(Order=4)]
		public byte[] Address
		{
			get { return _address; }
			set { _address = value; }
		}
		
		public bool ControlMessage
		{
			get { return ((FirstHeader & CONTROL_MASK) != 0); }
		}
		
		public bool RequestAck
		{
			get { return ((FirstHeader & REQUEST_ACK_MASK) != 0); }
			set 
			{ 
				if (value)
					FirstHeader |= REQUEST_ACK_MASK;
				else
					FirstHeader &= unchecked((byte) ~REQUEST_ACK_MASK);
			}
		}
		
		public PduTypeEnum PduType
		{
			get { return (PduTypeEnum) (FirstHeader & PDU_TYPE_MASK); }
		}
		
		public byte SecondHeader
		{
			get { return _secondHeader; }
			set { _secondHeader = value; }
		}
		
		public byte ThirdHeader
		{
			get { return _thirdHeader; }
			set { _thirdHeader = value; }
		}
		
		public byte SequenceNumber
		{
			get 
			{ 
				// The sequence number is split across headers: bits 0x1F go to the second header
				// and bits 0x60 go to the third, which gives a range of 0 to 127. For 45 (0x2D),
				// the second header gets 0x0D and the third gets 0x20, and reading them back gives
				// 0x20 | 0x0D = 0x2D.
				return (byte) ((ThirdHeader & 0x60) | (SecondHeader & 0x1F));
			}
			set
			{
				// The bits are only ORed in, so a value written earlier stays mixed in with any
				// later one.
				this.SecondHeader |= (byte) (value & 0x1F);
				if (this.SecondHeader != 0)
				{
					this.FirstHeader |= EXTENSION_MASK;
				}
				
				this.ThirdHeader |= (byte) (value & 0x60);
				if (this.ThirdHeader != 0)
				{
					this.SecondHeader |= EXTENSION_MASK;
					this.FirstHeader |= EXTENSION_MASK;
					
					if (this.PduType == PduTypeEnum.Message)
					{
						// For Message PDUs, 0x04 sits in the encoding bits of the third header, so
						// Encoding then reads as UnicodeLE.
						ThirdHeader |= 0x04;
					}
				}
			}
		}
		
		public EncodingEnum Encoding
		{
			get { return (EncodingEnum) (ThirdHeader & ENCODING_MASK); }
			set
			{
				FirstHeader |= EXTENSION_MASK;
				SecondHeader |= EXTENSION_MASK;
				
				ThirdHeader |= (byte) value;
			}
		}
		
		public byte[] Payload
		{
			get { return _payload; }
			set { _payload = value; }
		}
		
		public string MessageText
		{
			get 
			{ 
				if (Payload == null)
					return string.Empty;
					
				// UTF-16 little-endian without a byte order mark; a null payload reads as an empty
				// string.
				UnicodeEncoding encoder = new UnicodeEncoding(false, false);
				
				return encoder.GetString(Payload);
			}
			set 
			{ 
				UnicodeEncoding encoder = new UnicodeEncoding(false, false);
				Payload = encoder.GetBytes(value);
			}
		}
		
		public IPAddress FromIPAddress
		{
			get { return _fromIPAddress; }
			set { _fromIPAddress = value; }
		}
		
		public int FromPort
		{
			get { return _fromPort; }
			set { _fromPort = value; }
		}
		#endregion
		
		private Message()
		{
			Address = new byte[0];
		}
		
		public Message(PduTypeEnum type, bool Control)
		{
			Address = new byte[0];
			
			switch(type)
			{
			case PduTypeEnum.Message:
				if (Control)
				{
					// 0x50 sets the control bit and the request-ack bit and leaves PDU type 0
					// (Message).
					FirstHeader = 0x50;	
				}
				else
				{
					FirstHeader = 0x20;
				}
				break;
			case PduTypeEnum.Acknowledgment:
				// 0x1F sets the control bit plus PDU type 0xF. The Control argument is ignored
				// here, and other types leave the first header at 0.
				FirstHeader = 0x1F;
				break;
			}	
		}
		
		public virtual byte[] ToByteArray()
		{
			// The extra 2 bytes hold the ushort Length field itself, which Length does not count.
			byte[] buff = new byte[2 + Length];
			
			// The returned count is the offset where the optional header bytes start.
			int count = Util.Write(this, buff, 0, ByteOrder.LittleEndian, false);
			
			if (SecondHeader != 0)
			{
				buff[count] = SecondHeader;
				count += 1;
			}
			
			if (ThirdHeader != 0)
			{
				buff[count] = ThirdHeader;
				count += 1;
			}
			
			// A payload is written only for Message PDUs, so in any other case the trailing bytes
			// stay zero.
			if ((PduType == PduTypeEnum.Message) && (Payload != null))
			{
				Array.Copy(Payload, 0, buff, count, Payload.Length);
			}
			
			return buff;
		}
		
		public static Message ReadFromByteArray(byte[] data)
		{
			Message message = new Message();
			
			// The first header's extension bit decides whether a second header byte follows, and
			// the second header's extension bit decides whether a third follows.
			int count = Util.Read(message, data, 0, ByteOrder.LittleEndian, false);
			
			if ((message.FirstHeader & EXTENSION_MASK) != 0)
			{
				if (count >= data.Length)
					throw new ArgumentException("Message is truncated.", "data");
				message.SecondHeader = data[count++];
			}
			
			if ((message.SecondHeader & EXTENSION_MASK) != 0)
			{
				if (count >= data.Length)
					throw new ArgumentException("Message is truncated.", "data");
				message.ThirdHeader = data[count++];
			}
			
			// Every byte after the headers becomes the payload, whatever the decoded Length field
			// says.
			if (count < data.Length)
			{
				message.Payload = new byte[data.Length - count];
				Array.Copy(data, count, message.Payload, 0, message.Payload.Length);
			}
			
			return message;
		}
		
		public override string ToString()
		{
			return string.Format("[Message: Length={0}, " +
				"AddressSize={2}, Address={3}, " +
				"ControlMessage={4}, RequestAck={5}, PduType={6}, " + 
				"SequenceNumber={9}, " +
				"Encoding={10}, MessageText={11}, FromIPAddress={12}, FromPort={13}]",
				Length, FirstHeader, 
				AddressSize, Address, 
				ControlMessage, RequestAck, PduType, 
				SecondHeader, ThirdHeader,  
				SequenceNumber, Encoding, MessageText, 
				FromIPAddress, FromPort);	
		}
	}
}
