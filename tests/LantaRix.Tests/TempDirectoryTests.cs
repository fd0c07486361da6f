using System;
using System.IO;

namespace LantaRix.Tests
{
    /// <summary>
    /// Gives each test a directory of its own, deleted after the test.
    /// </summary>
    public abstract class TempDirectoryTests : IDisposable
    {
        protected readonly string dir = Directory.CreateTempSubdirectory("lantarix").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        protected string WriteFile(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }
    }
}
