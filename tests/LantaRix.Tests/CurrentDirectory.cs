using Xunit;

namespace LantaRix.Tests
{
    /// <summary>
    /// Tests that change or read the working directory run one at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class CurrentDirectory
    {
        public const string Name = "Current directory";
    }
}
