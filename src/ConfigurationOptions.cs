namespace ws.velbeto.com.models
{
    public class ConfigurationOptions
    {

        public string CustomerId { get; set; }          // Customer ID ( NUR KURZ )       

        public string SmsShortId { get; set; }          // Short ID or description ( NUR BACKEND )  

        public string SmsOriginator { get; set; }       // Optionaler Oritinator ( NUR BACKEND ) 

        public int DeliveryDetails { get; set; }        // 0 = SMPP, 1 = UMG, 2 = TWAS // -2 = UNKNOWN, no UPDATE

        public int MaxMulti { get; set; }               // Account based message concatenation limitation. CSMS are not affected. 

        public int LookupProviderId { get; set; }       // 0 = TWAS, 1 = INTERNAL, 2 = MOC, 3 = BOTH 

        public int PrefixSenderType { get; set; }       // 0 = WORD, 1 = MSISDN, -2 = UNKNOWN, no UPDATE

        public int ForceUnicode { get; set; }           // -2 = UNKNOWN, no UPDATE

        public int ReplaceId { get; set; }              // BETA 

        public string RestrictCountry { get; set; }     // If types not fitting for this applications the sending is not allowed 

        public string RestrictServices { get; set; }    // {0,3,4} not allowed MSGs will responded with an error. 


        /// <summary>
        /// The int fields start at -2, which means "unknown, do not update". An object built here
        /// and passed as an update therefore leaves those fields unchanged unless the caller sets
        /// them.
        /// </summary>
        public ConfigurationOptions()
        {
            this.CustomerId = "";
            this.SmsShortId = "";
            this.SmsOriginator = "";
            this.DeliveryDetails = -2;

            this.MaxMulti = -2;

            this.PrefixSenderType = -2;

            this.ForceUnicode = -2;

            this.ReplaceId = -2;

            // Unlike the other int options, this defaults to 0 rather than the -2 no-update
            // marker.
            this.LookupProviderId = 0;

            // Both restrictions default to null rather than an empty string.
            this.RestrictCountry = null;

            this.RestrictServices = null;


        }
    }
}
