/*
 * Plain data classes for login handling. TokenResult and LoginResult each pair a success flag with
 * a reason text. TokenEntry starts with a fresh GUID id, empty user fields, Role 1 and the current
 * time. LoginEntry describes a credential, either a login and password or an external provider's
 * ids and tokens, together with profile data and timestamps.
 */
using System;
using System.Security.Cryptography;

using Nest;

namespace ws.velbeto.com.models
{
    public class TokenResult
    {
        public bool State { set; get; }
        public string Reason { set; get; }

        public TokenResult()
        {

        }

    }
    public class TokenEntry
    {
        public string Id { set; get; }
        public string UserDisplay { set; get; }
        public string LoginId { set; get; }
        public int Role { set; get; }
        public DateTime Active { set; get; }

        /// <summary>
        /// Each new TokenEntry gets its own hyphenated GUID and an Active time of construction in
        /// local time.
        /// </summary>
        public TokenEntry()
        {
            Id = System.Guid.NewGuid().ToString("D");
            UserDisplay = "";
            LoginId = "";
            Role = 1;
            Active = DateTime.Now;
        }
    }

    public class LoginResult
    {
        public bool State { set; get; }
        public string Reason { set; get; }

        public LoginResult()
        {

        }
    }

    public class LoginEntry
    {
        public string Id { set; get; }
        public int Type { set; get; }
        public string IndividualId { set; get; }
        public string CredentialId { set; get; }
        public string ContactId { set; get; }
        public string Login { set; get; }
        public string Password { set; get; }
        public string ExtProviderType { set; get; }
        public string ExtProviderId { set; get; }
        public string ExtIdToken { set; get; }
        public string ExtAccessToken { set; get; }
        public string ProfileEmail { set; get; }
        public string ProfileName { set; get; }
        public string ProfileImage { set; get; }
        public DateTime Created { set; get; }
        public DateTime LastChange { set; get; }

        /// <summary>
        /// Id starts as an empty string rather than null, and Type starts at -2. Every other string
        /// starts null, ContactId through the language default. Created and LastChange both take
        /// the construction time.
        /// </summary>
        public LoginEntry()
        {
            Id = "";
            Login = null;
            Password = null;
            Type = -2;
            LastChange = DateTime.Now;
            Created = DateTime.Now;
            IndividualId = null;
            CredentialId = null;
            ExtProviderType = null;
            ExtProviderId = null;
            ExtAccessToken = null;
            ExtIdToken = null;
            ProfileEmail = null;
            ProfileName = null;
            ProfileImage = null;
        }
    }
}
