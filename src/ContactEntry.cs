/*
 * Plain data classes with no behaviour. ContactEntry holds a contact's stored fields.
 * RegisterUserEntry carries the input for a user registration, and RegisterUserResult and
 * ContactResult carry outcomes as a success flag plus a reason text. Only the ContactEntry
 * constructor sets defaults: an empty Id, the current local time for both timestamps, -2 for State
 * and Type, and null for every optional field.
 */
using System;
using System.Collections.Generic;

namespace ws.velbeto.com.models
{
    public class ContactResult
    {
        public bool State { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// Id is the key, and the constructor starts it as an empty string rather than null.
    /// </summary>
    public class ContactEntry
    {
        // Key ID - Unique over all
        public string Id { get; set; }
        public DateTime LastChange { get; set; }
        public DateTime Created { get; set; }
        public int State { get; set; }

        public int Type { get; set; }
        public string SubscriptionId { get; set; }

        public string ApprovalToken { get; set; }
        public int ApprovalCounter { get; set; }


        // --- Valid for persons
        public string Email { get; set; }
        /// <summary>
        /// EmailHash is kept next to Email as its own field. Nothing in this class derives one from
        /// the other, so whoever sets Email must keep the two consistent.
        /// </summary>
        public string EmailHash { get; set; }
        public string CompanyName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FixPhoneMain { get; set; }
        public string FixPhoneDirect { get; set; }
        public string MobilePhone { get; set; }
        public List<string> PostalAddress { get; set; }

        public string MessengerBrand { get; set; }
        public string MessengerAddress { get; set; }

        public string Remark { get; set; }

        /// <summary>
        /// Both timestamps are taken from DateTime.Now, which is local server time, at
        /// construction. A freshly built entry therefore has Created and LastChange equal, give or
        /// take the microseconds between the two calls.
        /// </summary>
        public ContactEntry()
        {
            // DB Fields
            Id = "";
            // -2 is the same "not set" sentinel that SubscriptionEntry uses for State and
            // PlanType. There, UpdateSubscription and AddSubscription treat -2 as a missing value.
            State = -2;
            LastChange = System.DateTime.Now;
            Created = System.DateTime.Now;
            Type = -2;
            SubscriptionId = null;

            ApprovalToken = null;
            ApprovalCounter = 0;

            // optional
            CompanyName = null;
            FirstName = null;
            LastName = null;
            FixPhoneMain = null;
            FixPhoneDirect = null;
            MobilePhone = null;
            Email = null;
            PostalAddress = null;
            MessengerBrand = null;
            MessengerAddress = null;
            Remark = null;
        }
    }

    /// <summary>
    /// Returned from registration. LoginId, ContactId and DisplayName identify what was created,
    /// ApprovalToken matches the token field stored on ContactEntry, and Reason explains a false
    /// State.
    /// </summary>
    public class RegisterUserResult
    {
        public bool State { get; set; }
        public string LoginId { get; set; }
        public string ContactId { get; set; }
        public string DisplayName { get; set; }
        public string ApprovalToken { get; set; }
        public string Reason { get; set; }
    }

    public class RegisterUserEntry
    {
        // REQUIRED
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }

        // OPTIONAL
        public string Login { get; set; }
        /// <summary>
        /// PasswordCheck is a second copy of the password. No comparison between the two is done in
        /// this class.
        /// </summary>
        public string Password { get; set; }
        public string PasswordCheck { get; set; }
    }
}
