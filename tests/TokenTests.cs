/*
 * Tests session tokens: creating one for a login id and display name, reading it by id, by login
 * and in the full list, checking it against a login id, changing its role, removing it, and
 * purging tokens whose Active time is old.
 */
using System;
using ws.velbeto.com.models;
using Xunit;

namespace Backend.Tests
{
    public class TokenTests : StoreTest
    {
        [Fact]
        public void CreateGetCheckUpdateRemove()
        {
            var token = TokenElsFunctions.CreateToken("login-1", "Anna", out string res, 2);
            Assert.Equal("OK", res);

            Assert.Equal("Anna", TokenElsFunctions.GetToken(token.Id).UserDisplay);
            Assert.Equal(token.Id, Assert.Single(TokenElsFunctions.GetTokenForLoginId("login-1")).Id);
            Assert.Single(TokenElsFunctions.GetAllTokens());
            Assert.True(TokenElsFunctions.CheckToken(token.Id, "login-1"));
            // The check passes only with the login id the token was created for.
            Assert.False(TokenElsFunctions.CheckToken(token.Id, "login-2"));

            // The last argument becomes the token's Role.
            TokenElsFunctions.UpdateToken(token.Id, out res, 3);
            Assert.Equal(3, TokenElsFunctions.GetToken(token.Id).Role);

            Assert.True(TokenElsFunctions.RemoveTokenById(token.Id, out res));
            Assert.Null(TokenElsFunctions.GetToken(token.Id));
            Assert.False(TokenElsFunctions.RemoveTokenById(token.Id, out res));
            Assert.Equal("KEY NOT FOUND", res);
        }

        [Fact]
        public void RemoveOldTokensKeepsFreshOnes()
        {
            // left by an earlier run, 13 hours ago
            var old = new TokenEntry { LoginId = "login-1", Active = DateTime.Now.AddHours(-13) };
            // Writing it directly lets the test set Active in the past, which the CreateToken call
            // has no parameter for; the purge below removes it while the token just created stays.
            ElsBasics.getClient().Index(old, i => i.Index(ElsBasics.ConfigAliasW));
            var fresh = TokenElsFunctions.CreateToken("login-1", "Anna", out string res);

            Assert.True(TokenElsFunctions.RemoveOldTokens(out res));
            Assert.Null(TokenElsFunctions.GetToken(old.Id));
            Assert.NotNull(TokenElsFunctions.GetToken(fresh.Id));
        }
    }
}
