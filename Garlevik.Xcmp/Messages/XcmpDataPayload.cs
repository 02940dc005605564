/*
 * Holds a session ID and a byte payload as StructField fields 1 to 3, with the length field
 * derived from the array rather than stored. Setting PayloadLength replaces the payload with a
 * zeroed array of that size, discarding its bytes.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpDataPayload
    {
        private byte[] _payload = new byte[0];

        [StructField(Order = 1)]
        public byte SessionID { get; set; }

        [StructField(Order = 2)]
        public ushort PayloadLength
        {
            get
            {
                return (ushort) _payload.Length;
            }
            set
            {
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
            }
        }

        /// <summary>
        /// Example: a 5-byte payload gives 3 + 5 = 8, one session byte, two length bytes and the
        /// payload.
        /// </summary>
        public ushort Length
        {
            get
            {
                return (ushort) (3 + _payload.Length);
            }
        }
    }
}
