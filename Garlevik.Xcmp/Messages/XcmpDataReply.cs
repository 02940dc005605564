/*
 * A data reply whose constructor presets the opcode, followed by Result, Function and SessionID as
 * fields 2 to 4; Length is fixed at 5 whatever the field values.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpDataReply : XcmpMessage
    {
        public XcmpDataReply()
        {
            XcmpOpcode = (ushort) Garlevik.Xcmp.XcmpOpcode.DataReply;
        }

        [StructField(Order = 2)]
        public ResultCodes Result { get; set; }

        [StructField(Order = 3)]
        public DataTransferFunction Function { get; set; }

        [StructField(Order = 4)]
        public byte SessionID { get; set; }

        public override ushort Length
        {
            get
            {
                return 5;
            }
        }
    }
}
