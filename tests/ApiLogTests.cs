/*
 * Checks that each added subscription leaves one API log entry, found by subscription id
 * regardless of case or listed in full with an empty id, and that AddApiLog refuses a call whose
 * second argument is empty.
 */
using ws.velbeto.com.models;
using Xunit;

namespace Backend.Tests
{
    public class ApiLogTests : StoreTest
    {
        [Fact]
        public void EntriesBySubscriptionAndAll()
        {
            SubscriptionElsFunctions.AddSubscription(new SubscriptionEntry { Id = "sub-a" }, out string res);
            SubscriptionElsFunctions.AddSubscription(new SubscriptionEntry { Id = "sub-b" }, out res);

            var entry = Assert.Single(ApiLogElsFunctions.GetApiLogBySubscription("SUB-A"));
            Assert.Equal("ADD", entry.ApiAction);
            Assert.Equal("OK", entry.ActionState);
            Assert.Equal("subscriptionentry", entry.ApiType);
            Assert.Equal(2, ApiLogElsFunctions.GetApiLogBySubscription("").Count);

            // An empty second argument is expected to make AddApiLog return false with PARAMETER
            // MISSING.
            Assert.False(ApiLogElsFunctions.AddApiLog("sub-a", "", "SYSTEM", true, "no action", "sub-a", out res));
            Assert.Equal("PARAMETER MISSING", res);
        }
    }
}
