/*
 * Static helpers turn durations, counts and byte sizes into short readable strings, render bytes
 * as bits or hex, split and join text, format exception chains and count tokens in a file. Number
 * and size output goes through FormatGeneric, which scales a value by 1000 or 1024 to a prefix and
 * prints it with the shared NumberFormat. The public Default fields are read by every overload
 * that takes no explicit value, so changing them changes the output of those calls. Duration
 * overloads turn double seconds into a TimeSpan, and anything under a minute falls back to
 * FormatNumber. Token counting cuts the file into byte ranges, counts them on a work queue and
 * sums the results into one total.
 */
namespace LantaRix.String
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Globalization;
    using System.IO;

    using LantaRix.Common;
    using LantaRix.Common.Counters;
    using LantaRix.String.Tokenization;
    using LantaRix.Threading;
    

    public static class StringTools
    {
        /// <summary>
        /// Used by every formatter here. The static constructor sets '.' as the group separator and
        /// ',' as the decimal separator, so 2.5 prints as "2,5". None of the format strings built
        /// here contain ',', so the group separator does not show up in their output.
        /// </summary>
        public static NumberFormatInfo NumberFormat;
        /// <summary>
        /// Decimal places used when a caller passes no count; FormatTime also uses it for
        /// fractional seconds.
        /// </summary>
        public static int DefaultNumDecimals = 2;
        /// <summary>
        /// Number of units FormatTime writes by default; with 2, 3725 seconds prints as "1h 2m".
        /// </summary>
        public static int DefaultNumTimeUnits = 2;
        /// <summary>
        /// When true, decimal places are filled with '0' digits and always shown, giving "2,50"
        /// instead of "2,5" from '#' digits.
        /// </summary>
        public static bool DefaultAlwaysShowDecimals = false;
        /// <summary>
        /// Whether FormatTimeBasic keeps fractional seconds when the caller does not say.
        /// </summary>
        public static bool DefaultShowTimeDecimals = false;

        static StringTools()
        {
            NumberFormat = new NumberFormatInfo();
            NumberFormat.NumberGroupSeparator = ".";
            NumberFormat.NumberDecimalSeparator = ",";
        }

        public static string FormatTime(Stopwatch t)
        {
            return FormatTime(t.Elapsed);
        }

        public static string FormatTime(TimeSpan t)
        {
            return FormatTime(t.TotalSeconds, DefaultNumTimeUnits);
        }

        /// <summary>
        /// Years are counted as 365 days and months as 30 days of t.Days. Units are written largest
        /// first and output stops once numOfTimeUnits units are written, so the smaller units are
        /// dropped rather than rounded.
        /// </summary>
        public static string FormatTime(TimeSpan t, int numOfTimeUnits)
        {
            //default number of units
            if (numOfTimeUnits <= 0) numOfTimeUnits = 1;

            string res = "";

            //use time units for time over 60 seconds
            int used = 0;
            // Only durations of at least a minute are split into units. Shorter ones, negative
            // ones included, go to the else branch as a single seconds value, so 42.5 s prints as
            // "42,5 s" with the space FormatGeneric adds.
            if (t.TotalSeconds >= 60)
            {
                //get portions of time
                int years = (int)(t.Days / 365);
                int months = (int)((t.Days - years * 365) / 30);
                int days = (int)(t.Days - (years * 365) - months * 30);
                // Seconds is what remains after whole days, hours and minutes are removed, so the
                // fraction is kept; 90.5 s gives 1 minute and 30.5.
                double seconds = t.TotalSeconds - (((t.Days * 24d + t.Hours) * 60d + t.Minutes) * 60d);

                //combine portions into string
                if (years > 0)
                {
                    res += years + "Y";
                    used++;
                }
                if (used < numOfTimeUnits)
                {
                    // This check and the ones below write a unit if it is nonzero. They also write
                    // it as 0 when a larger unit was already written and a smaller unit is
                    // nonzero. So 3605 s with 3 units gives "1h 0m 5s" rather than "1h 5s".
                    if (months > 0 || (years > 0 && (days > 0 || t.Hours > 0 || t.Minutes > 0 || seconds > 0)))
                    {
                        res += (res.Length > 0 ? " " : "") + months + "M";
                        used++;
                    }
                }
                if (used < numOfTimeUnits)
                {
                    if (days > 0 || ((years > 0 || months > 0) && (t.Hours > 0 || t.Minutes > 0 || seconds > 0)))
                    {
                        res += (res.Length > 0 ? " " : "") + days + "d";
                        used++;
                    }
                }
                if (used < numOfTimeUnits)
                {
                    if (t.Hours > 0 || ((years > 0 || months > 0 || days > 0) && (t.Minutes > 0 || seconds > 0)))
                    {
                        res += (res.Length > 0 ? " " : "") + t.Hours + "h";
                        used++;
                    }
                }
                if (used < numOfTimeUnits)
                {
                    if (t.Minutes > 0 || ((years > 0 || months > 0 || days > 0 || t.Hours > 0) && seconds > 0))
                    {
                        res += (res.Length > 0 ? " " : "") + t.Minutes + "m";
                        used++;
                    }
                }
                if (used < numOfTimeUnits)
                {
                    if (seconds > 0)
                    {
                        // Seconds get DefaultNumDecimals places only when at least one more unit
                        // would still fit. As the last allowed unit they get none, so the 3605 s
                        // example ends in "5s".
                        res += ((res.Length > 0 ? " " : "") + seconds.ToString("0." + new string(DefaultAlwaysShowDecimals ? '0' : '#', used < numOfTimeUnits - 1 ? DefaultNumDecimals : 0), NumberFormat) + "s");
                        used++;
                    }
                }
            }
            else res = FormatNumber(t.TotalSeconds, numOfTimeUnits > 1 ? DefaultNumDecimals : 0, DefaultAlwaysShowDecimals) + "s";
            return res;

        }

        /// <summary>
        /// Formats time in seconds to (AAy)( MMm)( ddd)( hhh)( mmm)s
        /// </summary>
        public static string FormatTime(double seconds)
        {
            return FormatTime(seconds, DefaultNumTimeUnits);
        }

        /// <summary>
        /// Values whose magnitude is below one second skip TimeSpan and go to FormatNumber, whose
        /// prefix scaling turns 0.005 into "5 ms". Infinities print as the double's own text.
        /// </summary>
        public static string FormatTime(double seconds, int numOfTimeUnits)
        {
            if (double.IsInfinity(seconds)) return seconds.ToString();
            if (Math.Abs(seconds) < 1)
            {
                return FormatNumber(seconds, numOfTimeUnits > 1 ? DefaultNumDecimals : 0, DefaultAlwaysShowDecimals) + "s";
            }
            return FormatTime(TimeSpan.FromSeconds(seconds), numOfTimeUnits);
        }

        /// <summary>
        /// Formats time instance to ToString() representation
        /// </summary>
        public static string FormatTimeBasic(Stopwatch t)
        {
            return FormatTimeBasic(t.Elapsed);
        }

        /// <summary>
        /// Formats time instance to ToString() representation
        /// </summary>
        public static string FormatTimeBasic(TimeSpan t)
        {
            return FormatTimeBasic(t.TotalSeconds, DefaultShowTimeDecimals);
        }

        /// <summary>
        /// Formats time instance to ToString() representation
        /// </summary>
        public static string FormatTimeBasic(TimeSpan t, bool showDecimals)
        {
            // Casting TotalSeconds to int drops the fraction, so 3725.7 s becomes "01:02:05". With
            // showDecimals the TimeSpan's own fractional digits stay.
            if (!showDecimals) t = TimeSpan.FromSeconds((int)t.TotalSeconds);
            return t.ToString();
        }

        public static string FormatTimeBasic(double seconds)
        {
            return FormatTimeBasic(seconds, DefaultShowTimeDecimals);
        }

        /// <summary>
        /// Formatirano kao hh:mm:ss.tt
        /// </summary>
        public static string FormatTimeBasic(double seconds, bool showDecimals)
        {
            // An infinite value cannot become a TimeSpan, so it is returned as the double's text.
            if (double.IsInfinity(seconds)) return seconds.ToString();
            return FormatTimeBasic(TimeSpan.FromSeconds(seconds), showDecimals);
        }

        /// <summary>
        /// Returns formated number with given decimals.
        /// </summary>
        /// <param name="n">Number</param>
        public static string FormatNumber(double n)
        {
            return FormatNumber(n, DefaultNumDecimals, DefaultAlwaysShowDecimals);
        }

        public static string FormatNumber(double n, int numOfDecimals)
        {
            return FormatNumber(n, numOfDecimals, DefaultAlwaysShowDecimals);
        }

        /// <summary>
        /// Pads "0." to numOfDecimals + 2 characters with '0' (always shown) or '#' (optional)
        /// digits; 2 decimals give "0.##". It then applies SI prefixes with base 1000, so 1234567
        /// prints as "1,23 M".
        /// </summary>
        public static string FormatNumber(double n, int numOfDecimals, bool alwaysShowDecimals)
        {
            double num = n;
            string format = "0.";
            return FormatGeneric(num, format.PadRight(numOfDecimals + 2, alwaysShowDecimals ? '0' : '#'), false);
        }

        /// <summary>
        /// Returns formated number with b and SI prefix.
        /// </summary>
        public static string FormatSize(double n)
        {
            return FormatSize(n, DefaultNumDecimals, DefaultAlwaysShowDecimals);
        }


        public static string FormatSize(double n, int numOfDecimals)
        {
            return FormatSize(n, numOfDecimals, DefaultAlwaysShowDecimals);
        }

        /// <summary>
        /// Uses the same format as FormatNumber but steps by 1024 and appends "B": 1536 gives "1,5
        /// KB" and 500 gives "500 B".
        /// </summary>
        public static string FormatSize(double n, int numOfDecimals, bool alwaysShowDecimals)
        {
            double num = n;
            string format = "0.";
            return FormatGeneric(num, format.PadRight(numOfDecimals + 2, alwaysShowDecimals ? '0' : '#'), true) + "B";
        }

        /// <summary>
        /// Divides n by the step until its magnitude is below the step. A nonzero value below 1 is
        /// then multiplied back up while a lower prefix exists. A space is always written after the
        /// number, even with the empty prefix, so a suffix the caller appends stays separated.
        /// </summary>
        public static string FormatGeneric(double n, string format, bool isByteBase)
        {
            // Non-byte prefixes start at index 3, the empty prefix, so values can move down to
            // milli, micro and nano. Byte prefixes start at the empty prefix and never go below
            // it.
            string[] prefs = isByteBase ? new string[] { "", "K", "M", "G", "T", "P", "E" } : new string[] { "n", "µ", "m", "", "K", "M", "G", "T", "P", "E" };
            int div = isByteBase ? 1024 : 1000;
            int pi = isByteBase ? 0 : 3;

            //increase prefix
            double d = n;
            while (Math.Abs(d) >= div)
            {
                d = d / div;
                pi++;
                // Stops at the last prefix, so larger values keep a big mantissa with that prefix
                // instead of indexing past the array.
                if (pi >= prefs.Length - 1) break;
            }
            //decrease prefix
            while (Math.Abs(d) < 1 && d != 0 && pi > 0)
            {
                // Zero is left alone because of the d != 0 test. With the byte base pi starts at
                // 0, so 0.5 prints as "0,5 B".
                d = d * div;
                pi--;
            }

            if (prefs[pi].Length > 0) return d.ToString(format, NumberFormat) + " " + prefs[pi];
            else return d.ToString(format, NumberFormat) + " ";
        }

        /// <summary>
        /// Format exception message to string, including inner exceptions.
        /// </summary>
        public static string FormatErrorMessage(string message, Exception e)
        {
            return FormatErrorMessage(message, e, false);
        }

        /// <summary>
        /// Format exception message to string, including inner exceptions.
        /// </summary>
        public static string FormatErrorMessage(string message, Exception e, bool appendLineDelimiter)
        {
            // The message is prepended as it is, so braces in it are not read as placeholders.
            string s = message + String.Format("\r\n\r\nError message:\r\n{0}", e.Message);
            // Walks the whole InnerException chain from the first inner exception to the
            // innermost, adding one section per message.
            for(Exception x = e.InnerException; x != null; x = x.InnerException)
                s += String.Format("\r\n\r\nInner exception message:\r\n{0}", x.Message);
            // Exception.ToString adds the type name, message, stack trace and inner exceptions
            // after the short messages.
            s += String.Format("\r\n\r\nDetailed message:\r\n{0}", e.ToString());
            if (appendLineDelimiter) s += "\r\n\r\n" + new String('-', 60) + "\r\n";
            // Trim strips leading blank lines when message is empty. It also strips the line break
            // after the dashes, so with appendLineDelimiter the text ends on the dashes.
            return s.Trim();
        }

        public static string FormatBits(int value)
        {
            return FormatBits(value.Int32ToBytes());
        }

        /// <summary>
        /// Writes 8 characters per byte in array order, lowest bit first within each byte, so the
        /// byte 0x01 becomes "10000000".
        /// </summary>
        public static string FormatBits(byte[] b)
        {
            StringBuilder res = new StringBuilder(b.Length);
            for (int i = 0; i < b.Length; i++)
                for (int j = 0; j < 8; j++)
                    res.Append((b[i] & (1 << j)) == 0 ? '0' : '1');
            return res.ToString();
        }

        public static string FormatHex(int value)
        {
            return FormatHex(value.Int32ToBytes());
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte in array order, so the bytes 0x0A, 0xFF give
        /// "0AFF".
        /// </summary>
        public static string FormatHex(byte[] b)
        {
            StringBuilder res = new StringBuilder(b.Length);
            for (int i = 0; i < b.Length; i++)
                res.Append(b[i].ToString("X2"));
            return res.ToString();
        }

        /// <summary>
        /// Splits string into block of characters
        /// E.g. for string "abcdefghijk" and split points 3,5,10 it would return "abc", "de", "fghij", "k"
        /// </summary>
        public static List<string> SplitStringOnPoints(string s, List<int> splitPoints)
        {
            List<string> l = new List<string>(splitPoints.Count + 1);
            int i, last = 0;
            // Points are absolute offsets and must not decrease; a smaller point after a larger
            // one makes the Substring length negative, which throws. The loop stops at the first
            // point past the end of s, so later points are ignored.
            for (i = 0; i < splitPoints.Count && splitPoints[i] <= s.Length; i++)
            {
                l.Add(s.Substring(last, splitPoints[i] - last));
                last = splitPoints[i];
            }
            // Text after the last used point becomes the final piece. Nothing is added when that
            // point equals the length, so no empty trailing piece appears.
            if (last < s.Length) l.Add(s.Substring(last));
            return l;
        }

        /// <summary>
        /// Joins list of strings side by side, each block spaced by defined number of spaces.
        /// Warning: each string should contain the same number of lines!
        /// </summary>
        public static string JoinSideBySide(List<string> stringBlocks, int blockSpacing)
        {
            //res
            StringBuilder res = new StringBuilder();
            //string lines for each block
            List<string[]> blockLines = stringBlocks.Select(x => x.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)).ToList();
            //find maximum lengths of all lines in the blocks
            List<int> blockLenghts = new List<int>();
            // Line count per block, so a block that has run out of lines gets an empty, padded
            // cell in the later rows.
            List<int> blockNumLines = new List<int>();
            int numLines = 0;
            foreach (string[] b in blockLines)
            {
                // The split removed empty lines, and Max throws on an empty sequence, so each
                // block needs at least one non-empty line.
                blockLenghts.Add(b.Max(y => y.Length));
                blockNumLines.Add(b.Length);
            }
            // The row count is the tallest block's line count.
            numLines = blockLines.Max(x => x.Length);
            //join the lines
            for (int i = 0; i < numLines; i++)
            {
                // Each cell is padded to its block's widest line plus blockSpacing, which keeps
                // the columns aligned in every row.
                for (int b = 0; b < blockLines.Count; b++)
                    res.Append((i >= blockNumLines[b] ? "" : blockLines[b][i]).PadRight(blockLenghts[b] + blockSpacing, ' '));
                res.AppendLine();
            }
            return res.ToString();
        }

        /// <summary>
        /// Counts tokens in a file using multi-threading.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>Number of tokens in the file.</returns>
        public static long CountTokensInFile(string fileName)
        {
            // A new TokenizeFile is created for each call; its numTokens field carries the result.
            TokenizeFile tf = new TokenizeFile();
            return tf.CountTokens(fileName);
        }

        /// <summary>
        /// Class for tokenizing a given file using multiple threads.
        /// </summary>
        private class TokenizeFile
        {
            /// <summary>
            /// One work item: the byte range from Begin to End of the shared stream Fs.
            /// </summary>
            class TWork { public long Begin { get; set; } public long End { get; set; } public FileStream Fs { get; set; } }

            /// <summary>
            /// Target chunk length of 2 MiB, passed to the file splitter.
            /// </summary>
            private const int blockSize = 2 * 1024 * 1024;

            /// <summary>
            /// A single tokenizer shared by all worker threads. The static constructor creates one,
            /// and each CountTokens call replaces it.
            /// </summary>
            private static TokenizerFast thTokenizer;
            /// <summary>
            /// Running total, reset at the start of each count and added to by the workers under a
            /// lock.
            /// </summary>
            private long numTokens;

            static TokenizeFile()
            {
                thTokenizer = new TokenizerFast();
            }

            public long CountTokens(string fileName)
            {
                numTokens = 0;
                thTokenizer = new TokenizerFast();
                using FileStream fs = new FileStream(fileName, FileMode.Open);
                // The list holds chunk end offsets. Chunk i runs from the previous offset, or 0
                // for the first chunk, up to res[i].
                List<long> res = FileTools.BreakFileOnDelimiters(fs, blockSize, 10);
                // Length of the longest chunk. Offsets 100, 250, 300 give lengths 100, 150, 50 and
                // a max of 150. Every per-thread buffer gets this size, so any chunk fits.
                int max = (int)res.Select((x, i) => i == 0 ? x : x - res[i - 1]).Max();
                long prevElem = 0;
                // Creates one buffer per worker thread; RunCount receives it as threadData and
                // reads into it.
                WorkQueue wq = new WorkQueue((int x) => new byte[max]);
                // Progress is measured in chunks, and the status line shows the percent done and
                // an ETA.
                wq.Counter.CountEnd = res.Count;
                wq.Counter.SetWriteStatsDelegate(x => Console.Write("\rDone: {0:0.0}%, ETA: {1}       ", 100.0 * x.Count / res.Count, StringTools.FormatTime(x.EstimatedTimeRemaining)));
                for (int i = 0; i < res.Count; i++)
                {
                    wq.EnqueueTask(RunCount, new TWork() { Begin = prevElem, End = res[i], Fs = fs });
                    prevElem = res[i];
                }
                // Blocks until every chunk is counted, so numTokens is complete when it is
                // returned.
                wq.WaitAndFinish();
                
                return numTokens;
            }

            bool RunCount(object taskData, object threadData)
            {
                TWork t = (TWork)taskData;
                byte[] buf = (byte[])threadData;
                int r;
                // The seek and the read run under one lock on the shared stream, so no other
                // thread can move Position between them. The byte count r, not the range length,
                // limits what is decoded.
                lock (t.Fs) { t.Fs.Position = t.Begin; r = t.Fs.Read(buf, 0, (int)(t.End - t.Begin)); }
                string text = Encoding.UTF8.GetString(buf, 0, r);
                r = thTokenizer.CountTokens(text);
                // Locking the instance keeps concurrent additions to numTokens from being lost.
                lock (this) numTokens += r;
                return true;
            }
        }
    }
}
