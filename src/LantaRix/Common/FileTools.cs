using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

namespace LantaRix.Common
{
    public static class FileTools
    {
        /// <summary>
        /// Inserts ext between the file name and its extension.
        /// </summary>
        /// <param name="file">File path.</param>
        /// <param name="ext">Text to insert before the extension.</param>
        /// <returns>Path with the inserted text.</returns>
        public static string PrependExtension(string file, string ext)
        {
            return Path.Combine(Path.GetDirectoryName(file), 
                Path.GetFileNameWithoutExtension(file) + ext + Path.GetExtension(file));
        }

        /// <summary>
        /// Used for splitting bigger document sets to avoid huge directories.
        /// </summary>
        /// <param name="dir">Directory to split.</param>
        /// <param name="fileSplit">Splits files to directories by this size.</param>
        public static void SplitFilesInDirectory(string dir, int fileSplit)
        {
            string[] filePaths = Directory.GetFiles(dir);
            // Example: 25 files with fileSplit 10 give 3 directories named 1, 2, 3.
            int dirNum = (int)Math.Ceiling((double)filePaths.Length / (double)fileSplit);
            int curDir = 1;
            int cnt = 0;
            // Names are zero-padded to the digit count of the directory total, e.g. 01..12, so
            // they sort in order.
            int padNum = dirNum.ToString().Length;
            string destPath = Path.Combine(dir, curDir.ToString().PadLeft(padNum, '0'));
            if (!Directory.Exists(destPath))
                Directory.CreateDirectory(destPath);
            foreach (string file in filePaths)
            {
                File.Move(file, Path.Combine(destPath, Path.GetFileName(file)));
                // A new directory is created after every full batch, so an exact multiple leaves
                // one empty directory at the end.
                if (++cnt % fileSplit == 0)
                {
                    destPath = Path.Combine(dir, (++curDir).ToString().PadLeft(padNum, '0'));
                    if (!Directory.Exists(destPath))
                        Directory.CreateDirectory(destPath);
                }
            }
        }

        /// <summary>
        /// Checks if the UTF-8 BOM (0xEF 0xBB 0xBF) is at the beginning of the byte array.
        /// </summary>
        /// <param name="b">Bytes to check for BOM.</param>
        /// <returns>True if bytes start with BOM else false.</returns>
        public static bool BeginsWithBOM(byte[] b)
        {
            if (b.Length < 3)
                return false;

            if (b[0] == 0xef && b[1] == 0xbb && b[2] == 0xbf)
                return true;

            return false;
        }
        
        /// <summary>
        /// Returns the bytes actually delivered to the delegate, which may be fewer than toRead.
        /// </summary>
        public static long BlockRead(Stream stream, long toRead, byte[] buff, BlockReadDelegate blockReadDelegate)
        {
            long startRead = toRead;
            int i = 0;
            int numOfTries = 10;
            int sleep = 1;
            while (toRead > 0)
            {
                int read = stream.Read(buff, 0, (int)Math.Min(buff.Length, toRead));

                // A zero read is retried up to ten times, 1 ms apart, for a stream that is still
                // growing.
                if (read == 0)
                {
                    if (i++ >= numOfTries)
                        break;
                    // if end is not reached just continue after a few miliseconds
                    Thread.Sleep(sleep);
                }
                else
                    blockReadDelegate(buff, read);

                toRead -= read;
            }
            return startRead - toRead;
        }

        /// <summary>
        /// Function for breaking fs file into many chunks of size defined with minSize cutting it only on byte specified with the delimiter.
        /// </summary>
        /// <param name="fs">File which will be broken into many indexes.</param>
        /// <param name="minSize">Minimum size of a chunk. AS chunk boundaries are considered positions in file which are positiveRead(resulting) * minSize.</param>
        /// <param name="delimiter">Byte on which to break the file.</param>
        /// <returns>List of broken file boundries.</returns>
        public static List<long> BreakFileOnDelimiters(FileStream fs, int minSize, byte delimiter)
        {
            List<long> ret = new List<long>();
            // The first boundary is searched from minSize on, so every chunk except possibly the
            // last is at least minSize long.
            long pos = minSize;
            byte[] buff = new byte[1024];
            while (pos < fs.Length)
            {
                fs.Position = pos;
                int endPos, read;
                do
                {
                    endPos = 0;
                    read = fs.Read(buff, 0, buff.Length);
                    if (read == 0)
                        break;
                    while (endPos < read && buff[endPos] != delimiter)
                        endPos++;
                    // pos moves to the delimiter, or past the whole buffer when none was found.
                    pos += endPos; // uvećava se poziciju
                    if (endPos < read)
                    {
                        // The boundary is the delimiter's offset, so the delimiter starts the next
                        // chunk.
                        ret.Add(pos);
                        break;
                    }
                } while (endPos < read);
                // The next search starts minSize bytes after this boundary.
                pos += minSize;
            }
            // The file length always closes the list; an empty file gives just 0.
            if (ret.Count == 0 || ret[ret.Count - 1] != fs.Length)
                ret.Add(fs.Length);
            return ret;
        }
    }
}
