/*
 * A one-byte data protocol plus an optional destination address; Length is that byte plus the
 * address length, for example 1 + 8 = 9 for an IP address.
 */
namespace Garlevik.Xcmp.Messages
{
    public class XcmpDataDefinition
    {
        [StructField(Order = 0)]
        public DataProtocol DataProtocol { get; set; }

        [StructField(Order = 1)]
        public XcmpDestinationAddress Address { get; set; }

        public ushort Length
        {
            get
            {
                return (ushort) (1 + (Address != null ? Address.Length : 0));
            }
        }
    }
}
