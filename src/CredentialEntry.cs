using System;


namespace ws.velbeto.com.models
{

    public class CredentialResult
    {
        public bool State { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// Stored credential for API-key or UserId/password access, one document per entry in the
    /// config index.
    /// </summary>
    public class CredentialEntry
    {
        #region Member

        public string Id { get; set; }                  // Database entry unique ID 

        public string SubscriptionId { get; set; }      // Subscription ID that has been created during contract concluding

        public int ServiceType { get; set; }            // 0 = Sms, 1 = Fax Service, 2 = MSISDN Lookup  

        public int CredentialType { get; set; }         // 0 = Api/Soap - 1 = WebUI

        public string ChargeTo { get; set; }            // SMS OID 

        public int AuthenticationType { get; set; }     // 0 = APIKEY, 1 = UserId/Psw 

        public string ApiKey { get; set; }              // Unique ApiKey only for API (Soap/http) Access
        public string UserId { get; set; }              // Unique UserId only for AAP (WebUI WReST/JSon) Access  
        public bool SecretHashed { get; set; }          // Entry saved as SHA256 Hash-Key. 
        public string Secret { get; set; }              // Optional an additional user password 

        public string Name { get; set; }                // Plaintext for WebUI users 


        public int DayLimit { get; set; }               // 0 = UNLIMIT, 1 = no messages allowed
        public int MonthLimit { get; set; }             // 0 = UNLIMIT, 1 = no messages allowed

        public DateTime Created { get; set; }
        public DateTime LastChange { get; set; }

        private DlrConfigurationOptions _config;        // This property should always return a valid object. 
        /// <summary>
        /// The getter never returns null. When no object is stored, it returns a fresh default
        /// instance that is not kept.
        /// </summary>
        public DlrConfigurationOptions ConfigOptions
        {
            get
            {
                if (_config != null) { return _config; }
                return new DlrConfigurationOptions();
            }
            // Assigning null stores a default instance instead.
            set { _config = (value == null) ? new DlrConfigurationOptions() : value; }
        }

        public string AdvancedOptions { get; set; }     // NOT IN USE!

        #endregion


        #region Public Methods
        /// <summary>
        /// AuthenticationType -1 means "not set". AddCredential rejects it and UpdateCredential
        /// treats it as "keep".
        /// </summary>
        public CredentialEntry()
        {
            this.Id = "";
            this.SubscriptionId = "";
            this.ServiceType = 0;
            this.CredentialType = 0;
            this.Name = "";

            // default method is no (fake) authentification.
            this.AuthenticationType = -1;
            this.ApiKey = null;
            this.ChargeTo = null;
            this.UserId = null;
            this.Secret = null;
            this.SecretHashed = false;

            this.DayLimit = 0;            //0 = Unlimit until the end of the month
            // -2 marks "no change" for UpdateCredential. DayLimit instead starts at 0, which an
            // update applies.
            this.MonthLimit = -2;         //0 = Unlimit , -2 = No change, only UPDATE 

            this.Created = DateTime.Now;
            this.LastChange = DateTime.Now;
            this._config = new DlrConfigurationOptions();
        }
        #endregion
    }
}
