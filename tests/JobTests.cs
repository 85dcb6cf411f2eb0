using System.IO;
using GTA;
using Xunit;

namespace ScamV.Tests
{
    public class JobTests : Fresh
    {
        [Fact]
        public void StartPostsLoadedAndAbortSavesTheInventory()
        {
            new Main();
            Assert.Contains(Host.Posts, post => post.Contains("script loaded successfully"));
            Host.Abort();
            Assert.Contains("Dumps101=0", File.ReadAllText("scripts/ScamV.ini"));
        }
    }
}
