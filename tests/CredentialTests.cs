/*
 * Exercises CredentialElsFunctions: an API-key credential and a user/secret credential for one
 * subscription given in two casings, lookups that ignore case, updates that keep limits on
 * negative values and clear DLR targets on type -1, secret hashing, removal, and refusals of a
 * duplicate API key or a missing subscription.
 */
using ws.velbeto.com.models;
using Xunit;

namespace Backend.Tests
{
    public class CredentialTests : StoreTest
    {
        [Fact]
        public void AddGetQueryUpdateRemove()
        {
            var key = CredentialElsFunctions.AddCredential(new CredentialEntry
            {
                SubscriptionId = "SUB-1",
                AuthenticationType = 0,
                DayLimit = 100,
                MonthLimit = 1000,
                ConfigOptions = new DlrConfigurationOptions { DlrType = 1, DlrWebUrl = "http://dlr.example/in", DlrWebAuth = "Basic abc" }
            }, out string res);
            Assert.Equal("OK", res);
            // With no ApiKey given, one is expected to be generated as 32 lowercase hex
            // characters.
            Assert.Matches("^[0-9a-f]{32}$", key.ApiKey);

            var user = CredentialElsFunctions.AddCredential(new CredentialEntry
            {
                SubscriptionId = "sub-1",
                AuthenticationType = 1,
                UserId = "Fax.User",
                Secret = "geheim",
                SecretHashed = true
            }, out res);
            Assert.Equal("OK", res);

            Assert.Equal(100, CredentialElsFunctions.GetCredential(key.Id).DayLimit);
            // Both credentials count for the subscription, though added as SUB-1 and sub-1 and
            // queried as Sub-1.
            Assert.Equal(2, CredentialElsFunctions.GetCredentialsBySubscription("Sub-1").Count);
            Assert.Equal(2, CredentialElsFunctions.GetAllCredentials().Count);
            Assert.Equal(key.Id, CredentialElsFunctions.QueryCredentialApiKey(key.ApiKey.ToUpper(), out res).Id);
            var found = CredentialElsFunctions.QueryCredentialUser("FAX.USER", out res);
            Assert.Equal(user.Id, found.Id);
            // A user lookup is expected to blank the secret in its result, while GetCredential
            // returns the SHA-256 hex of the clear secret.
            Assert.Equal("", found.Secret);
            Assert.Equal(ioClasses.WsEncryption.hashSha256string("geheim"), CredentialElsFunctions.GetCredential(user.Id).Secret);

            CredentialElsFunctions.UpdateCredential(key.Id, new CredentialEntry
            {
                Name = "Shop",
                DayLimit = -2,
                MonthLimit = -2,
                ConfigOptions = new DlrConfigurationOptions { DlrType = -1, DlrWebUrl = "http://other.example" }
            }, out res);
            var stored = CredentialElsFunctions.GetCredential(key.Id);
            Assert.Equal("Shop", stored.Name);
            // A limit of -2 is expected to leave the stored 100 and 1000 unchanged.
            Assert.Equal(100, stored.DayLimit);
            Assert.Equal(1000, stored.MonthLimit);
            Assert.Equal(-1, stored.ConfigOptions.DlrType);
            Assert.Equal("", stored.ConfigOptions.DlrWebUrl);
            // DlrType -1 empties both the web URL given in the change and the stored web auth.
            Assert.Equal("", stored.ConfigOptions.DlrWebAuth);

            // a new user id is lowercased and a new secret hashed, as on add
            CredentialElsFunctions.UpdateCredential(user.Id, new CredentialEntry { UserId = "New.User", Secret = "neu", SecretHashed = true }, out res);
            Assert.Equal("new.user", CredentialElsFunctions.GetCredential(user.Id).UserId);
            Assert.Equal(ioClasses.WsEncryption.hashSha256string("neu"), CredentialElsFunctions.GetCredential(user.Id).Secret);

            Assert.True(CredentialElsFunctions.RemoveCredentialById(key.Id, out res));
            Assert.Equal("OK", res);
            Assert.Null(CredentialElsFunctions.GetCredential(key.Id));
            Assert.False(CredentialElsFunctions.RemoveCredentialById(key.Id, out res));
            // Removing an id that is already gone gives false.
            Assert.Equal("KEY NOT FOUND", res);
        }

        [Fact]
        public void AddCredentialRefusals()
        {
            CredentialElsFunctions.AddCredential(new CredentialEntry { SubscriptionId = "sub-1", AuthenticationType = 0, ApiKey = "ABC123" }, out string res);

            // The duplicate check on the API key ignores case and subscription: abc123 under sub-2
            // clashes with ABC123 under sub-1.
            Assert.Null(CredentialElsFunctions.AddCredential(new CredentialEntry { SubscriptionId = "sub-2", AuthenticationType = 0, ApiKey = "abc123" }, out res));
            Assert.Equal("ApiKey for this ServiceID already exists!", res);
            // A credential with no subscription id is refused with null.
            Assert.Null(CredentialElsFunctions.AddCredential(new CredentialEntry { AuthenticationType = 0 }, out res));
            Assert.Equal("JSON PARAMETER MISSING", res);
        }
    }
}
