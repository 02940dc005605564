/*
 * Version information reply holding a result code and a version string. Value starts empty so that
 * Length works before Read fills the fields from index 0.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpVersionInfoReply : XcmpMessage
    {
        public XcmpVersionInfoReply()
        {
            XcmpOpcode = (ushort) Garlevik.Xcmp.XcmpOpcode.VersionInfoReply;

            Value = "";
        }

        [StructField(Order = 2)]
        public ResultCodes Result { get; set; }

        [StructField(Order = 3)]
        public string Value { get; set; }

        public override ushort Length
        {
            get
            {
                // Counts the characters of Value, so an empty string gives 3.
                return (ushort) (3 + (Value != null ? Value.Length : 0));
            }
        }

        public override void Read(byte[] data)
        {
            Util.Read(this, data, 0, ByteOrder.BigEndian, true);
        }
    }
}
