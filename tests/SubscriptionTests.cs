/*
 * Tests storing subscriptions: adding with a given or generated id, reading by id, by query and by
 * login id, updating and removing. The tests show ids kept lower-cased and matched whatever their
 * case, a login listed twice giving one result, and an update that changes only some fields.
 */
using System.Collections.Generic;
using ws.velbeto.com.models;
using Xunit;

namespace Backend.Tests
{
    public class SubscriptionTests : StoreTest
    {
        [Fact]
        public void AddGetQueryListUpdateRemove()
        {
            var added = SubscriptionElsFunctions.AddSubscription(new SubscriptionEntry
            {
                Id = "Sub-ACME",
                DisplayName = "Acme",
                AdminLoginIds = new List<string> { "login-1" }
            }, out string res);
            Assert.Equal("OK", res);
            // The given id is stored lower-cased.
            Assert.Equal("sub-acme", added.Id);

            Assert.Equal("Acme", SubscriptionElsFunctions.GetSubscription("sub-acme").DisplayName);
            // The query matches the id whatever its case and reports OK FOUND.
            Assert.Equal("sub-acme", SubscriptionElsFunctions.QuerySubscriptionEntry("SUB-ACME", out res).Id);
            Assert.Equal("OK FOUND", res);
            Assert.Equal("sub-acme", Assert.Single(SubscriptionElsFunctions.GetAllSubscriptions()).Id);
            // Found through the admin login list; an unlisted login gives an empty result, not
            // null.
            Assert.Equal("sub-acme", Assert.Single(SubscriptionElsFunctions.GetSubscriptionsByLoginId("login-1")).Id);
            Assert.Empty(SubscriptionElsFunctions.GetSubscriptionsByLoginId("login-2"));

            SubscriptionElsFunctions.UpdateSubscription("sub-acme", new SubscriptionEntry { DisplayName = "Acme Ltd", State = 1 }, out res);
            var stored = SubscriptionElsFunctions.GetSubscription("sub-acme");
            Assert.Equal("Acme Ltd", stored.DisplayName);
            Assert.Equal(1, stored.State);

            Assert.True(SubscriptionElsFunctions.RemoveSubscriptionById("sub-acme", out res));
            Assert.Null(SubscriptionElsFunctions.GetSubscription("sub-acme"));
        }

        [Fact]
        public void AddAndListRules()
        {
            // No Id is given, so the add supplies one, read back through added.Id.
            var added = SubscriptionElsFunctions.AddSubscription(new SubscriptionEntry
            {
                DisplayName = "Acme",
                AdminLoginIds = new List<string> { "login-1" },
                ReadonlyLoginIds = new List<string> { "login-1" }
            }, out string res);

            // PlanType was not set and reads back as 0.
            Assert.Equal(0, SubscriptionElsFunctions.GetSubscription(added.Id).PlanType);
            // login-1 sits in both the admin and read-only lists, yet the subscription comes back
            // once.
            Assert.Single(SubscriptionElsFunctions.GetSubscriptionsByLoginId("login-1"));
            // The upper-case form of the stored id counts as the same id and is refused.
            Assert.Null(SubscriptionElsFunctions.AddSubscription(new SubscriptionEntry { Id = added.Id.ToUpper() }, out res));
            Assert.Equal("Subscription or ID already exists!", res);
        }

        [Fact]
        public void UpdateKeepsWhatItIsNotGivenAndRemoveResults()
        {
            var added = SubscriptionElsFunctions.AddSubscription(new SubscriptionEntry { DisplayName = "Acme", PlanType = 2, CustomerRemark = "key account" }, out string res);

            SubscriptionElsFunctions.UpdateSubscription(added.Id, new SubscriptionEntry { State = 1, PlanType = 5 }, out res);
            var stored = SubscriptionElsFunctions.GetSubscription(added.Id);
            Assert.Equal(1, stored.State);
            // The update's PlanType of 5 is not applied while its State is; DisplayName and
            // CustomerRemark, not given, stay as added.
            Assert.Equal(2, stored.PlanType);
            Assert.Equal("Acme", stored.DisplayName);
            Assert.Equal("key account", stored.CustomerRemark);

            Assert.False(SubscriptionElsFunctions.RemoveSubscriptionById("no-such-id", out res));
            Assert.Equal("KEY NOT FOUND", res);
            // DELETEALL as id clears every subscription.
            Assert.True(SubscriptionElsFunctions.RemoveSubscriptionById("DELETEALL", out res));
            Assert.Equal("ALL SUBSCRIPTION DELETED", res);
            Assert.Empty(SubscriptionElsFunctions.GetAllSubscriptions());
        }
    }
}
