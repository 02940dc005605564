/*
 * Base of the XCMP messages: the opcode is field 1, subclasses add numbered fields and override
 * Length, and Read and Write convert the fields big-endian through Util; Read always starts at
 * offset 0.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpMessage
    {
        [StructField(Order = 1)]
        public ushort XcmpOpcode { get; set; }

        public virtual ushort Length
        {
            get
            {
                return 2;
            }
        }

        public virtual void Read(byte[] data)
        {
            Util.Read(this, data, 0, ByteOrder.BigEndian, true);
        }

        public virtual void Write(byte[] data, int startIndex)
        {
            Util.Write(this, data, startIndex, ByteOrder.BigEndian, true);
        }
    }
}
