/*
 * Tests fax domains and the fax users under them. Domain names and user parts are expected to be
 * lowercased on add and update and matched ignoring case; a domain name can be added only once,
 * whatever the subscription, and a user part once per domain. Users store their domain's name and
 * follow a rename or removal of that domain, and DELETEALL clears all domains or, for users, only
 * those of the domain id given.
 */
using System.Linq;
using ws.velbeto.com.models;
using Xunit;

namespace Backend.Tests
{
    public class FaxDomainTests : StoreTest
    {
        [Fact]
        public void AddGetQueryListUpdateRemove()
        {
            var domain = FaxDomainElsFunctions.AddFaxDomain(new FaxDomainEntry { SubscriptionId = "SUB-1", Domain = "Fax.Example.com", DayLimit = 10 }, out string res);
            // A domain add reports OK Created, unlike the plain OK of a user add.
            Assert.Equal("OK Created", res);
            Assert.Equal("fax.example.com", domain.Domain);

            Assert.Equal("fax.example.com", FaxDomainElsFunctions.GetFaxDomain(domain.Id, out res).Domain);
            Assert.Equal(domain.Id, FaxDomainElsFunctions.QueryFaxDomain("FAX.example.com", out res).Id);
            Assert.Equal(domain.Id, Assert.Single(FaxDomainElsFunctions.GetFaxDomainBySubscription("Sub-1", out res)).Id);

            // An update with only DayLimit set keeps the stored domain name instead of clearing
            // it.
            FaxDomainElsFunctions.UpdateFaxDomain(domain.Id, new FaxDomainEntry { DayLimit = 20 }, out res);
            var stored = FaxDomainElsFunctions.GetFaxDomain(domain.Id, out res);
            Assert.Equal(20, stored.DayLimit);
            Assert.Equal("fax.example.com", stored.Domain);

            Assert.True(FaxDomainElsFunctions.RemoveFaxDomainById(domain.Id, out res));
            Assert.Equal("OK", res);
            Assert.Null(FaxDomainElsFunctions.GetFaxDomain(domain.Id, out res));
        }

        [Fact]
        public void AddRefusesADomainTwiceAndAllAreSortedByName()
        {
            FaxDomainElsFunctions.AddFaxDomain(new FaxDomainEntry { SubscriptionId = "sub-1", Domain = "b.example.com" }, out string res);
            FaxDomainElsFunctions.AddFaxDomain(new FaxDomainEntry { SubscriptionId = "sub-2", Domain = "a.example.com" }, out res);

            // The clash is found ignoring case, and the message names the subscription that owns
            // the domain.
            Assert.Null(FaxDomainElsFunctions.AddFaxDomain(new FaxDomainEntry { SubscriptionId = "sub-2", Domain = "B.example.com" }, out res));
            Assert.Equal("FaxDomain already exists for subscription: sub-1", res);
            // GetAllFaxDomains is expected to sort by domain name, a before b, whatever the add
            // order.
            Assert.Equal(new[] { "a.example.com", "b.example.com" }, FaxDomainElsFunctions.GetAllFaxDomains(out res).Select(d => d.Domain));

            Assert.True(FaxDomainElsFunctions.RemoveFaxDomainById("DELETEALL", out res));
            Assert.Equal("ALL FAXDOMAIN DELETED", res);
            Assert.Empty(FaxDomainElsFunctions.GetAllFaxDomains(out res));
        }

        [Fact]
        public void UsersFollowTheirDomain()
        {
            var domain = FaxDomainElsFunctions.AddFaxDomain(new FaxDomainEntry { SubscriptionId = "sub-1", Domain = "fax.example.com" }, out string res);
            var user = FaxIndividualElsFunctions.AddFaxIndividual(domain.Id, new FaxIndividualEntry { SubscriptionId = "sub-1", EmailUserPart = "sales" }, out res);

            // an update of the limits keeps the users with the domain
            FaxDomainElsFunctions.UpdateFaxDomain(domain.Id, new FaxDomainEntry { MonthLimit = 100 }, out res);
            // Looked up by domain name, so the user still carries fax.example.com.
            Assert.Single(FaxIndividualElsFunctions.GetFaxIndividualByDomain("fax.example.com", out res));

            // a rename carries them along
            FaxDomainElsFunctions.UpdateFaxDomain(domain.Id, new FaxDomainEntry { Domain = "fax.example.org" }, out res);
            // After the rename the user's stored FaxDomain holds the new name, and the lookup by
            // domain id still finds the user.
            Assert.Equal("fax.example.org", FaxIndividualElsFunctions.GetFaxIndividual(user.Id, out res).FaxDomain);
            Assert.Single(FaxIndividualElsFunctions.GetFaxIndividualByDomain(domain.Id, out res));

            // a null name and subscription keep both; a mixed-case rename is lowercased
            FaxDomainElsFunctions.UpdateFaxDomain(domain.Id, new FaxDomainEntry { Domain = null, SubscriptionId = null }, out res);
            FaxDomainElsFunctions.UpdateFaxDomain(domain.Id, new FaxDomainEntry { Domain = "Fax.Example.NET" }, out res);
            // The null update kept fax.example.org and sub-1, so the later rename ends in
            // lowercase with the domain still under sub-1.
            Assert.Equal("fax.example.net", FaxDomainElsFunctions.GetFaxDomain(domain.Id, out res).Domain);
            Assert.Equal(domain.Id, Assert.Single(FaxDomainElsFunctions.GetFaxDomainBySubscription("sub-1", out res)).Id);

            // a remove takes them with it
            Assert.True(FaxDomainElsFunctions.RemoveFaxDomainById(domain.Id, out res));
            Assert.Empty(FaxIndividualElsFunctions.GetAllFaxIndividuals(out res));
        }
    }

    /// <summary>
    /// Each test first adds a domain through AddDomain, since a user is added under a domain id.
    /// </summary>
    public class FaxIndividualTests : StoreTest
    {
        private static FaxDomainEntry AddDomain(string name)
        {
            return FaxDomainElsFunctions.AddFaxDomain(new FaxDomainEntry { SubscriptionId = "sub-1", Domain = name }, out _);
        }

        [Fact]
        public void AddGetQueryListUpdateRemove()
        {
            var domain = AddDomain("fax.example.com");
            var user = FaxIndividualElsFunctions.AddFaxIndividual(domain.Id, new FaxIndividualEntry { SubscriptionId = "SUB-1", EmailUserPart = "Sales", DayLimit = 3 }, out string res);
            Assert.Equal("OK", res);
            // The user's FaxDomain is filled in from the domain id passed in, not from the entry.
            Assert.Equal("fax.example.com", user.FaxDomain);

            Assert.Equal("sales", FaxIndividualElsFunctions.GetFaxIndividual(user.Id, out res).EmailUserPart);
            Assert.Equal(user.Id, FaxIndividualElsFunctions.QueryFaxIndividual("SALES", "Fax.Example.com", out res).Id);
            Assert.Equal(user.Id, Assert.Single(FaxIndividualElsFunctions.GetFaxIndividualBySubscription("sub-1", out res)).Id);
            // GetFaxIndividualByDomain accepts either the domain id or the domain name.
            Assert.Equal(user.Id, Assert.Single(FaxIndividualElsFunctions.GetFaxIndividualByDomain(domain.Id, out res)).Id);
            Assert.Equal(user.Id, Assert.Single(FaxIndividualElsFunctions.GetFaxIndividualByDomain("fax.example.com", out res)).Id);
            Assert.Equal(user.Id, Assert.Single(FaxIndividualElsFunctions.GetAllFaxIndividuals(out res)).Id);

            FaxIndividualElsFunctions.UpdateFaxIndividual(user.Id, new FaxIndividualEntry { MonthLimit = 50 }, out res);
            var stored = FaxIndividualElsFunctions.GetFaxIndividual(user.Id, out res);
            Assert.Equal(50, stored.MonthLimit);
            Assert.Equal("sales", stored.EmailUserPart);
            // The DayLimit 3 from the add reads 0 after an update that sets only MonthLimit 50,
            // while the unset EmailUserPart keeps sales: limits are expected to be overwritten,
            // and names kept when unset.
            Assert.Equal(0, stored.DayLimit);
            FaxIndividualElsFunctions.UpdateFaxIndividual(user.Id, new FaxIndividualEntry { EmailUserPart = "Info" }, out res);
            Assert.Equal("info", FaxIndividualElsFunctions.GetFaxIndividual(user.Id, out res).EmailUserPart);

            // Removing one user passes an empty second argument; the DELETEALL test passes a
            // domain id there.
            Assert.True(FaxIndividualElsFunctions.RemoveFaxIndividualById(user.Id, "", out res));
            Assert.Equal("OK", res);
            Assert.Null(FaxIndividualElsFunctions.GetFaxIndividual(user.Id, out res));
        }

        [Fact]
        public void AddRefusals()
        {
            var domain = AddDomain("fax.example.com");
            FaxIndividualElsFunctions.AddFaxIndividual(domain.Id, new FaxIndividualEntry { SubscriptionId = "sub-1", EmailUserPart = "sales" }, out string res);

            Assert.Null(FaxIndividualElsFunctions.AddFaxIndividual("no-such-domain", new FaxIndividualEntry { SubscriptionId = "sub-1", EmailUserPart = "info" }, out res));
            Assert.Equal("INVALID DOMAIN ID", res);
            Assert.Null(FaxIndividualElsFunctions.AddFaxIndividual(domain.Id, new FaxIndividualEntry { SubscriptionId = "sub-1" }, out res));
            Assert.Equal("JSON PARAMETER MISSING", res);
            // The same user part in the same domain is refused regardless of case and
            // subscription, and the message names sub-1, which holds the first.
            Assert.Null(FaxIndividualElsFunctions.AddFaxIndividual(domain.Id, new FaxIndividualEntry { SubscriptionId = "sub-2", EmailUserPart = "SALES" }, out res));
            Assert.Equal("FaxIndividual already exists for subscription: sub-1", res);
        }

        [Fact]
        public void DeleteAllOfOneDomainLeavesTheOthers()
        {
            var first = AddDomain("fax.example.com");
            var second = AddDomain("fax.example.org");
            FaxIndividualElsFunctions.AddFaxIndividual(first.Id, new FaxIndividualEntry { SubscriptionId = "sub-1", EmailUserPart = "sales" }, out string res);
            // The same user part, sales, is accepted in a second domain.
            var kept = FaxIndividualElsFunctions.AddFaxIndividual(second.Id, new FaxIndividualEntry { SubscriptionId = "sub-1", EmailUserPart = "sales" }, out res);

            // DELETEALL with the first domain's id removes only that domain's users, so the sales
            // user of fax.example.org stays.
            Assert.True(FaxIndividualElsFunctions.RemoveFaxIndividualById("DELETEALL", first.Id, out res));
            Assert.Equal("ALL FAXINDIVIDUALS DELETED", res);
            Assert.Equal(kept.Id, Assert.Single(FaxIndividualElsFunctions.GetAllFaxIndividuals(out res)).Id);
        }
    }
}
