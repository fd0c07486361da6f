/*
 * Each test writes its input into the temp directory, starts the built program through the dotnet
 * host, and checks the exit code and the output file. Option -p adds offsets and -l adds lemmas to
 * each token line, -d works on directories, and wrong argument counts or paths give exit codes 1
 * and 2.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LantaRix.Tests
{
    /// <summary>
    /// Runs the built program as a child process from the tests' output folder, where the
    /// program and its data files are copied.
    /// </summary>
    public class ProgramTests : TempDirectoryTests
    {
        private static int Run(params string[] args)
        {
            // Uses the host named in DOTNET_HOST_PATH when it is set, else "dotnet" from the path.
            // The working directory is the output folder, where the data files lie.
            ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PreprocessingHR.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using (Process process = Process.Start(start))
            {
                // Standard output is read to its end before waiting, so a full pipe cannot block
                // the child while the test waits for it to exit.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void WritesTokensOneALineAndABlankLineAfterEachSentence()
        {
            string input = WriteFile("in.txt", "Ovo je prva rečenica. Ovo je druga.");
            string output = Path.Combine(dir, "out.txt");

            Assert.Equal(0, Run(input, output));

            // One token a line, punctuation included, with an empty line after each sentence.
            Assert.Equal("Ovo\nje\nprva\nrečenica\n.\n\nOvo\nje\ndruga\n.\n\n", File.ReadAllText(output));
        }

        [Fact]
        public void PositionsAreOffsetsIntoTheWholeText()
        {
            string input = WriteFile("in.txt", "Prva rečenica. Druga ide dalje.");
            string output = Path.Combine(dir, "out.txt");

            Assert.Equal(0, Run("-p", input, output));

            string[] lines = File.ReadAllLines(output);
            // Offsets count chars from the start of the whole text, so "č" counts once: "rečenica"
            // ends at 12, the full stop is at 13, and "Druga" starts at 15.
            Assert.Equal(new[] { "Prva 0", "rečenica 5", ". 13", "", "Druga 15", "ide 21", "dalje 25", ". 30", "" }, lines);
        }

        [Fact]
        public void LemmatizeOptionWritesEachTokensLemmas()
        {
            string input = WriteFile("in.txt", "Ona je kod kuće.");
            string output = Path.Combine(dir, "out.txt");

            Assert.Equal(0, Run("-l", input, output));

            // Each token is followed by its lemmas. "je" has two, and "Ona", not found with its
            // capital, stands as its own lemma.
            Assert.Equal("Ona Ona\nje biti ona\nkod kod\nkuće kuća\n. .\n\n", File.ReadAllText(output));
        }

        [Fact]
        public void LemmasComeBeforeThePosition()
        {
            string input = WriteFile("in.txt", "Danas idem.");
            string output = Path.Combine(dir, "out.txt");

            Assert.Equal(0, Run("-p", "-l", input, output));

            // "idem" starts at 6 and the full stop at 10, and each offset follows the lemmas.
            Assert.Equal(new[] { "Danas Danas 0", "idem ići 6", ". . 10", "" }, File.ReadAllLines(output));
        }

        [Fact]
        public void DirectoryOptionWritesOneOutputFilePerInputFile()
        {
            string inDir = Directory.CreateDirectory(Path.Combine(dir, "in")).FullName;
            string outDir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            WriteFile(Path.Combine("in", "a.txt"), "Prvi tekst.");
            WriteFile(Path.Combine("in", "b.txt"), "Drugi tekst.");

            // Each input file gives an output file of the same name.
            Assert.Equal(0, Run("-d", inDir, outDir));

            Assert.Equal("Prvi\ntekst\n.\n\n", File.ReadAllText(Path.Combine(outDir, "a.txt")));
            Assert.Equal("Drugi\ntekst\n.\n\n", File.ReadAllText(Path.Combine(outDir, "b.txt")));
        }

        [Fact]
        public void TooFewArgumentsExitWithOne()
        {
            Assert.Equal(1, Run(Path.Combine(dir, "out.txt")));
        }

        [Fact]
        public void WrongPathsExitWithTwo()
        {
            // A missing input file and a directory given without -d both exit with 2, and no
            // output file is created.
            Assert.Equal(2, Run(Path.Combine(dir, "missing.txt"), Path.Combine(dir, "out.txt")));
            Assert.Equal(2, Run(dir, Path.Combine(dir, "out")));
            Assert.False(File.Exists(Path.Combine(dir, "out.txt")));
        }
    }
}
