using System;
using System.Text;
using Garlevik.Ars.Exceptions;
using Garlevik.Udp;

namespace Garlevik.Ars
{
    /// <summary>
    /// One ARS packet on the wire: a two-byte big-endian length, the first header, an optional
    /// second header, then the payload.
    /// </summary>
    public class ArsMessage
    {
        // Some constants
        private const byte PDU_TYPE_MASK = 0x0F;
        private const byte CONTROL_MASK = 0x10;
        private const byte HIGH_PRIORITY_MASK = 0x20;
        private const byte REQUEST_ACK_MASK = 0x40;
        private const byte EXTENSION_MASK = 0x80;

        /// <summary>
        /// Length of the data *in addition* to the header of the Length field itself (two bytes).
        /// </summary>
        [StructField(Order=1)]
        public virtual UInt16 Length
        {
            // Counts the first header, the second header only when it is nonzero, and the payload.
            // Example: second header 0x01 and a 4-byte payload give 6, so ToByteArray allocates 8
            // bytes.
            get { 
                int len = 1;
                if (this.SecondHeader != 0) { len++; }                
                if (this.Payload != null) { len += this.Payload.Length; }
                return ((UInt16)len); 
            }
            // Util.Read assigns the received length here. Dropping it keeps Length always derived
            // from the current fields.
            set {  /* Don't do anything. just eat whatever length is specified.*/  }
        } // Two bytes of the header
        /// <summary>
        /// First header byte of the Application Registration Service header.
        /// </summary>
        [StructField(Order = 2)]
        public byte FirstHeader { get; set; }
        /// <summary>
        /// Payload of the ARS protocol (bytes immediately following the ARS header.
        /// </summary>
        public byte[] Payload { get; set; }
        public ArsPduTypeEnum PduType
        {
            // Only the extension bit is cleared. Control and other flag bits stay in the value, so
            // 0x90 reads as 0x10.
            get { return (ArsPduTypeEnum)(byte)(this.FirstHeader & ~EXTENSION_MASK); }
        }
        public byte SecondHeader { get; set; }

        public string PayloadText
        {
            get
            {
                string txt;
                if (this.Payload == null)
                    txt = string.Empty;
                else
                {
                    // The payload is UTF-16 little-endian with no byte-order mark, both when
                    // reading and when writing.
                    UnicodeEncoding enc = new UnicodeEncoding(false, false);
                    txt = enc.GetString(this.Payload);
                }
                return (txt);
            }
            set
            {
                UnicodeEncoding enc = new UnicodeEncoding(false, false);
                this.Payload = enc.GetBytes(value);
            }
        }
        public System.Net.IPAddress FromIPAddress { get; set; }
        public int FromPort { get; set; }

        private ArsMessage()
        {
        }

        /// <summary>
        /// Control adds bit 0x10 to the type. The second header and payload start empty.
        /// </summary>
        public ArsMessage(ArsPduTypeEnum type, bool Control)
        {
            this.FirstHeader = (byte)type;
            if (Control) { this.FirstHeader |= CONTROL_MASK; }
        }

        /// <summary>
        /// Converts this object into a byte array that can be sent as an Application Registration Service (ARS) packet.
        /// </summary>
        /// <returns></returns>
        public virtual byte[] ToByteArray()
        {
            byte[] data = new byte[2 + this.Length]; /* +2 for two byte field (Length) that isn't included in the Length value itself. */
            // Util.Write emits Length and then FirstHeader, so offset is 3 here and data[offset -
            // 1] is the first header byte.
            int offset = Util.Write(this, data, 0, ByteOrder.BigEndian, false);
            if (this.SecondHeader != 0)
            {
                data[offset - 1] |= EXTENSION_MASK; /* the first header says a second one follows */
                data[offset] = this.SecondHeader;
                offset++;
            }
            if (this.Payload != null)
            {
                Array.Copy(this.Payload, 0, data, offset, this.Payload.Length);
            }
            return (data);
        }

        public static ArsMessage ReadFromByteArray(byte[] data)
        {
            ArsMessage msg = new ArsMessage();
            // Consumes the length field (ignored) and the first header. An array shorter than
            // three bytes throws.
            int offset = Util.Read(msg, data, 0, ByteOrder.BigEndian, false);
            // If there is more data left...
            if (offset < data.Length)
            {
                // The payload takes every remaining byte, whatever the length field said.
                if ((msg.FirstHeader & EXTENSION_MASK) != 0)
                {
                    msg.SecondHeader = data[offset];
                    offset++;
                }
                // If only the second header remains, Payload becomes an empty array rather than
                // null.
                msg.Payload = new byte[data.Length - offset];
                Array.Copy(data, offset, msg.Payload, 0, msg.Payload.Length);
            }
            return (msg);
        }

        public override string ToString()
        {
            return (string.Format("[Message: Length={0}, PduType={1}, FromIPAddress={2}, FromPort={3}]", this.Length, this.PduType, this.FromIPAddress, this.FromPort));
        }  
    }
}
