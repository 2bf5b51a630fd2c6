using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalleDex.Tests
{
    /// <summary>The phone's platform, set up once for every test, with a fresh data folder per test class.</summary>
    public static class Phone
    {
        public static string Init()
        {
            var folder = Path.Combine(Path.GetTempPath(), "zalledex-tests", Path.GetRandomFileName());
            global::Phone.Platform.Init(folder);
            return folder;
        }
    }
}
