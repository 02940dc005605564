/*
 * Checks Util's input rules: ValidIP for whole addresses, ValidPartialIP for addresses still being
 * typed, trimmers for radio, network and group network IDs, and conversions between dotted
 * addresses and numbers. Each trimmer returns its input unchanged when it is acceptable and
 * otherwise drops the last character.
 */
using System.Net;
using Garlevik;
using Xunit;

namespace Tests
{
    // The input rules of Util that the wizard's entries and routes rest on.
    public class UtilTests
    {
        /// <summary>
        /// Rejections shown: 256 exceeds a byte, "01" has a leading zero, and "12.0.0" has only
        /// three groups.
        /// </summary>
        [Theory]
        [InlineData("192.168.101.1", true)]
        [InlineData("256.0.0.1", false)]
        [InlineData("01.0.0.1", false)]
        [InlineData("12.0.0", false)]
        public void ValidIPAcceptsOnlyFourDottedBytes(string ip, bool valid)
        {
            Assert.Equal(valid, Util.ValidIP(ip));
        }

        [Fact]
        public void ValidPartialIPAcceptsWhatCanStillBecomeTheBunchesLeft()
        {
            Assert.True(Util.ValidPartialIP("0.", 3));
            Assert.True(Util.ValidPartialIP("0.0.1", 3));
            Assert.False(Util.ValidPartialIP("0.0.1.1", 3));
            Assert.True(Util.ValidPartialIP("0.0.1.1", 4));
            Assert.False(Util.ValidPartialIP("0.300", 3));
        }

        [Fact]
        public void IntOnlyDropsTheLastCharacterWhenItIsNotADigit()
        {
            Assert.Equal("12", Util.IntOnly("12a"));
            Assert.Equal("", Util.IntOnly(""));
        }

        /// <summary>
        /// 16776415 is kept and 16776416 loses its last digit, as do 0 and any trailing non-digit.
        /// Only the last character is removed, as the eleven-digit case shows.
        /// </summary>
        [Theory]
        [InlineData("16776415", "16776415")]
        [InlineData("16776416", "1677641")]
        [InlineData("0", "")]
        [InlineData("99999999999", "9999999999")]
        [InlineData("1a", "1")]
        [InlineData("-", "")]
        public void ValidIDKeepsRadioIDsInRange(string typed, string kept)
        {
            Assert.Equal(kept, Util.ValidID(typed));
        }

        [Fact]
        public void NetworkIDsKeepTheirRanges()
        {
            // Network IDs keep 126 but trim 127, 0 and 300. Group network IDs keep 225 but trim
            // 224 and 240.
            Assert.Equal("126", Util.ValidNetID("126"));
            Assert.Equal("12", Util.ValidNetID("127"));
            Assert.Equal("", Util.ValidNetID("0"));
            Assert.Equal("30", Util.ValidNetID("300"));
            Assert.Equal("225", Util.ValidGrpNetID("225"));
            Assert.Equal("22", Util.ValidGrpNetID("224"));
            Assert.Equal("24", Util.ValidGrpNetID("240"));
            Assert.Equal("1", Util.ValidNetID("1a"));
            Assert.Equal("22", Util.ValidGrpNetID("22a"));
        }

        [Theory]
        [InlineData("2", "2")]
        [InlineData("22", "22")]
        [InlineData("239", "239")]
        [InlineData("224", "22")]
        [InlineData("3", "")]
        [InlineData("2a", "2")]
        public void ValidPartialGrpNetIDAcceptsPrefixesOfGroupNetworks(string typed, string kept)
        {
            Assert.Equal(kept, Util.ValidPartialGrpNetID(typed));
        }

        [Fact]
        public void AddressesAndMasksBecomeNumbersAndBack()
        {
            Assert.Equal(unchecked((int) 0xFF000000), Util.IPInNumber("255.0.0.0"));
            Assert.Equal(0x0C000007, Util.IPInNumber("12.0.0.7"));
            Assert.Equal(IPAddress.Parse("12.0.0.7"), Util.GetIPAddress(12, 7));
            // The ID fills the three lower bytes: 0x105 is 1 × 256 + 5, giving 225.0.1.5.
            Assert.Equal(IPAddress.Parse("225.0.1.5"), Util.GetIPAddress(225, 0x105));
            // IncreaseNetNumber adds one to the first octet, so 12 becomes 13.
            Assert.Equal("13.0.0.7", Util.IncreaseNetNumber("12.0.0.7"));
        }
    }
}
