/*
 * Checks the byte and array helpers against fixed inputs: UTF-8 encoding and decoding with their
 * error handling, copies of array ranges, little-endian number conversion, comparisons and
 * lower-bound search, index searches over lists, and two lookup collections. Each test builds its
 * own input, so no state passes between tests.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LantaRix.Algorithm;
using LantaRix.Common;
using LantaRix.Data.Collections;
using LantaRix.Data.Indexes;
using LantaRix.Extensions;
using Xunit;

namespace LantaRix.Tests
{
    public class ArrayToolsTests
    {
        /// <summary>
        /// Holds two-byte letters and an emoji that takes four UTF-8 bytes and two UTF-16 chars, so
        /// the text is 13 chars but 18 bytes long.
        /// </summary>
        private const string Text = "čaša žabe 😀!";

        [Fact]
        public void Utf8RoundTripsWithFourByteCharacters()
        {
            byte[] expected = Encoding.UTF8.GetBytes(Text);

            Assert.Equal(expected, ArrayTools.UTF8GetBytes(Text));
            byte[] buff = new byte[0];
            // The empty buffer has to be grown, and the result 22 is a 4-byte length prefix plus
            // the 18 text bytes, all written from offset 2.
            int n = ArrayTools.UTF8GetBytes(Text, ref buff, 2, true);
            Assert.Equal(4 + expected.Length, n);
            // The prefix holds the char count 13, not the byte count, and the text itself starts
            // after it at 2 + 4 = 6.
            Assert.Equal(Text.Length, ArrayTools.GetInt32(buff, 2));
            Assert.Equal(Text, ArrayTools.UTF8GetString(buff, 6, expected.Length));
            Assert.Equal(Text, ArrayTools.UTF8GetString(expected));
            // The first six bytes are č, a, š and a at 2, 1, 2 and 1 bytes, so the cut falls on a
            // character boundary.
            Assert.Equal("čaša", ArrayTools.UTF8GetString2(expected, 0, 6));
        }

        [Fact]
        public void InvalidUtf8Throws()
        {
            Assert.Throws<Exception>(() => ArrayTools.UTF8GetString(new byte[] { 0x41, 0xC4 }));
            Assert.Throws<Exception>(() => ArrayTools.UTF8GetString(new byte[] { 0x41, 0xFF, 0x42 }));
            byte[] buff = new byte[0];
            Assert.Throws<Exception>(() => ArrayTools.UTF8GetBytes("a\uD800", ref buff));

            StringBuilder sb = new StringBuilder();
            // With the flag set, the 0xFF is skipped instead of throwing: the two valid bytes
            // become "AB" and 2 comes back.
            Assert.Equal(2, ArrayTools.UTF8AppendString(new byte[] { 0x41, 0xFF, 0x42 }, 0, 3, true, sb));
            Assert.Equal("AB", sb.ToString());
        }

        [Fact]
        public void DecodingUpToANullReturnsAnAbsolutePosition()
        {
            // Bytes: x at 0 and 1, č at 2 and 3, a at 4, b at 5, the null at 6 and c at 7.
            byte[] bytes = Encoding.UTF8.GetBytes("xxčab\0c");
            StringBuilder sb = new StringBuilder();

            // Each result is an absolute index. The range 2..6 stops at the null at 6. The range
            // 2..5 holds no null and ends at 2 + 4 = 6. The third call stops at its end, 5. All
            // three append to the same builder, giving "čab", "čab" and "ča".
            Assert.Equal(6, ArrayTools.UTF8AppendStringWhileNotNull(bytes, 2, 5, sb));
            Assert.Equal(6, ArrayTools.UTF8AppendStringWhileNotNull(bytes, 2, 4, sb));
            Assert.Equal(5, ArrayTools.UTF8AppendStringWhileNotNullOrInvalid(bytes, 2, 3, sb));
            Assert.Equal("čabčabča", sb.ToString());
        }

        [Fact]
        public void CopyFromCopiesValueAndReferenceArrays()
        {
            // A single count copies from the start, and a count after an offset copies from there.
            // The cases cover ints, strings, chars, bools and a struct.
            Assert.Equal(new[] { 1, 2, 3 }, ArrayTools.CopyFrom(new[] { 1, 2, 3, 4 }, 3));
            Assert.Equal(new[] { 3, 4 }, ArrayTools.CopyFrom(new[] { 1, 2, 3, 4 }, 2, 2));
            Assert.Equal(new[] { "b", "c" }, ArrayTools.CopyFrom(new[] { "a", "b", "c" }, 1, 2));
            Assert.Equal(new[] { "a", "b" }, ArrayTools.CopyFrom(new[] { "a", "b", "c" }, 2));
            Assert.Equal("abcd", new string(ArrayTools.CopyFrom("abcd".ToCharArray())));
            Assert.Equal(new[] { false, true }, ArrayTools.CopyFrom(new[] { true, false, true }, 1, 2));
            Assert.Equal(new[] { new KeyValuePair<int, int>(1, 2) }, ArrayTools.CopyFrom(new[] { new KeyValuePair<int, int>(1, 2) }));
        }

        [Fact]
        public void NumbersToBytesAndBack()
        {
            // Lowest byte first, so 0x11223344 is written as 44 33 22 11.
            Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11 }, ArrayTools.Int32ToBytes(0x11223344));
            Assert.Equal(-2, ArrayTools.GetInt32(ArrayTools.Int32ToBytes(-2)));
            byte[] b = new byte[10];
            // At offset 2 the eight bytes fill the buffer up to its last index, 9.
            ArrayTools.Int64ToBytes(-5000000000L, b, 2);
            Assert.Equal(-5000000000L, ArrayTools.GetInt64(b, 2));
            Assert.Equal(long.MaxValue, ArrayTools.GetInt64(ArrayTools.Int64ToBytes(long.MaxValue)));
            // The float at 3 overwrites bytes 3 to 6, after the long has already been checked.
            ArrayTools.FloatToBytes(-1.75f, b, 3);
            Assert.Equal(-1.75f, ArrayTools.GetFloat(b, 3));
        }

        [Fact]
        public void ArrayComparisonsAndSearches()
        {
            // The arrays compare equal only as a range, with b read from index 1 for 2 items; as
            // whole arrays, lengths 2 and 3 differ.
            Assert.True(ArrayAlgorithms.IsEqualArray(new byte[] { 2, 3 }, new byte[] { 1, 2, 3 }, 1, 2));
            Assert.False(ArrayAlgorithms.IsEqualArray(new byte[] { 2, 3 }, new byte[] { 1, 2, 3 }));
            // Two items from index 1 of a two-item array run past its end, and the call gives
            // false instead of throwing.
            Assert.False(ArrayAlgorithms.IsEqualArray(new[] { 1, 2 }, 1, new[] { 2, 3 }, 0, 2));
            Assert.True(ArrayAlgorithms.IsEqualArray(new List<string> { "a", "b" }, new List<string> { "a", "b" }));

            int[] sorted = { 1, 3, 3, 7 };
            // The result is the first index whose item is not less than the key: 3 finds the first
            // 3 at 1, 4 lands on 7 at 3, and 8 gives the length 4.
            Assert.Equal(1, ArrayAlgorithms.LowerBound(sorted, 3));
            Assert.Equal(3, ArrayAlgorithms.LowerBound(sorted, 4));
            Assert.Equal(4, ArrayAlgorithms.LowerBound(sorted, 8));
            Assert.Equal(2, ArrayAlgorithms.LowerBound(new[] { "a", "c", "e" }, "d"));
        }

        [Fact]
        public void ListIndexSearches()
        {
            List<int> list = new List<int> { 4, 9, 9, 1, 5 };

            // Ties go to the first index, so the max 9 gives 1; an empty list gives -1.
            Assert.Equal(1, list.MaxIndex(x => x));
            Assert.Equal(3, list.MinIndex(x => x));
            Assert.Equal(-1, new List<int>().MaxIndex(x => x));
            Assert.Equal(2, ((IEnumerable<int>)list).FindIndex(2, x => x == 9));
            Assert.Equal(-1, ((IEnumerable<int>)list).FindIndex(x => x > 10));
            // FindForwardWhile returns the last index, from the start on, that still passes: 4, 9
            // and 9 pass and 1 fails, giving 2. A start that fails at once gives -1. Backward from
            // 2, all of 9, 9 and 4 pass, reaching 0. A start of 10, past the end, begins at the
            // last index 4, where 5 passes and then 1 fails.
            Assert.Equal(2, list.FindForwardWhile(0, x => x > 3));
            Assert.Equal(-1, list.FindForwardWhile(3, x => x > 3));
            Assert.Equal(0, list.FindBackwardWhile(2, x => x > 3));
            Assert.Equal(-1, list.FindBackwardWhile(3, x => x > 3));
            Assert.Equal(4, list.FindBackwardWhile(10, x => x > 3));
        }

        [Fact]
        public void ReferenceCollectionAndCharIndex()
        {
            ObjectReferenceCollection refs = new ObjectReferenceCollection();
            // Built at run time, a and b are equal strings yet separate objects, so the collection
            // tells them apart by reference and counts 2.
            string a = new string('x', 3);
            string b = new string('x', 3);
            Assert.True(refs.TryAdd(a));
            Assert.False(refs.TryAdd(a));
            Assert.True(refs.TryAdd(b));
            Assert.True(refs.Contains(b));
            Assert.False(refs.Contains("yyy"));
            Assert.Equal(2, refs.Count);

            // Indexes the three bracket chars by position. A char outside the set, such as 'ž',
            // gives -1, and a repeated char still counts as contained.
            CharArrayIndex index = new CharArrayIndex("{([");
            Assert.Equal(1, index.IndexOf('('));
            Assert.Equal(-1, index.IndexOf('ž'));
            Assert.Equal('[', index[2]);
            Assert.True(index.Contains('{'));
            Assert.False(index.Contains('a'));
            Assert.True(index.ContainsAllChars("(("));
            Assert.False(index.ContainsAllChars("(ž"));
        }
    }
}
