/*
 * Exercises the login and registration functions on an empty store per test, judging them by
 * return values and the res status strings. LoginTests cover local logins (type 1, name and
 * password), external logins (type 2, provider id and tokens) and a disabled type 0 login through
 * adding, lookups, credential checks, updates and removal. RegistrationTests register one user and
 * read back the login and contact that registration created.
 */
using ws.velbeto.com.models;
using Xunit;

namespace Backend.Tests
{
    public class LoginTests : StoreTest
    {
        [Fact]
        public void AddSearchCheckUpdateRemoveLocalLogin()
        {
            // The name is added padded and mixed-case; the lookups below use other spellings of
            // it.
            var added = LoginElsFunctions.AddLogin(new LoginEntry { Type = 1, Login = " Alice.Smith ", Password = "secret-1", IndividualId = "IND-1" }, out string res);
            Assert.Equal("OK", res);

            // Found by the trimmed, lower-case form, so the stored name is matched without the
            // padding and case of the input.
            Assert.Equal(added.Id, LoginElsFunctions.SearchLogin("alice.smith", out res).Id);
            // Reading by id gives back no password, unlike the entry CheckLogin returns below.
            Assert.Null(LoginElsFunctions.GetLoginById(added.Id).Password);
            Assert.Equal(added.Id, LoginElsFunctions.GetLoginByIndividualId("ind-1").Id);
            Assert.Equal(added.Id, Assert.Single(LoginElsFunctions.SearchLoginByType(1)).Id);

            var checkedLogin = LoginElsFunctions.CheckLogin("Alice.Smith", "secret-1", out res);
            Assert.Equal("OK FOUND", res);
            // CheckLogin returns the password in encrypted form, and decrypePasword turns it back
            // into the one added.
            Assert.Equal("secret-1", new LoginElsFunctions().decrypePasword(checkedLogin.Password));
            // A wrong password yields null and the LOGIN NOT FOUND status rather than an
            // exception.
            Assert.Null(LoginElsFunctions.CheckLogin("alice.smith", "secret-2", out res));
            Assert.Equal("LOGIN NOT FOUND", res);

            LoginElsFunctions.UpdateLogin(added.Id, new LoginEntry { ProfileName = "Alice" }, out res);
            // The old credentials still work after an update that gave only ProfileName, so fields
            // left unset keep their stored values.
            Assert.Equal("Alice", LoginElsFunctions.CheckLogin("alice.smith", "secret-1", out res).ProfileName);
            // a new login and password are hashed and encrypted as on add
            LoginElsFunctions.UpdateLogin(added.Id, new LoginEntry { Login = "Alice.Jones", Password = "secret-3" }, out res);
            Assert.Equal(added.Id, LoginElsFunctions.CheckLogin("alice.jones", "secret-3", out res).Id);

            Assert.True(LoginElsFunctions.RemoveLoginById(added.Id, out res));
            Assert.Null(LoginElsFunctions.GetLoginById(added.Id));
        }

        [Fact]
        public void ExternalLoginFoundByProviderAndTokens()
        {
            // An external login carries no name or password and is found below through each of its
            // provider fields.
            var added = LoginElsFunctions.AddLogin(new LoginEntry
            {
                Type = 2,
                ExtProviderType = "openid",
                ExtProviderId = "ext-42",
                ExtIdToken = "id-token",
                ExtAccessToken = "access-token"
            }, out string res);
            Assert.Equal("OK", res);

            Assert.Equal(added.Id, LoginElsFunctions.GetLoginByProviderId("ext-42").Id);
            Assert.Equal(added.Id, LoginElsFunctions.GetLoginByIdToken("id-token").Id);
            Assert.Equal(added.Id, LoginElsFunctions.GetLoginByAccessToken("access-token").Id);

            // A second type 2 entry with the same ExtProviderId is refused and not stored.
            Assert.Null(LoginElsFunctions.AddLogin(new LoginEntry { Type = 2, ExtProviderId = "ext-42" }, out res));
            Assert.Equal("Login already exists!", res);

            for (int i = 0; i < 5; i++) LoginElsFunctions.AddLogin(new LoginEntry { Type = 2, ExtProviderId = "ext-" + i }, out res);
            // The first entry plus five with distinct provider ids gives 6; the refused duplicate
            // is not counted.
            Assert.Equal(6, LoginElsFunctions.SearchLoginByType(2).Count);
        }

        [Fact]
        public void AddLoginRules()
        {
            // An entry with name and password but no Type is refused.
            Assert.Null(LoginElsFunctions.AddLogin(new LoginEntry { Login = "bob.jones", Password = "secret-1" }, out string res));
            Assert.Equal("INVALID JSON PARAMETER", res);
            Assert.Null(LoginElsFunctions.AddLogin(new LoginEntry { Type = 2 }, out res));
            Assert.Equal("INVALID JSON PARAMETER", res);

            // type 0: a disabled login, stored without its password
            var disabled = LoginElsFunctions.AddLogin(new LoginEntry { Type = 0, Login = "bob.jones", Password = "secret-1", IndividualId = "ind-2" }, out res);
            Assert.Equal("OK", res);
            Assert.Null(LoginElsFunctions.GetLoginByIndividualId("ind-2").Password);

            LoginElsFunctions.AddLogin(new LoginEntry { Type = 1, Login = "carl.moe", Password = "secret-1" }, out res);
            // The duplicate check ignores case, so Carl.Moe collides with carl.moe.
            Assert.Null(LoginElsFunctions.AddLogin(new LoginEntry { Type = 1, Login = "Carl.Moe", Password = "secret-2" }, out res));
            Assert.Equal("Login already exists!", res);
        }

        [Fact]
        public void RemoveLoginResults()
        {
            LoginElsFunctions.AddLogin(new LoginEntry { Type = 1, Login = "carl.moe", Password = "secret-1" }, out string res);

            Assert.False(LoginElsFunctions.RemoveLoginById("no-such-id", out res));
            Assert.Equal("KEY NOT FOUND", res);
            // The literal DELETEALL as id removes every login instead of one.
            Assert.True(LoginElsFunctions.RemoveLoginById("DELETEALL", out res));
            Assert.Equal("ALL LoginS DELETED", res);
            Assert.Empty(LoginElsFunctions.GetAllLogins());
        }
    }

    public class RegistrationTests : StoreTest
    {
        /// <summary>
        /// Returns a new valid registration on each call, so a test can change its copy without
        /// touching the others.
        /// </summary>
        private static RegisterUserEntry Anna()
        {
            return new RegisterUserEntry
            {
                FirstName = "Anna",
                LastName = "Berg",
                Email = "Anna.Berg@example.com",
                MobilePhone = "+491701234567",
                Login = "anna.berg",
                Password = "geheim1",
                PasswordCheck = "geheim1"
            };
        }

        [Fact]
        public void RegisterNewUserCreatesLoginAndContact()
        {
            var result = RegisterUserFunctions.RegisterNewUser(Anna(), out string res);

            Assert.True(result.State);
            Assert.Equal("OK", result.Reason);
            Assert.Equal("Anna Berg", result.DisplayName);
            Assert.Equal(result.LoginId, LoginElsFunctions.CheckLogin("anna.berg", "geheim1", out res).Id);
            var contact = ContactElsFunctions.GetContact(result.ContactId);
            // The contact points back to the login through SubscriptionId and carries the approval
            // token returned to the caller.
            Assert.Equal(result.LoginId, contact.SubscriptionId);
            Assert.Equal(result.ApprovalToken, contact.ApprovalToken);
        }

        [Fact]
        public void RegisterNewUserRefusals()
        {
            RegisterUserFunctions.RegisterNewUser(Anna(), out string res);

            var again = Anna();
            again.Email = "anna@example.org";
            var result = RegisterUserFunctions.RegisterNewUser(again, out res);
            Assert.False(result.State);
            // Only the email differs, and the reused login name alone makes the second
            // registration fail.
            Assert.Equal("LOGIN EXISTS", result.Reason);

            var mismatch = Anna();
            // A new login name keeps the existing-login refusal from applying, so the refusal
            // below comes from PasswordCheck differing from Password.
            mismatch.Login = "anna.other";
            mismatch.PasswordCheck = "geheim2";
            result = RegisterUserFunctions.RegisterNewUser(mismatch, out res);
            Assert.False(result.State);
            Assert.Equal("INVALID JSON PARAMETER", result.Reason);
        }
    }
}
