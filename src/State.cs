using System;
using Newtonsoft.Json;







namespace ws.velbeto.com.models
{
    /// <summary>
    /// Stored document for a message state. The JsonProperty names fix the field names in the
    /// index, and the limit queries search CounterId, Submited and Destination by these exact
    /// spellings.
    /// </summary>
    public class State
    {
        [JsonProperty("Id")]            // Key = UUID generated []
        public string Id { get; set; }
        [JsonProperty("CounterId")]     // API Key Limit and License Key
        public string CounterId { get; set; }
        [JsonProperty("Submited")]      // [DateTimeUTC]
        public DateTime Submited { get; set; }  // Request in Date Format.
        [JsonProperty("LastAct")]      // [DateTimeUTC]
        public DateTime LastAct { get; set; }  // Last updated in Date Format.
        [JsonProperty("Domain")]        // SMPP Credentials 
        public string Domain { get; set; }
        [JsonProperty("Destination")]
        public string Destination { get; set; }
        [JsonProperty("SplitCount")]
        public int SplitCount { get; set; }
        [JsonProperty("ShortId")]
        public int ShortId { get; set; }
        [JsonProperty("Account")]
        public string Account { get; set; }     // Account Id for Submit
        [JsonProperty("AccountName")]
        public string AccountName { get; set; } // Account Name Display
        [JsonProperty("CustomerId")]
        public string CustomerId { get; set; }
        [JsonProperty("MsgTransactionId")] // [UUID generated] Reference ID
        public string MsgTransactionId { get; set; }
        [JsonProperty("Originator")]    // Sender, Destination ID
        public string Originator { get; set; }
        [JsonProperty("DnType")]        // 0,1,2,3 from message DLR => SENT,FAILED,EXPIRED,DELIVERED 
        public int DnType { get; set; } // Response type to System message status [0 ... 3]
        [JsonProperty("DnState")]       // custom status given from Gateway [0 ... 3]
        public int DnState { get; set; }
        [JsonProperty("Email")]
        public string Email { get; set; }       // custom email address or Account Email
        [JsonProperty("DnUrl")]
        public string DnUrl { get; set; }       // DLR Destination URL
        [JsonProperty("DnUrlAuth")]
        public string DnUrlAuth { get; set; }       // DLR Destination Auth Header Content ex. "Basic <credentials>"
        [JsonProperty("DeliveryReqested")]
        public int DeliveryReqested { get; set; }   // Number of DLR done, requeseted, [EMAIL|URL]
        [JsonProperty("DeliveryInfo")]
        public int DeliveryInfo { get; set; }       // Number of DLR done, Information Only, to REDIS QUERY
        [JsonProperty("ProviderReference")]
        public string ProviderReference { get; set; }  // SMSC Reference if given
        [JsonProperty("MessageFrom")]   // source messageas from incoming webtext # only
        public string MessageFrom { get; set; }
        [JsonProperty("MessageFromType")]   // source messageas from incoming webtext # only
        public int MessageFromType { get; set; }
        [JsonProperty("MessageText")]  // MESSAGE TEXT
        public string MessageText { get; set; }
        [JsonProperty("MessageType")]  // message style = 0 -...
        public int MessageType { get; set; }
        [JsonProperty("MessageFunction")] // Functions: Normal, V2Or, V2And, V2Xor,
        public string MessageFunction { get; set; }


        /// <summary>
        /// Only Id, CounterId and the two timestamps are set here; the ints default to 0 and the
        /// strings to null.
        /// </summary>
        public State(string counterId)
        {
            // "D" gives a hyphenated 36-character GUID, which is used as the document id.
            this.Id = Guid.NewGuid().ToString("D");
            // This is local time, whereas the limit queries round to UTC day and week boundaries,
            // so sends near midnight can fall into the neighbouring period.
            this.Submited = DateTime.Now;
            this.LastAct = DateTime.Now;
            this.CounterId = counterId;
        }
    }
}
