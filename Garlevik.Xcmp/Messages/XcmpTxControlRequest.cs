/*
 * A transmit control request with Function and Mode as fields 2 and 3 after the preset opcode; its
 * fixed Length of 4 sizes the buffer Xcmp.Send writes.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpTxControlRequest : XcmpMessage
    {
        public XcmpTxControlRequest()
        {
            XcmpOpcode = (ushort) Garlevik.Xcmp.XcmpOpcode.TxControlRequest;
        }

        [StructField(Order = 2)]
        public TXControlFunction Function { get; set; }

        [StructField(Order = 3)]
        public byte Mode { get; set; }

        public override ushort Length
        {
            get
            {
                return 4;
            }
        }
    }
}
