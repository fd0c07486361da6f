/*
 * Pins down the text formats of StringTools: hex and bit dumps, numbers with metric or binary
 * prefixes, durations, splitting at indices, side-by-side blocks and exception messages. The
 * expected numbers use a comma as the decimal separator.
 */
using System;
using System.Collections.Generic;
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

        [Fact]
        public void FormatBitsWritesLowBitsFirst()
        {
            // Each byte is written with its least significant bit first, starting from the low
            // byte: 0x01000201 is the bytes 01, 02, 00, 01, giving "10000000", "01000000",
            // "00000000" and "10000000".
            Assert.Equal("10000000" + "01000000" + "00000000" + "10000000", StringTools.FormatBits(0x01000201));
        }

        [Fact]
        public void NumbersAndSizesTakePrefixes()
        {
            // A value below 1000 gets no prefix but keeps the trailing space, 12500 becomes "12,5
            // K" and 0.25 becomes "250 m".
            Assert.Equal("3,14 ", StringTools.FormatNumber(3.14159, 2));
            Assert.Equal("12,5 K", StringTools.FormatNumber(12500));
            Assert.Equal("250 m", StringTools.FormatNumber(0.25));
            // Sizes divide by 1024, so 1536 gives "1,5 KB"; the extra arguments ask for two fixed
            // decimals, giving "1,50 MB".
            Assert.Equal("1,5 KB", StringTools.FormatSize(1536));
            Assert.Equal("1,50 MB", StringTools.FormatSize(1.5 * 1024 * 1024, 2, true));
            Assert.Equal("0 B", StringTools.FormatSize(0));
        }

        [Fact]
        public void FormatTimeUsesTheLargestUnits()
        {
            // By default two units are shown, largest first: 3661 s is 1 h 1 m 1 s, and the
            // seconds appear only when three units are asked for. A zero unit still counts, as in
            // "1Y 0M".
            Assert.Equal("1h 1m", StringTools.FormatTime(3661));
            Assert.Equal("1h 1m 1s", StringTools.FormatTime(3661, 3));
            Assert.Equal("1Y 0M", StringTools.FormatTime(TimeSpan.FromDays(365) + TimeSpan.FromHours(5), 2));
            Assert.Equal("2m 5,5s", StringTools.FormatTime(125.5, 3));
            // Under a minute, seconds are written with a space before the unit.
            Assert.Equal("12,5 s", StringTools.FormatTime(12.5));
        }

        [Fact]
        public void SplitStringOnPointsCutsAtEachPoint()
        {
            // Each index starts a new piece, and an index past the end (9 for "abc") is ignored,
            // so the rest becomes the last piece.
            Assert.Equal(new[] { "abc", "de", "fghij", "k" }, StringTools.SplitStringOnPoints("abcdefghijk", new List<int> { 3, 5, 10 }));
            Assert.Equal(new[] { "ab", "c" }, StringTools.SplitStringOnPoints("abc", new List<int> { 2, 9 }));
        }

        [Fact]
        public void JoinSideBySidePadsEachBlock()
        {
            // Each block is padded to its widest line plus the gap of 1, and a block with fewer
            // lines is filled with blanks; CRLF is turned into LF before comparing.
            string joined = StringTools.JoinSideBySide(new List<string> { "a\nbbb", "x\ny\nz" }, 1);

            Assert.Equal("a   x \nbbb y \n    z \n", joined.Replace("\r\n", "\n"));
        }

        [Fact]
        public void FormatErrorMessageIncludesInnerExceptions()
        {
            Exception e = new InvalidOperationException("vanjska", new ArgumentException("unutarnja"));

            string message = StringTools.FormatErrorMessage("Greška", e, true);

            // With details on, the result lists the caption, the outer message, the inner message
            // and then the exception text, and it ends in a rule of 60 dashes. Without details the
            // caption is copied as it is, placeholder included.
            Assert.StartsWith("Greška\r\n\r\nError message:\r\nvanjska\r\n\r\nInner exception message:\r\nunutarnja\r\n\r\nDetailed message:\r\nSystem.InvalidOperationException", message);
            Assert.EndsWith(new string('-', 60), message);
            Assert.StartsWith("Kod {0}\r\n", StringTools.FormatErrorMessage("Kod {0}", e));
        }
    }
}
