/*
 * Shutdown or reset request with its opcode preset to ShutDownRequest; function and reason take
 * one byte each, so the fixed Length of 4 is those two plus two opcode bytes.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpShutDownRequest : XcmpMessage
    {
        public XcmpShutDownRequest()
        {
            XcmpOpcode = (ushort) Garlevik.Xcmp.XcmpOpcode.ShutDownRequest;
        }

        [StructField(Order = 2)]
        public ShutDownFunction Function { get; set; }

        [StructField(Order = 3)]
        public ShutdownReason Reason { get; set; }

        public override ushort Length
        {
            get
            {
                return 4;
            }
        }
    }

}
