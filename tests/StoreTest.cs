using System;
using ws.velbeto.com.models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Every test runs on a node address of its own, so it starts on an empty store and leaves
    /// nothing behind for the others.
    /// </summary>
    public abstract class StoreTest
    {
        protected StoreTest()
        {
            Configurations.ElsSettings.ElsUrls = "http://localhost:9200/" + Guid.NewGuid().ToString("N");
            _DefaultValues.AddRefreshWaitMs = 0;
            _DefaultValues.DeleteRefreshWaitMs = 0;
        }
    }
}
