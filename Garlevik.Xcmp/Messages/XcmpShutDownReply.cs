/*
 * Shutdown reply with its opcode preset to ShutDownReply, holding result code, function and reason
 * bytes; Length is fixed at 5: two opcode bytes plus these three.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpShutDownReply : XcmpMessage
    {
        public XcmpShutDownReply()
        {
            XcmpOpcode = (ushort) Garlevik.Xcmp.XcmpOpcode.ShutDownReply;
        }

        [StructField(Order = 2)]
        public ResultCodes Result { get; set; }

        [StructField(Order = 3)]
        public ShutDownFunction Function { get; set; }

        [StructField(Order = 4)]
        public ShutdownReason Reason { get; set; }

        public override ushort Length
        {
            get
            {
                return 5;
            }
        }
    }
}
