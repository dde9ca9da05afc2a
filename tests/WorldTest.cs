using UnityEngine;
using Xunit;

// The tests share the stand-in's one static world, so they never run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RHCP.Tests
{
    /// <summary>Each test starts on an empty world in play mode.</summary>
    public abstract class WorldTest
    {
        protected WorldTest()
        {
            EngineHost.Reset();
            EngineHost.EnterPlayMode();
        }
    }
}
