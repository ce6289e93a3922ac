/*
 * Data classes for subscriptions. SubscriptionResult is a success flag with a reason.
 * SubscriptionEntry is the document that SubscriptionElsFunctions stores, searches by Id and
 * merges on update. Its constructor sets -2 for State and PlanType as "not given" markers, and
 * null for every optional field.
 */
using System;
using System.Collections.Generic;

namespace ws.velbeto.com.models
{
    public class SubscriptionResult
    {
        public bool State { get; set; }
        public string Reason { get; set; }
    }

    public class SubscriptionEntry
    {
        // Key ID - Unique over all
        public string Id { get; set; }
        public DateTime LastChange { get; set; }
        public DateTime Created { get; set; }
        public int State { get; set; }

        public string DisplayName { get; set; }
        public string BillingContactId { get; set; }
        public string AdminContactId { get; set; }
        public int PlanType { get; set; }
        public string CustomerRemark { get; set; }
        /// <summary>
        /// Logins allowed on the subscription, read by GetSubscriptionsByLoginId. Null means no
        /// logins of that kind.
        /// </summary>
        public List<string> AdminLoginIds { get; set; }
        public List<string> ReadonlyLoginIds { get; set; }

        public SubscriptionEntry()
        {
            // DB Fields
            Id = "";
            LastChange = System.DateTime.Now;
            Created = System.DateTime.Now;
            // UpdateSubscription skips State and PlanType while they hold -2, and AddSubscription
            // stores a PlanType of -2 as 0.
            State = -2;

            DisplayName = null;
            PlanType = -2;
            BillingContactId = null;

            AdminContactId = null;
            AdminLoginIds = null;
            ReadonlyLoginIds = null;
            CustomerRemark = null;
        }
    }
}
