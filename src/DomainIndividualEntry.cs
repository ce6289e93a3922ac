using System;


namespace ws.velbeto.com.models
{
    public class DomainIndividualEntryResult
    {
        public bool State { get; set; }
        public string Reason { get; set; }
    }

    public class DomainIndividualEntry
    {

        public string Id { get; set; }                  // Database entry unique ID 
        public bool IsPersonal { get; set; }            // Featured Providers like gmail 

        public string SubscriptionId { get; set; }      // Subscription ID      
        public int ServiceType { get; set; }            // 0 = Sms, 1 = Fax Service, 2 = MSISDN Lookup  


        public string RootDomain { get; set; }          // Only this domain is allowed to be the sender. Empty for wildcard REGEX     
        public string EmailUserPart { get; set; }       // Optional +EXTENSION@domain.de 

        public int SenderIdentification { get; set; }   // 0 = industyStandard,  1 = inSequntialOrder, 2 = SAP  

        public int DayLimit { get; set; }               // 0 = Unlimited, until the end of the day 
        public int MonthLimit { get; set; }             // 0 = Unlimited, until the end of the month

        public DateTime Created { get; set; }
        public DateTime LastChange { get; set; }

        public ConfigurationOptions ConfigOptions { get; set; }

        public string AdvancedOptions { get; set; }     // Not in use!

        #region Constructors 

        /// <summary>
        /// ConfigOptions is not initialised and stays null unless set, unlike CredentialEntry,
        /// whose getter never returns null.
        /// </summary>
        public DomainIndividualEntry()
        {
            this.Id = "";
            this.IsPersonal = false;
            this.SubscriptionId = "";
            this.EmailUserPart = "";
            this.RootDomain = "";
            this.ServiceType = 0;

            // Defaults to 1. ServiceType defaults to 0.
            this.SenderIdentification = 1;   // Standard SMPP Sender Identification
            // Both limits start at -2, the no-change marker, so a fresh object used as an update
            // payload leaves the limits alone.
            this.DayLimit = -2;              // UPDATE Only: No changes 
            this.MonthLimit = -2;            // UPDATE Only: No changes 

            this.Created = DateTime.Now;
            this.LastChange = DateTime.Now;
        }


        #endregion 

    }
}
