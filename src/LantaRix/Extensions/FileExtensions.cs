/*
 * Extension methods that move values between streams and memory: UTF-8 text appended to a
 * StringBuilder, structs copied through a pinned byte buffer with Marshal, and 32-bit and 64-bit
 * integers and floats converted by ArrayTools. Each typed value method comes in two forms. One
 * allocates a buffer for every call. The other reuses a buffer from the caller, which must hold at
 * least the value's size. The typed reads use ReadExactly, so a stream that ends too early throws
 * EndOfStreamException rather than returning a partial value.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using LantaRix.Common;

namespace LantaRix.Extensions
{
    public static class FileExtensions
    {
        /// <summary>
        /// UTF8 version
        /// Reads numberOfBytes from stream and APPENDS them to the StringBuilder passed.
        /// </summary>
        /// <returns>Returns number of bytes read. Less than requested if EOF is reached.</returns>
        public static int ReadString(this FileStream stream, int numberOfBytes, StringBuilder sb)
        {
            const int bfSize = 16 * 1024;
            byte[] buff = new byte[bfSize]; // limits minimal size to 4!
            int count = 0;

            // numberOfBytes limits decoded bytes, not characters; the loop ends early only when
            // the stream returns no data.
            while (count < numberOfBytes)
            {
                int read = stream.Read(buff, 0, Math.Min(buff.Length, numberOfBytes - count));
                if (read <= 0)
                    break;

                // May return fewer bytes than were read; only those bytes are counted.
                int bytesDecoded = ArrayTools.UTF8AppendStringWhileNotNullOrInvalid(buff, 0, read, sb);
                // Zero progress would reread the same bytes forever, so it throws and names the
                // first byte of the block.
                if (bytesDecoded == 0)
                    throw new Exception(string.Format("Invalid UTF-8 character 0x{0:X}", buff[0]));
                count += bytesDecoded;

                if (bytesDecoded < read)
                {
                    // Seeks back over the undecoded tail so that the next Read starts with it,
                    // e.g. 16384 bytes read and 16381 decoded moves Position back by 3. The stream
                    // must support seeking.
                    stream.Position -= read - bytesDecoded;
                }
            }
            // Below numberOfBytes when the stream ends first.
            return count;
        }

        public static int Read(this Stream stream, byte[] buff)
        {
            // One Read call, which may return fewer bytes than buff.Length.
            return stream.Read(buff, 0, buff.Length);
        }

        public static T Read<T>(this Stream stream)
            where T : struct
        {
            // Marshal.SizeOf gives the unmanaged layout size, which can differ from the managed
            // size, and sets how many bytes are consumed.
            int typeSize = Marshal.SizeOf(typeof(T));
            byte[] tempBuff = new byte[typeSize];
            return ReadInternal<T>(stream, tempBuff, typeSize);
        }

        public static T Read<T>(this Stream stream, byte[] buff)
            where T : struct
        {
            int typeSize = Marshal.SizeOf(typeof(T));
            // buff must hold at least typeSize bytes; reusing it avoids one allocation per call.
            return ReadInternal<T>(stream, buff, typeSize);
        }

        private static T ReadInternal<T>(Stream stream, byte[] buff, int typeSize)
        {
            // Reads until typeSize bytes are in; a stream that ends first throws
            // EndOfStreamException.
            stream.ReadExactly(buff, 0, typeSize);

            // Pinning keeps the array from moving while Marshal copies from its raw address.
            GCHandle gch = GCHandle.Alloc(buff, GCHandleType.Pinned);
            T ret = (T)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(T));
            gch.Free();

            return ret;
        }

        public static void Write(this Stream stream, byte[] buff)
        {
            stream.Write(buff, 0, buff.Length);
        }

        public static void Write<T>(this Stream stream, T value)
            where T : struct
        {
            int typeSize = Marshal.SizeOf(typeof(T));
            byte[] buff = new byte[typeSize];
            WriteInternal(stream, value, buff, typeSize);            
        }

        public static void Write<T>(this Stream stream, T value, byte[] buff)
            where T : struct
        {
            int typeSize = Marshal.SizeOf(typeof(T));
            WriteInternal(stream, value, buff, typeSize);
        }

        private static void WriteInternal<T>(Stream stream, T value, byte[] buff, int typeSize)
        {
            GCHandle gch = GCHandle.Alloc(buff, GCHandleType.Pinned);
            // fDeleteOld is false because the buffer holds raw bytes, not an earlier structure
            // whose allocations would need freeing.
            Marshal.StructureToPtr(value, gch.AddrOfPinnedObject(), false);
            gch.Free();

            // Writes only typeSize bytes, even when the caller's buffer is longer.
            stream.Write(buff, 0, typeSize);
        }

        public static int ReadInt32(this Stream stream)
        {
            byte[] buff = new byte[4];
            stream.ReadExactly(buff, 0, buff.Length);
            return ArrayTools.GetInt32(buff);
        }

        public static int ReadInt32(this Stream stream, byte[] buff)
        {
            // Fills and decodes only the first four bytes, so a longer reusable buffer also works.
            stream.ReadExactly(buff, 0, 4);
            return ArrayTools.GetInt32(buff);
        }

        public static long ReadInt64(this Stream stream)
        {
            byte[] buff = new byte[sizeof(long)];
            stream.ReadExactly(buff, 0, buff.Length);
            return ArrayTools.GetInt64(buff);
        }

        public static long ReadInt64(this Stream stream, byte[] buff)
        {
            // Needs at least eight bytes in buff, because sizeof(long) is always 8.
            stream.ReadExactly(buff, 0, sizeof(long));
            return ArrayTools.GetInt64(buff);
        }

        public static float ReadFloat(this Stream stream)
        {
            byte[] buff = new byte[sizeof(float)];
            stream.ReadExactly(buff, 0, buff.Length);
            return ArrayTools.GetFloat(buff);
        }

        public static float ReadFloat(this Stream stream, byte[] buff)
        {
            stream.ReadExactly(buff, 0, sizeof(float));
            return ArrayTools.GetFloat(buff);
        }

        public static void WriteInt32(this Stream stream, int value)
        {
            byte[] buff = new byte[4];
            ArrayTools.Int32ToBytes(value, buff);
            stream.Write(buff, 0, buff.Length);
        }

        public static void WriteInt32(this Stream stream, int value, byte[] buff)
        {
            ArrayTools.Int32ToBytes(value, buff);
            // Always writes four bytes, so buff must hold at least four.
            stream.Write(buff, 0, 4);
        }

        public static void WriteInt64(this Stream stream, long value)
        {
            byte[] buff = new byte[8];
            ArrayTools.Int64ToBytes(value, buff);
            stream.Write(buff, 0, buff.Length);
        }

        public static void WriteInt64(this Stream stream, long value, byte[] buff)
        {
            ArrayTools.Int64ToBytes(value, buff);
            stream.Write(buff, 0, 8);
        }

        public static void WriteFloat(this Stream stream, float value)
        {
            byte[] buff = new byte[4];
            ArrayTools.FloatToBytes(value, buff);
            stream.Write(buff, 0, buff.Length);
        }

        public static void WriteFloat(this Stream stream, float value, byte[] buff)
        {
            ArrayTools.FloatToBytes(value, buff);
            // Writes four bytes whatever the buffer length; a longer buffer contributes only its
            // first four bytes.
            stream.Write(buff, 0, 4);
        }
    }
}
