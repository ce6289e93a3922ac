using System;

namespace ws.velbeto.com.models
{
    public class RootDomainResult
    {
        public bool State { get; set; }
        public string Reason { get; set; }
    }

    public class RootDomainEntry
    {

        public string Id { get; set; }                  // Database entry unique ID 

        public string SubscriptionId { get; set; }      // Subscription ID that has been created during contract concluding

        public int ServiceType { get; set; }            // 0 = SMPP, 1 = SMTP, 2 = MSISDN   

        public string RootDomain { get; set; }          // Only this domain is allowed to be the sender. Empty for wildcard REGEX     

        public int SenderIdentification { get; set; }   // 0 = industyStandard,  1 = inSequntialOrder, 2 = SAP  

        public int DayLimit { get; set; }               // 0 = UNLIMIT, 1 = no messages allowed
        public int MonthLimit { get; set; }             // 0 = UNLIMIT, 1 = no messages allowed

        public DateTime Created { get; set; }
        public DateTime LastChange { get; set; }

        public ConfigurationOptions ConfigOptions { get; set; }
        public string AdvancedOptions { get; set; }     // NOT IN USE

        #region Constructors 

        /// <summary>
        /// RootDomain starts as null rather than empty, and ConfigOptions is not initialised, so
        /// both stay null unless set.
        /// </summary>
        public RootDomainEntry()
        {
            this.Id = "";
            this.SubscriptionId = "";
            this.RootDomain = null;
            this.ServiceType = 0;

            // Both limits start at -2, the no-change marker used for updates.
            this.DayLimit = -2;              //0 = Unlimit until the end of the month
            this.MonthLimit = -2;            //0 = Unlimit 

            this.Created = DateTime.Now;
            this.LastChange = DateTime.Now;

            this.SenderIdentification = 1;   // Standard SMPP Sender Identification
        }

        #endregion 

    }
}
