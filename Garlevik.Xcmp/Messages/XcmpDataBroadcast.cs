/*
 * Data broadcast message with its opcode preset to DataBroadcast: a session state byte followed by
 * a data payload. Read and Write handle the message's own fields first, then the payload, starting
 * from the index that Util returns.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpDataBroadcast : XcmpMessage
    {

        public XcmpDataBroadcast()
        {
            XcmpOpcode = (ushort) Garlevik.Xcmp.XcmpOpcode.DataBroadcast;
            DataPayload = new XcmpDataPayload();
        }

        [StructField(Order = 2)]
        public DataSessionState State { get; set; }

        [StructField(Order = 3)]
        public XcmpDataPayload DataPayload { get; set; }


        public override ushort Length
        {
            get
            {
                // Two opcode bytes plus the one-byte State make the 3, and a null payload adds
                // nothing, so a payload whose Length is 10 gives 13.
                return (ushort) (3 + (DataPayload != null ? DataPayload.Length : 0));
            }
        }

        public override void Read(byte[] data)
        {
            int index = Util.Read(this, data, 0, ByteOrder.BigEndian, true);
            if (DataPayload != null)
            {
                Util.Read(DataPayload, data, index, ByteOrder.BigEndian, true);
            }
        }

        public override void Write(byte[] data, int startIndex)
        {
            startIndex = Util.Write(this, data, startIndex, ByteOrder.BigEndian, true);
            if (DataPayload != null)
            {
                startIndex = Util.Write(DataPayload, data, startIndex, ByteOrder.BigEndian, true);
            }
        }
    }
}
