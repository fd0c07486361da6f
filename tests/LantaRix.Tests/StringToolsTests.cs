using LantaRix.String;
using Xunit;

namespace LantaRix.Tests
{
    public class StringToolsTests
    {
        [Fact]
        public void FormatHexWritesTwoDigitsAByte()
        {
            Assert.Equal("0F0F0F0F", StringTools.FormatHex(0x0F0F0F0F));
            Assert.Equal("01FF", StringTools.FormatHex(new byte[] { 0x01, 0xFF }));
        }
    }
}
