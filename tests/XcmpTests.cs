/*
 * Checks that XcmpDestinationAddress returns through GarlevikID the radio ID assigned to it.
 */
using Garlevik.Xcmp.Messages;
using Xunit;

namespace Tests
{
    // XCMP message parts that need no radio.
    public class XcmpTests
    {
        [Fact]
        public void DestinationAddressReadsBackTheRadioIDItHolds()
        {
            XcmpDestinationAddress address = new XcmpDestinationAddress();
            // Each of the three low bytes differs, so a swapped or lost byte would change the
            // value read back.
            address.GarlevikID = 0x0A0B0C;
            Assert.Equal(0x0A0B0C, address.GarlevikID);
        }
    }
}
