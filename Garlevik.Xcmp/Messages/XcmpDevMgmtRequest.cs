/*
 * Device management (GOB) request with its opcode preset to DevMgmtRequest, carrying function,
 * device type and device ID bytes; Length is fixed at 5: two opcode bytes plus these three
 * one-byte fields.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpDevMgmtRequest : XcmpMessage
    {
        public XcmpDevMgmtRequest()
        {
            XcmpOpcode = (ushort) Garlevik.Xcmp.XcmpOpcode.DevMgmtRequest;
        }

        [StructField(Order = 2)]
        public GobFunction Function { get; set; }

        [StructField(Order = 3)]
        public DeviceType DeviceType { get; set; }

        [StructField(Order = 4)]
        public byte DeviceID { get; set; }

        public override ushort Length
        {
            get
            {
                return 5;
            }
        }
    }
}
