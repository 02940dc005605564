/*
 * The data request built by Xcmp.SendXcmpDataRequest: the opcode is preset, Function, Protocol and
 * SessionID follow, and Xcmp.Send sizes its buffer from the fixed Length of 5.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpDataRequest : XcmpMessage
    {
        public XcmpDataRequest()
        {
            XcmpOpcode = (ushort) Garlevik.Xcmp.XcmpOpcode.DataRequest;
        }

        [StructField(Order = 2)]
        public DataTransferFunction Function { get; set; }

        [StructField(Order = 3)]
        public DataProtocol Protocol { get; set; }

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
