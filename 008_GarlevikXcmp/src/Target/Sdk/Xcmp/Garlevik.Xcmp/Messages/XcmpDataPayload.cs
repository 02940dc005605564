namespace Garlevik.Xcmp.Messages
{
    public class XcmpDataPayload
    {
        private ushort _payloadLength;
        private byte[] _payload = new byte[0];

        [StructField(Order = 1)]
        public byte SessionID { get; set; }

        [StructField(Order = 2)]
        public ushort PayloadLength
        {
            get
            {
                return _payloadLength;
            }
            set
            {
                _payloadLength = value;
                _payload = new byte[value];
            }
        }

        [StructField(Order = 3)]
        public byte[] Payload
        {
            get
            {
                return _payload;
            }
            set
            {
                _payload = value;
                _payloadLength = (ushort) value.Length;
            }
        }

        public ushort Length
        {
            get
            {
                return (ushort) (3 + _payload.Length);
            }
        }
    }
}
