/*
 * Runs ContactElsFunctions through one contact's life: add with e-mail normalising and a six-digit
 * approval token, lookups by id, subscription, name, e-mail and company that ignore case and
 * spaces, update, token renewal logged under SYSTEM, and removal; then the add refusals.
 */
using ws.velbeto.com.models;
using Xunit;

namespace Backend.Tests
{
    public class ContactTests : StoreTest
    {
        private static ContactEntry Anna()
        {
            // The e-mail has spaces and capitals on purpose; the add is expected to trim and
            // lowercase it.
            return new ContactEntry { SubscriptionId = "sub-1", FirstName = "Anna", LastName = "Berg", Email = " Anna.Berg@Example.com ", CompanyName = "Berg GmbH" };
        }

        [Fact]
        public void AddGetQueryUpdateRemove()
        {
            var added = ContactElsFunctions.AddContact(Anna(), out string res);
            Assert.Equal("OK", res);
            Assert.Equal("anna.berg@example.com", added.Email);
            // Six digits with no leading zero, so from 100000 to 999999.
            Assert.Matches("^[1-9][0-9]{5}$", added.ApprovalToken);

            Assert.Equal("Berg GmbH", ContactElsFunctions.GetContact(added.Id).CompanyName);
            Assert.Equal(added.Id, Assert.Single(ContactElsFunctions.GetContactBySubscriptionId("SUB-1")).Id);
            Assert.Equal(added.Id, Assert.Single(ContactElsFunctions.GetAllContacts()).Id);
            Assert.Equal(added.Id, Assert.Single(ContactElsFunctions.QueryContactByName("anna", "BERG", out res)).Id);
            Assert.Equal(added.Id, Assert.Single(ContactElsFunctions.QueryContactByEmail("ANNA.BERG@example.com", out res)).Id);
            Assert.Equal(added.Id, Assert.Single(ContactElsFunctions.QueryContactByCompany(" Berg GmbH ", out res)).Id);

            ContactElsFunctions.UpdateContact(added.Id, new ContactEntry { Email = "Anna@Berg.example " }, out res);
            Assert.Equal(added.Id, Assert.Single(ContactElsFunctions.QueryContactByEmail("anna@berg.example", out res)).Id);
            // After the update the old address no longer matches, and no match gives null rather
            // than an empty list.
            Assert.Null(ContactElsFunctions.QueryContactByEmail("anna.berg@example.com", out res));

            var renewed = ContactElsFunctions.GetNewApprovalCode(added.Id, out res);
            Assert.Equal("OK", res);
            Assert.Equal(renewed.ApprovalToken, ContactElsFunctions.GetContact(added.Id).ApprovalToken);
            Assert.Contains(ApiLogElsFunctions.GetApiLogBySubscription("SYSTEM"), e => e.ActionResult == "Request new approval token" && e.ActionState == "OK");

            Assert.True(ContactElsFunctions.RemoveContactById(added.Id, out res));
            Assert.Null(ContactElsFunctions.GetContact(added.Id));
            Assert.False(ContactElsFunctions.RemoveContactById(added.Id, out res));
            Assert.Equal("ID NOT FOUND", res);
        }

        [Fact]
        public void AddContactRules()
        {
            var bad = Anna();
            bad.Email = "anna.berg.example.com";
            // An address without @ is refused with null.
            Assert.Null(ContactElsFunctions.AddContact(bad, out string res));
            Assert.Equal("INVALID JSON PARAMETER", res);

            // the same e-mail is taken again while the first contact's State is not above 0
            ContactElsFunctions.AddContact(Anna(), out res);
            Assert.NotNull(ContactElsFunctions.AddContact(Anna(), out res));
            // The id DELETEALL removes every contact, clearing both duplicates before the approved
            // case.
            Assert.True(ContactElsFunctions.RemoveContactById("DELETEALL", out res));
            Assert.Equal("ALL ContactS DELETED", res);

            var approved = Anna();
            approved.State = 1;
            ContactElsFunctions.AddContact(approved, out res);
            // Once a contact with the address has State 1, a second add with the same address is
            // refused, and the message text is compared exactly as written.
            Assert.Null(ContactElsFunctions.AddContact(Anna(), out res));
            Assert.Equal("Contact witht this email: anna.berg@example.com already exists!", res);
        }
    }
}
