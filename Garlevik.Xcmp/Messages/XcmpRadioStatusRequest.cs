/*
 * A radio status request: the constructor presets the opcode, Condition is field 2, and Length 3
 * sizes the buffer Xcmp.Send writes it into.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpRadioStatusRequest : XcmpMessage
    {
        public XcmpRadioStatusRequest()
        {
            XcmpOpcode = (ushort) Garlevik.Xcmp.XcmpOpcode.RadioStatusRequest;
        }

        [StructField(Order = 2)]
        public StatusCondition Condition { get; set; }

        public override ushort Length
        {
            get
            {
                return 3;
            }
        }
    }
}
