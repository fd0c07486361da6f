/*
 * Command-line tool that splits text files into sentences and tokens and writes one token per
 * line, with a blank line after each sentence. Options choose directory mode, add lemmas after
 * each token, or add each token's start offset. The input and output paths are always the last two
 * arguments, and each input file is read, processed and written before the next one starts.
 */
namespace PreprocessingHR
{
    using CroNERC.Core.Preprocessing.SentenceSplitting;
    using LantaRix.Data.Collections;
    using LantaRix.String.Tokenization;
    using NLPCommonCode.LantaRix.String.Lemmatization;
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;

    class Program
    {
        static void Main(string[] args)
        {
            // Fewer than two arguments cannot hold both paths, so usage is printed and the process
            // exits with code 1.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: PreprocessingHR.exe [options] input-path output-path");
                Console.WriteLine("Option -d: preprocessing all files from the input directory and writing them to the output directory");
                Console.WriteLine("Option -l: perform lemmatization in addition to sentence splitting and tokenization");
                Console.WriteLine("Option -p: write start positions of tokens in text");
                Environment.Exit(1);
            }
            PlatformID p = Environment.OSVersion.Platform;
            // Decides between '/' and '\' for output paths built in directory mode.
            bool linux = p == PlatformID.Unix || p == PlatformID.MacOSX || (int)p == 128;

            string inputPath = args[args.Length - 2];
            string outputPath = args[args.Length - 1];
            // A flag counts only when it appears exactly once, so "-d -d" turns it off. Flags are
            // matched by exact text anywhere in args, the path positions included.
            bool directories = (args.Where(x => x == "-d").Count() == 1);
            // Directory mode needs both directories to exist. File mode checks only the input
            // file; the output file is created or overwritten.
            if ((directories && Directory.Exists(inputPath) && Directory.Exists(outputPath)) || (!directories && File.Exists(inputPath)))
            {
                bool lemmatize = args.Where(x => x == "-l").Count() == 1;
                bool positions = args.Where(x => x == "-p").Count() == 1;
                List<string> filePaths = new List<string>();
                // Only files directly inside the input directory are taken; subdirectories are not
                // searched.
                if (directories) filePaths.AddRange(new DirectoryInfo(inputPath).GetFiles().Select(x => x.FullName).ToList());
                else filePaths.Add(inputPath);
                filePaths.ForEach(x =>
                {
                    // In directory mode each output file keeps its input file's name inside the
                    // output directory.
                    StreamWriter writer = new StreamWriter(directories ? (outputPath + (linux ? "/" : "\\") + Path.GetFileName(x)) : outputPath);
                    List<SentenceInfo> sentences = SentenceSplitter.Instance.GetSentences(File.ReadAllText(x));
                    sentences.ForEach(s =>
                    {
                        s.Tokens.ForEach(t =>
                        {
                            // Each token line holds the token, then every lemma, then the offset,
                            // separated by single spaces.
                            writer.Write(t.Value);
                            if (lemmatize)
                            {
                                List<string> lemmas = CroLemmatizer.Instance.GetLemmas(t.Value);
                                lemmas.ForEach(lemma => writer.Write(" " + lemma));
                            }
                            if (positions) writer.Write(" " + t.Offset);
                            writer.WriteLine();
                        });
                        // An empty line marks the end of a sentence.
                        writer.WriteLine();
                    });
                    writer.Close();
                });
            }
            else
            {
                Console.WriteLine("Usage: PreprocessingHR.exe [options] input-path output-path");
                Console.WriteLine("Input and/or output path does not exist or is incorrect (directory path given without option -d)!");
                // Exit code 2 means a path check failed, as opposed to 1 for too few arguments.
                Environment.Exit(2);
            }
        }
    }
}
