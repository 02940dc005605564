/*
 * A version information request: the constructor presets the opcode, Type is field 2, and Length 3
 * sizes the buffer Xcmp.Send allocates.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpVersionInfoRequest : XcmpMessage
    {
        public XcmpVersionInfoRequest()
        {
            XcmpOpcode = (ushort) Garlevik.Xcmp.XcmpOpcode.VersionInfoRequest;
        }

        [StructField(Order = 2)]
        public VerInfoDeviceType Type { get; set; }

        public override ushort Length
        {
            get
            {
                return 3;
            }
        }
    }
}
