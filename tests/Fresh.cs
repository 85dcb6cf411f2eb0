using System;
using System.IO;
using GTA;
using Xunit;

// The tests share the stand-in's one world, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScamV.Tests
{
    /// <summary>
    /// Each test starts from a fresh world, in a working folder of its own that has scripts/.
    /// </summary>
    public abstract class Fresh
    {
        protected Fresh()
        {
            Host.Reset();
            string folder = Path.Combine(Path.GetTempPath(), "scamv-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "scripts"));
            Directory.SetCurrentDirectory(folder);
        }
    }
}
