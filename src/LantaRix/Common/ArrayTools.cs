/*
 * Converts strings, integers and floats to and from their byte forms, and copies and reverses byte
 * and char buffers. The UTF-8 encoders fold surrogate pairs into one code point before writing 1
 * to 4 bytes. The decoders build code points from lead and continuation bytes and split those
 * above 0xFFFF back into surrogate pairs. Several byte-array overloads pin the array with fixed
 * and forward to their pointer form, and the List overload decodes from the list's backing array
 * found through reflection by GetListInternalArray. Integers are written and read least
 * significant byte first, and Int32ToBytes also writes the length prefix that the encoders can
 * add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LantaRix.Common
{
    public static class ArrayTools
    {
		#region list

		/// <summary>
		/// The argument only lets the compiler infer T, for example for an anonymous type; its
		/// value is ignored.
		/// </summary>
		public static List<T> CreateEmptyList<T>(T example)
		{
			return new List<T>();
		}

		#endregion

		#region copy arrays

        /// <summary>
        /// Copies forward one byte at a time, so overlapping ranges get the result of a forward
        /// copy.
        /// </summary>
        public static unsafe void Copy(byte* src, byte* dest, int count)
        {
            for (int i = 0; i < count; i++)
                *dest++ = *src++;
        }

        /// <summary>
        /// Writes count bytes into dest starting at destOffset, reading src in order.
        /// </summary>
        public static unsafe void Copy(byte* src, byte[] dest, int destOffset, int count)
        {
            int i, j;
            for (i = 0, j = destOffset; i < count; i++, j++)
                dest[j] = *src++;
        }

        /// <summary>
        /// Buffer.BlockCopy throws if count runs past the end of b.
        /// </summary>
        public static byte[] CopyFrom(byte[] b, int count)
        {
            byte[] ret = new byte[count];
            Buffer.BlockCopy(b, 0, ret, 0, count);
            return ret;
        }

        public static byte[] CopyFrom(byte[] b, int start, int count)
        {
            byte[] ret = new byte[count];
            Buffer.BlockCopy(b, start, ret, 0, count);
            return ret;
        }

        public static unsafe byte[] CopyFrom(byte* b, int count)
        {
            byte[] ret = new byte[count];
            for (int i = 0; i < count; i++)
                ret[i] = b[i];
            return ret;
        }

        /// <summary>
        /// start is added to each index, so b[start] through b[start + count - 1] are read.
        /// </summary>
        public static unsafe byte[] CopyFrom(byte* b, int start, int count)
        {
            byte[] ret = new byte[count];
            for (int i = 0; i < count; i++)
                ret[i] = b[i + start];
            return ret;
        }

        /// <summary>
        /// Copies the whole array through the count overload, so a primitive T takes the BlockCopy
        /// path.
        /// </summary>
        public static T[] CopyFrom<T>(T[] b)
        {
            return CopyFrom(b, b.Length);
        }

        public static T[] CopyFrom<T>(T[] b, int count)
        {
            T[] ret = new T[count];

            // BlockCopy takes only arrays of primitives and a byte length, so the element count is
            // scaled by the managed size; other types take the element-by-element loop.
            if (typeof(T).IsPrimitive)
            {
                int elementSize = Unsafe.SizeOf<T>();
                Buffer.BlockCopy(b, 0, ret, 0, count * elementSize);
            }
            else
            {
                for (int i = 0; i < count; i++)
                    ret[i] = b[i];
            }

            return ret;
        }

        public static T[] CopyFrom<T>(T[] b, int start, int count)
        {
            T[] ret = new T[count];

            if (typeof(T).IsPrimitive)
            {
                int elementSize = Unsafe.SizeOf<T>();
                // Both the source offset and the length are scaled to bytes, e.g. start 3 and
                // count 2 of an int array copy bytes 12 to 19.
                Buffer.BlockCopy(b, start * elementSize, ret, 0, count * elementSize);
            }
            else
            {
                // Non-primitive T, including structs and reference types, is copied one element at
                // a time. For reference types the references are copied, not the objects.
                for (int i = 0; i < count; i++)
                    ret[i] = b[i + start];
            }

            return ret;
        }

        #endregion

		#region reverse

		/// <summary>
		/// Swaps pairs from both ends toward the middle. An odd length leaves the middle element in
		/// place, and a length of 0 or 1 changes nothing.
		/// </summary>
		public static unsafe void Reverse(byte* b, int length)
		{
			for (int i = 0, j = length - 1; i < j; i++, j--)
			{
				byte t = b[i];
				b[i] = b[j];
				b[j] = t;
			}
		}

		/// <summary>
		/// Reverses UTF-16 code units, so a surrogate pair ends up with its low unit before its
		/// high unit.
		/// </summary>
		public static unsafe void Reverse(char* b, int length)
		{
			for (int i = 0, j = length - 1; i < j; i++, j--)
			{
				char t = b[i];
				b[i] = b[j];
				b[j] = t;
			}
		}

		#endregion

		#region UTF8: manual conversion

		/// <summary>
		/// Encodes one code point at a time: a UTF-16 code unit takes at most 3 bytes and a
		/// surrogate pair (two units) takes 4, which is why the stack buffer is s.Length * 3.
		/// </summary>
		public static unsafe byte[] UTF8GetBytes(string s)
		{
			int sizeInBytes = s.Length * 3;
			byte* b = stackalloc byte[sizeInBytes];
			int offset = 0;

			for (int i = 0; i < s.Length; i++)
			{
				// ConvertToUtf32 joins a high and low surrogate into one code point, and the i++
				// inside the call skips the low unit. A lone surrogate is not a pair, so it takes
				// the 3-byte branch unchanged.
				uint c = char.IsSurrogatePair(s, i) ? (uint)char.ConvertToUtf32(s, i++) : s[i];
				if (c <= 0x7F)
				{
					b[offset++] = (byte)c;
				}
				else if (c <= 0x7FF)
				{
					// For example, U+00E9: 0xE9 >> 6 is 3, giving 0xC3, and 0xE9 & 0x3F is 0x29,
					// giving 0xA9.
					b[offset++] = (byte)(((c >> 6) & 0x1F) | 0xC0);
					b[offset++] = (byte)((c & 0x3F) | 0x80);
				}
				else if (c <= 0xFFFF)
				{
					b[offset++] = (byte)(((c >> 12) & 0x0F) | 0xE0);
					b[offset++] = (byte)(((c >> 6) & 0x3F) | 0x80);
					b[offset++] = (byte)((c & 0x3F) | 0x80);
				}
				else
				{
					// For example, U+1F600 gives F0 9F 98 80.
					b[offset++] = (byte)(((c >> 18) & 0x07) | 0xF0);
					b[offset++] = (byte)(((c >> 12) & 0x3F) | 0x80);
					b[offset++] = (byte)(((c >> 6) & 0x3F) | 0x80);
					b[offset++] = (byte)((c & 0x3F) | 0x80);
				}
			}

			// Only the offset bytes actually written are copied from the stack buffer into the
			// returned array.
			return CopyFrom(b, offset);
		}

		public static int UTF8GetBytes(string s, ref byte[] buff)
		{
			return UTF8GetBytes(s, ref buff, 0, false);
		}

		public static int UTF8GetBytes(string s, ref byte[] buff, int offset, bool writeStringLength)
		{
			// resize buff if necessary
			int listSize = offset + s.Length * 4 + (writeStringLength ? 4 : 0);
			// 4 bytes per UTF-16 unit is an upper bound, since a single unit needs at most 3 bytes
			// and a pair's 4 bytes span two units. Array.Resize replaces the array, which is why
			// buff is passed by ref.
			if (buff.Length < listSize) Array.Resize(ref buff, listSize);

			int offset2 = offset;
			if (writeStringLength)
			{
				// The prefix holds s.Length, the count of UTF-16 units rather than the byte count,
				// least significant byte first.
				Int32ToBytes(s.Length, buff, offset2);
				offset2 += 4;
			}

			for (int i = 0; i < s.Length; i++)
			{
				#region ported from http://unicode.org/Public/PROGRAMS/CVTUTF/ConvertUTF.c

				/* from http://stackoverflow.com/questions/6240055/manually-converting-unicode-codepoints-into-utf-8-and-utf-16 */
				char c = s[i];
				int c2 = c;

				if (c2 >= 0xD800 && c2 < 0xE000)
				{
					// Throws on a low surrogate with no high one before it, on a high surrogate
					// that ends the string, and on a high surrogate not followed by a low one.
					if (c2 >= 0xDC00 ||
						i == s.Length - 1 ||
						!(s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000))
						throw new Exception("Invalid characters in string");

					// for [first, second) pairs the "first" value is the high surrogate and the "second"
					// value is the low surrogate. For our surrogate pairs this means the first will be in the range
					// 0xD800-0xDBFF and the second will be 0xDC00-0xDFFF
					c2 = ((((c2 - 0xD800) << 10) + (s[i + 1] - 0xDC00)) + 0x10000);
					// Skips the low surrogate, which is already folded into c2.
					i++;
				}

				// The nested branches write the lead byte for the sequence length, then the
				// continuation bytes from the highest six bits down. The final continuation byte
				// is shared by every multibyte case.
				if (c2 <= 0x7F)
				{
					buff[offset2++] = (byte)c2;
				}
				else
				{
					if (c2 <= 0x7FF)
					{
						buff[offset2++] = (byte)(((c2 >> 6) & 0x1F) | 0xC0);
					}
					else
					{
						if (c2 <= 0xFFFF)
						{
							buff[offset2++] = (byte)(((c2 >> 12) & 0x0F) | 0xE0);
						}
						else
						{
							buff[offset2++] = (byte)(((c2 >> 18) & 0x07) | 0xF0);
							buff[offset2++] = (byte)(((c2 >> 12) & 0x3F) | 0x80);
						}
						buff[offset2++] = (byte)(((c2 >> 6) & 0x3F) | 0x80);
					}
					buff[offset2++] = (byte)((c2 & 0x3F) | 0x80);
				}

				#endregion
			}

			// The count includes the 4-byte prefix when writeStringLength is set.
			return offset2 - offset;
		}

		public static unsafe int UTF8GetBytes(string s, byte* buff)
		{
			return UTF8GetBytes(s, buff, false);
		}

		/// <summary>
		/// Writes through the pointer with no size check, so the caller must provide room for up to
		/// 4 bytes per UTF-16 unit, plus 4 for the prefix. The returned count includes the prefix.
		/// </summary>
		public static unsafe int UTF8GetBytes(string s, byte* buff, bool writeStringLength)
		{
			int ret = 0;
			if (writeStringLength)
			{
				Int32ToBytes(s.Length, buff);
				ret = 4;
			}

			for (int i = 0; i < s.Length; i++)
			{
				#region ported from http://unicode.org/Public/PROGRAMS/CVTUTF/ConvertUTF.c

				/* from http://stackoverflow.com/questions/6240055/manually-converting-unicode-codepoints-into-utf-8-and-utf-16 */
				char c = s[i];
				int c2 = c;

				if (c2 >= 0xD800 && c2 < 0xE000)
				{
					if (c2 >= 0xDC00 ||
						i == s.Length - 1 ||
						!(s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000))
						throw new Exception("Invalid characters in string");

					// for [first, second) pairs the "first" value is the high surrogate and the "second"
					// value is the low surrogate. For our surrogate pairs this means the first will be in the range
					// 0xD800-0xDBFF and the second will be 0xDC00-0xDFFF
					c2 = ((((c2 - 0xD800) << 10) + (s[i + 1] - 0xDC00)) + 0x10000);
					i++;
				}

				if (c2 <= 0x7F)
				{
					buff[ret++] = (byte)c2;
				}
				else
				{
					if (c2 <= 0x7FF)
					{
						buff[ret++] = (byte)(((c2 >> 6) & 0x1F) | 0xC0);
					}
					else
					{
						if (c2 <= 0xFFFF)
						{
							buff[ret++] = (byte)(((c2 >> 12) & 0x0F) | 0xE0);
						}
						else
						{
							buff[ret++] = (byte)(((c2 >> 18) & 0x07) | 0xF0);
							buff[ret++] = (byte)(((c2 >> 12) & 0x3F) | 0x80);
						}
						buff[ret++] = (byte)(((c2 >> 6) & 0x3F) | 0x80);
					}
					buff[ret++] = (byte)((c2 & 0x3F) | 0x80);
				}

				#endregion
			}

			return ret;
		}

		public static string UTF8GetString(byte[] bytes)
		{
			return UTF8GetString(bytes, 0, bytes.Length);
		}

		public static unsafe string UTF8GetString(byte[] bytes, int offset, int count)
		{
			// &bytes[0] throws on an empty array, so an empty input throws here instead of
			// returning an empty string.
			fixed (byte* p = &bytes[0])
				return UTF8GetString(p, offset, count);
		}

		public static unsafe string UTF8GetString(byte* bytes, int offset, int count)
		{
			byte* curByte = bytes + offset;
			// count + 1 chars are enough, since each byte yields at most one char and a 4-byte
			// sequence yields two. The extra slot holds the terminating zero that new
			// string(char*) stops at.
			char* buff = stackalloc char[count + 1];
			int buffSize = 0;

			int i = 0;
			while (i < count)
			{
				int c = 0;

				if ((*curByte & 0x80) == 0)
				{
					c = *curByte++;
					i += 1;
				}
				else if ((*curByte & 0xE0) == 0xC0)
				{
					// Only the lead byte is checked, against the bytes left in count. The
					// following bytes contribute their low six bits, and the error reports the
					// absolute position i + offset.
					if (i >= count - 1)
						throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
							*curByte, i + offset));

					c = (((*curByte & 0x1F) << 6) | (*(curByte + 1) & 0x3F));

					i += 2;
					curByte += 2;
				}
				else if ((*curByte & 0xF0) == 0xE0)
				{
					if (i >= count - 2)
						throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
							*curByte, i + offset));

					c = (((*curByte & 0x0F) << 12) | ((*(curByte + 1) & 0x3F) << 6) | (*(curByte + 2) & 0x3F));

					i += 3;
					curByte += 3;
				}
				else if ((*curByte & 0xF8) == 0xF0)
				{
					if (i >= count - 3)
						throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
							*curByte, i + offset));

					c = (((*curByte & 0x07) << 18) | ((*(curByte + 1) & 0x3F) << 12) | ((*(curByte + 2) & 0x3F) << 6) |
						(*(curByte + 3) & 0x3F));

					i += 4;
					curByte += 4;
				}
				else
				{
					// Bytes that start no sequence, such as a continuation byte 10xxxxxx or any
					// byte from 0xF8 up, throw.
					throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
						*curByte, i + offset));
				}

				#region ported from http://unicode.org/Public/PROGRAMS/CVTUTF/ConvertUTF.c

				if (c < 0x10000)
				{
					buff[buffSize++] = (char)(ushort)c;
				}
				else
				{
					// For example, 0x1F600 minus 0x10000 is 0xF600, so the high unit is 0xD800 +
					// 0x3D = 0xD83D and the low unit is 0xDC00 + 0x200 = 0xDE00.
					c -= 0x10000;
					buff[buffSize++] = (char)((0xD800 + ((c >> 10) & 0x3FF)));
					buff[buffSize++] = (char)((0xDC00 + (c & 0x3FF)));
				}

				#endregion
			}

			// new string(char*) stops at the first zero char, so a decoded U+0000 earlier in the
			// input also ends the string there.
			buff[buffSize] = '\0';
			return new string(buff);
		}

		/// <summary>
		/// Lead bytes are taken as given: any byte other than 0xxxxxxx or 110xxxxx is decoded as a
		/// 3-byte lead. The input must therefore hold only complete sequences for code points up to
		/// 0xFFFF.
		/// </summary>
		public static unsafe string UTF8GetString2(byte[] bytes)
		{
			char* buff = stackalloc char[bytes.Length + 1];
			int buffSize = 0;

			int i = 0;
			while (i < bytes.Length)
			{
				byte b = bytes[i];
				if ((b & 0x80) == 0x00)
				{
					buff[buffSize++] = (char)b;
					i++;
				}
				else if ((b & 0xE0) == 0xC0)
				{
					int c = (((b & 0x1F) << 6) | (bytes[i + 1] & 0x3F));
					*(buff + (buffSize++)) = (char)c;
					i += 2;
				}
				else
				{
					int c = (((b & 0x0F) << 12) | ((bytes[i + 1] & 0x3F) << 6) | (bytes[i + 2] & 0x3F));
					*(buff + (buffSize++)) = (char)c;
					i += 3;
				}
			}

			buff[buffSize] = '\0';
			return new string(buff);
		}

		/// <summary>
		/// Decodes bytes[offset, offset + count) with the same loop, indexing the array directly.
		/// </summary>
		public static unsafe string UTF8GetString2(byte[] bytes, int offset, int count)
		{
			char* buff = stackalloc char[count + 1];
			int buffSize = 0;

			int end = offset + count;
			int i = offset;
			while (i < end)
			{
				byte b = bytes[i];
				if ((b & 0x80) == 0x00)
				{
					buff[buffSize++] = (char)b;
					i++;
				}
				else if ((b & 0xE0) == 0xC0)
				{
					int c = (((b & 0x1F) << 6) | (bytes[i + 1] & 0x3F));
					*(buff + (buffSize++)) = (char)c;
					i += 2;
				}
				else
				{
					int c = (((b & 0x0F) << 12) | ((bytes[i + 1] & 0x3F) << 6) | (bytes[i + 2] & 0x3F));
					*(buff + (buffSize++)) = (char)c;
					i += 3;
				}
			}

			buff[buffSize] = '\0';
			return new string(buff);
		}

		/// <summary>
		/// Same loop over a list, reading through the list indexer.
		/// </summary>
		public static unsafe string UTF8GetString2(List<byte> bytes, int offset, int count)
		{
			char* buff = stackalloc char[count + 1];
			int buffSize = 0;

			int end = offset + count;
			int i = offset;
			while (i < end)
			{
				byte b = bytes[i];
				if ((b & 0x80) == 0x00)
				{
					buff[buffSize++] = (char)b;
					i++;
				}
				else if ((b & 0xE0) == 0xC0)
				{
					int c = (((b & 0x1F) << 6) | (bytes[i + 1] & 0x3F));
					*(buff + (buffSize++)) = (char)c;
					i += 2;
				}
				else
				{
					int c = (((b & 0x0F) << 12) | ((bytes[i + 1] & 0x3F) << 6) | (bytes[i + 2] & 0x3F));
					*(buff + (buffSize++)) = (char)c;
					i += 3;
				}
			}

			buff[buffSize] = '\0';
			return new string(buff);
		}

		public static int UTF8AppendString(byte[] bytes, int offset, int count, StringBuilder sb)
		{
			return UTF8AppendString(bytes, offset, count, false, sb);
		}

		public static unsafe int UTF8AppendString(byte[] bytes, int offset, int count, bool skipInvalidChars, StringBuilder sb)
		{
			fixed (byte* p = &bytes[0])
				return UTF8AppendString(p, offset, count, skipInvalidChars, sb);
		}

		/// <summary>
		/// Appends to sb instead of building a string. With skipInvalidChars set, only bytes that
		/// match no lead pattern are dropped, one at a time, and counted; a truncated sequence
		/// still throws. The result is count minus the skipped bytes, so 5 bytes with one invalid
		/// byte return 4.
		/// </summary>
		public static unsafe int UTF8AppendString(byte* bytes, int offset, int count, bool skipInvalidChars, StringBuilder sb)
		{
			byte* curByte = bytes + offset;

			int skippedChars = 0;

			int i = 0;
			while (i < count)
			{
				int c = 0;

				if ((*curByte & 0x80) == 0)
				{
					c = *curByte++;
					i += 1;
				}
				else if ((*curByte & 0xE0) == 0xC0)
				{
					if (i >= count - 1)
						throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
							*curByte, i + offset));

					c = (((*curByte & 0x1F) << 6) | (*(curByte + 1) & 0x3F));

					i += 2;
					curByte += 2;
				}
				else if ((*curByte & 0xF0) == 0xE0)
				{
					if (i >= count - 2)
						throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
							*curByte, i + offset));

					c = (((*curByte & 0x0F) << 12) | ((*(curByte + 1) & 0x3F) << 6) | (*(curByte + 2) & 0x3F));

					i += 3;
					curByte += 3;
				}
				else if ((*curByte & 0xF8) == 0xF0)
				{
					if (i >= count - 3)
						throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
							*curByte, i + offset));

					c = (((*curByte & 0x07) << 18) | ((*(curByte + 1) & 0x3F) << 12) | ((*(curByte + 2) & 0x3F) << 6) |
						(*(curByte + 3) & 0x3F));

					i += 4;
					curByte += 4;
				}
				else
				{
					if (!skipInvalidChars)
						throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
							*curByte, i + offset));

					i++;
					curByte++;
					skippedChars++;
					continue;
				}

				#region ported from http://unicode.org/Public/PROGRAMS/CVTUTF/ConvertUTF.c

				if (c < 0x10000)
				{
					sb.Append((char)c);
				}
				else
				{
					c -= 0x10000;
					sb.Append((char)(0xD800 + ((c >> 10) & 0x3FF)));
					sb.Append((char)(0xDC00 + (c & 0x3FF)));
				}

				#endregion
			}

			return count - skippedChars;
		}

		public static int UTF8AppendString(List<byte> bytes, int offset, int count, bool skipInvalidChars, StringBuilder sb)
		{
			// Decodes from the array the list stores its items in, so offset and count must stay
			// within the list's Count for the result to match the list's contents.
			byte[] internalArray = GetListInternalArray(bytes);
			return UTF8AppendString(internalArray, offset, count, skipInvalidChars, sb);
		}

		/// <param name="offset">offset in array <paramref name="bytes"/></param>
		/// <param name="count">max count of bytes in array <paramref name="bytes"/></param>
		public static unsafe int UTF8AppendStringWhileNotNull(byte[] bytes, int offset, int count, StringBuilder sb)
		{
			// Stops at the first zero byte found at the start of a sequence. The return value is
			// an absolute index into bytes: either that zero byte's index, or offset plus the
			// bytes consumed when count runs out. For example, "ab\0" at offset 0 returns 2.
			fixed (byte* p = &bytes[0])
			{
				byte* curByte = p + offset;

				int i = 0;
				while (i < count)
				{
					if (*curByte == 0)
						return i + offset;

					int c = 0;

					if ((*curByte & 0x80) == 0)
					{
						c = *curByte++;
						i += 1;
					}
					else if ((*curByte & 0xE0) == 0xC0)
					{
						if (i >= count - 1)
							throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
								*curByte, i + offset));

						c = (((*curByte & 0x1F) << 6) | (*(curByte + 1) & 0x3F));

						i += 2;
						curByte += 2;
					}
					else if ((*curByte & 0xF0) == 0xE0)
					{
						if (i >= count - 2)
							throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
								*curByte, i + offset));

						c = (((*curByte & 0x0F) << 12) | ((*(curByte + 1) & 0x3F) << 6) | (*(curByte + 2) & 0x3F));

						i += 3;
						curByte += 3;
					}
					else if ((*curByte & 0xF8) == 0xF0)
					{
						if (i >= count - 3)
							throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
								*curByte, i + offset));

						c = (((*curByte & 0x07) << 18) | ((*(curByte + 1) & 0x3F) << 12) | ((*(curByte + 2) & 0x3F) << 6) |
							(*(curByte + 3) & 0x3F));

						i += 4;
						curByte += 4;
					}
					else
					{
						throw new Exception(string.Format("Invalid UTF-8 sequence. Invalid UTF-8 character 0x{0:X} at position {1}.",
							*curByte, i + offset));
					}

					#region ported from http://unicode.org/Public/PROGRAMS/CVTUTF/ConvertUTF.c

					if (c < 0x10000)
					{
						sb.Append((char)c);
					}
					else
					{
						c -= 0x10000;
						sb.Append((char)(0xD800 + ((c >> 10) & 0x3FF)));
						sb.Append((char)(0xDC00 + (c & 0x3FF)));
					}

					#endregion
				}

				return (int)(curByte - p);
			}
		}

		/// <summary>
		/// Works like UTF8AppendStringWhileNotNull, but a bad lead byte or a truncated sequence
		/// ends decoding and returns its absolute index instead of throwing. Characters decoded
		/// before that point stay in sb.
		/// </summary>
		public static unsafe int UTF8AppendStringWhileNotNullOrInvalid(byte[] bytes, int offset, int count, StringBuilder sb)
		{
			fixed (byte* p = &bytes[0])
			{
				byte* curByte = p + offset;

				int i = 0;
				while (i < count)
				{
					if (*curByte == 0)
						return i + offset;

					int c = 0;

					if ((*curByte & 0x80) == 0)
					{
						c = *curByte++;
						i += 1;
					}
					else if ((*curByte & 0xE0) == 0xC0)
					{
						if (i >= count - 1)
							return i + offset;

						c = (((*curByte & 0x1F) << 6) | (*(curByte + 1) & 0x3F));

						i += 2;
						curByte += 2;
					}
					else if ((*curByte & 0xF0) == 0xE0)
					{
						if (i >= count - 2)
							return i + offset;

						c = (((*curByte & 0x0F) << 12) | ((*(curByte + 1) & 0x3F) << 6) | (*(curByte + 2) & 0x3F));

						i += 3;
						curByte += 3;
					}
					else if ((*curByte & 0xF8) == 0xF0)
					{
						if (i >= count - 3)
							return i + offset;

						c = (((*curByte & 0x07) << 18) | ((*(curByte + 1) & 0x3F) << 12) | ((*(curByte + 2) & 0x3F) << 6) |
							(*(curByte + 3) & 0x3F));

						i += 4;
						curByte += 4;
					}
					else
					{
						return i + offset;
					}

					#region ported from http://unicode.org/Public/PROGRAMS/CVTUTF/ConvertUTF.c

					if (c < 0x10000)
					{
						sb.Append((char)c);
					}
					else
					{
						c -= 0x10000;
						sb.Append((char)(0xD800 + ((c >> 10) & 0x3FF)));
						sb.Append((char)(0xDC00 + (c & 0x3FF)));
					}

					#endregion
				}

				return (int)(curByte - p);
			}
		}

		#endregion

		#region float

		public static byte[] FloatToBytes(float value)
		{
			return BitConverter.GetBytes(value);
		}

		public static void FloatToBytes(float value, byte[] bytes)
		{
			// BitConverter writes in the machine's byte order, unlike the Int32 and Int64 helpers,
			// which always put the least significant byte first.
			byte[] temp = BitConverter.GetBytes(value);
			Array.Copy(temp, 0, bytes, 0, 4);
		}

		public static void FloatToBytes(float value, byte[] bytes, int offset)
		{
			byte[] temp = BitConverter.GetBytes(value);
			Array.Copy(temp, 0, bytes, offset, 4);
		}

		#endregion

		#region int32

		/// <summary>
		/// An extension method on int. For example, 0x01020304 gives {04, 03, 02, 01}.
		/// </summary>
		public static byte[] Int32ToBytes(this int value)
		{
			return new byte[]
			{
				(byte)value,
				(byte)(value >> 8),
				(byte)(value >> 16),
				(byte)(value >> 24),
			};
		}

		public static void Int32ToBytes(int value, byte[] bytes)
		{
			bytes[0] = (byte)value;
			bytes[1] = (byte)(value >> 8);
			bytes[2] = (byte)(value >> 16);
			bytes[3] = (byte)(value >> 24);
		}

		public static unsafe void Int32ToBytes(int value, byte* bytes)
		{
			*(bytes + 0) = (byte)value;
			*(bytes + 1) = (byte)(value >> 8);
			*(bytes + 2) = (byte)(value >> 16);
			*(bytes + 3) = (byte)(value >> 24);
		}

		/// <summary>
		/// Writes four bytes at offset through offset + 3 in the same little-endian order.
		/// </summary>
		public static void Int32ToBytes(int value, byte[] bytes, int offset)
		{
			bytes[offset + 0] = (byte)value;
			bytes[offset + 1] = (byte)(value >> 8);
			bytes[offset + 2] = (byte)(value >> 16);
			bytes[offset + 3] = (byte)(value >> 24);
		}

		#endregion

		#region int64

		public static byte[] Int64ToBytes(long value)
		{
			return new byte[]
			{
				(byte)value,
				(byte)(value >> 8),
				(byte)(value >> 16),
				(byte)(value >> 24),
				(byte)(value >> 32),
				(byte)(value >> 40),
				(byte)(value >> 48),
				(byte)(value >> 56)
			};
		}

		/// <summary>
		/// Same little-endian layout over eight bytes, starting at index 0.
		/// </summary>
		public static void Int64ToBytes(long value, byte[] bytes)
		{
			bytes[0] = (byte)value;
			bytes[1] = (byte)(value >> 8);
			bytes[2] = (byte)(value >> 16);
			bytes[3] = (byte)(value >> 24);
			bytes[4] = (byte)(value >> 32);
			bytes[5] = (byte)(value >> 40);
			bytes[6] = (byte)(value >> 48);
			bytes[7] = (byte)(value >> 56);
		}

		public static void Int64ToBytes(long value, byte[] bytes, int offset)
		{
			bytes[offset] = (byte)value;
			bytes[offset + 1] = (byte)(value >> 8);
			bytes[offset + 2] = (byte)(value >> 16);
			bytes[offset + 3] = (byte)(value >> 24);
			bytes[offset + 4] = (byte)(value >> 32);
			bytes[offset + 5] = (byte)(value >> 40);
			bytes[offset + 6] = (byte)(value >> 48);
			bytes[offset + 7] = (byte)(value >> 56);
		}

		#endregion

		#region get_type bytes[]

		public static float GetFloat(byte[] bytes)
		{
			// BitConverter reads in machine byte order, which matches FloatToBytes on the same
			// machine.
			return BitConverter.ToSingle(bytes, 0);
		}

		public static float GetFloat(byte[] bytes, int offset)
		{
			return BitConverter.ToSingle(bytes, offset);
		}

		public static int GetInt32(byte[] bytes)
		{
			// Reverses Int32ToBytes. The top bit of byte 3 becomes the sign bit, so {FF,FF,FF,FF}
			// gives -1.
			return
				((int)bytes[3] << 24) |
				((int)bytes[2] << 16) |
				((int)bytes[1] << 8) |
				((int)bytes[0]);
		}

		public static int GetInt32(byte[] bytes, int offset)
		{
			return
				((int)bytes[offset + 3] << 24) |
				((int)bytes[offset + 2] << 16) |
				((int)bytes[offset + 1] << 8) |
				((int)bytes[offset]);
		}

		public static long GetInt64(byte[] bytes)
		{
			// Each byte is cast to long before shifting, because on int a shift count above 31 is
			// taken modulo 32 and the high bytes would land in the wrong place.
			return
				((long)bytes[7] << 56) |
				((long)bytes[6] << 48) |
				((long)bytes[5] << 40) |
				((long)bytes[4] << 32) |
				((long)bytes[3] << 24) |
				((long)bytes[2] << 16) |
				((long)bytes[1] << 8) |
				((long)bytes[0]);
		}

		public static long GetInt64(byte[] bytes, int offset)
		{
			return
				((long)bytes[offset + 7] << 56) |
				((long)bytes[offset + 6] << 48) |
				((long)bytes[offset + 5] << 40) |
				((long)bytes[offset + 4] << 32) |
				((long)bytes[offset + 3] << 24) |
				((long)bytes[offset + 2] << 16) |
				((long)bytes[offset + 1] << 8) |
				((long)bytes[offset]);
		}

		#endregion

		#region list

		public static T[] GetListInternalArray<T>(List<T> list)
		{
			// Scans the fields GetFields returns for CommonInfo.FlagsInspectObject and returns the
			// value of the first field whose type is exactly T[], or null when none matches. The
			// array returned is the same object the list holds, so writes through it change the
			// list.
			Type t = list.GetType();
			FieldInfo[] fs = t.GetFields(CommonInfo.FlagsInspectObject);

			foreach (FieldInfo f in fs)
			{
				if (f.FieldType == typeof(T[]))
				{
					return (T[])f.GetValue(list);
				}
			}

			return null;
		}
		#endregion
	}

}
