using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The stand-in engine is one world on one thread, as Unity's is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class TestSetup
    {
        /// <summary>Files written by tests go to a temporary persistentDataPath.</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var path = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", path);
        }
    }
}
