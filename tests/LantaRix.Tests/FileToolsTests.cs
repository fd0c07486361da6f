/*
 * Tests the file and stream helpers on real files in the per-test temp directory and on memory
 * streams. It covers path naming, splitting a directory into numbered subdirectories, BOM
 * detection, block reads, cutting a file at delimiters, typed binary round trips, and text reads
 * that report the bytes consumed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using LantaRix.Common;
using LantaRix.Extensions;
using Xunit;

namespace LantaRix.Tests
{
    public class FileToolsTests : TempDirectoryTests
    {
        /// <summary>
        /// Sequential layout keeps Id before Weight, so the raw bytes written by Write and read by
        /// Read&lt;Pair&gt; line up field by field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Pair
        {
            public int Id;
            public double Weight;
        }

        [Fact]
        public void PrependExtensionGoesBeforeTheExtension()
        {
            // The suffix goes between the name and ".txt", and the directory part stays.
            Assert.Equal(Path.Combine("a", "b-1.txt"), FileTools.PrependExtension(Path.Combine("a", "b.txt"), "-1"));
        }

        [Fact]
        public void SplitFilesInDirectoryMovesFilesIntoNumberedDirectories()
        {
            for (int i = 0; i < 5; i++)
                WriteFile("f" + i + ".txt", "x");

            // Five files at two per directory give directories 1, 2 and 3, holding 2, 2 and 1
            // files, and no file stays in the top directory.
            FileTools.SplitFilesInDirectory(dir, 2);

            Assert.Empty(Directory.GetFiles(dir));
            Assert.Equal(new[] { "1:2", "2:2", "3:1" },
                Directory.GetDirectories(dir).OrderBy(d => d).Select(d => Path.GetFileName(d) + ":" + Directory.GetFiles(d).Length));
        }

        [Fact]
        public void BeginsWithBomChecksTheFirstThreeBytes()
        {
            Assert.True(FileTools.BeginsWithBOM(new byte[] { 0xEF, 0xBB, 0xBF, 0x41 }));
            Assert.False(FileTools.BeginsWithBOM(new byte[] { 0xEF, 0xBB, 0x41 }));
            // Fewer than three bytes give false rather than an index error.
            Assert.False(FileTools.BeginsWithBOM(new byte[] { 0xEF, 0xBB }));
        }

        [Fact]
        public void BlockReadDeliversTheStreamInBlocks()
        {
            MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes("abcdefghij"));
            List<string> blocks = new List<string>();

            // The limit of 100 exceeds the 10 bytes, so the stream's end stops the read. The
            // callback decodes only the n filled bytes, since the last block fills 2 of 4.
            long read = FileTools.BlockRead(stream, 100, new byte[4], (b, n) => blocks.Add(Encoding.ASCII.GetString(b, 0, n)));

            Assert.Equal(10, read);
            Assert.Equal(new[] { "abcd", "efgh", "ij" }, blocks);
        }

        [Fact]
        public void BreakFileOnDelimitersCutsAtTheDelimiter()
        {
            // The newlines sit at 3, 6 and 11 in a 13-byte file. A block size of 2 makes each
            // newline a cut, and the length closes the list; with 100, no cut comes before the
            // end.
            string file = WriteFile("lines.txt", "aaa\nbb\ncccc\nd");

            using (FileStream fs = File.OpenRead(file))
                Assert.Equal(new long[] { 3, 6, 11, 13 }, FileTools.BreakFileOnDelimiters(fs, 2, (byte)'\n'));
            using (FileStream fs = File.OpenRead(file))
                Assert.Equal(new long[] { 13 }, FileTools.BreakFileOnDelimiters(fs, 100, (byte)'\n'));
        }

        [Fact]
        public void TypedValuesRoundTripThroughAStream()
        {
            MemoryStream stream = new MemoryStream();
            stream.WriteInt32(-123456);
            // 1L << 40 | 5 needs more than 32 bits, so the high half of the long is checked too.
            stream.WriteInt64(1L << 40 | 5);
            stream.WriteFloat(2.5f);
            stream.Write(new Pair { Id = 7, Weight = 0.25 });
            stream.Write(new byte[] { 1, 2 });

            stream.Position = 0;
            Assert.Equal(-123456, stream.ReadInt32());
            Assert.Equal(1L << 40 | 5, stream.ReadInt64());
            Assert.Equal(2.5f, stream.ReadFloat());
            Pair pair = stream.Read<Pair>();
            Assert.Equal(7, pair.Id);
            Assert.Equal(0.25, pair.Weight);
            byte[] rest = new byte[2];
            Assert.Equal(2, stream.Read(rest));
            Assert.Equal(new byte[] { 1, 2 }, rest);
            // Two bytes cannot fill a four-byte int, so both the generic and the typed reader
            // throw rather than return a partial value.
            Assert.Throws<EndOfStreamException>(() => new MemoryStream(new byte[] { 1, 0 }).Read<int>());
            Assert.Throws<EndOfStreamException>(() => new MemoryStream(new byte[] { 1, 0 }).ReadInt32());
        }

        [Fact]
        public void ReadStringAppendsDecodedText()
        {
            string file = WriteFile("text.txt", "čaša žute vode");
            StringBuilder sb = new StringBuilder(">");

            using (FileStream fs = File.OpenRead(file))
            {
                // The counts are bytes. The first five bytes are č, a and š (2 + 1 + 2), ending on
                // a char boundary; the 12 bytes left hold "a žute vode".
                Assert.Equal(5, fs.ReadString(5, sb));
                Assert.Equal(12, fs.ReadString(100, sb));
            }

            Assert.Equal(">čaša žute vode", sb.ToString());
        }
    }
}
