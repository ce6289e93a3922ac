/*
 * Holds a State/Reason result pair and the log record for one API call. A new ApiLogEntry gets a
 * fresh Id, user "system", ActionState "ERROR" and ActionResult "undefined", so a record counts as
 * failed until a caller sets its outcome.
 */
using System;


namespace ws.velbeto.com.models
{
    public class ApiLogResult
    {
        public bool State { get; set; }
        public string Reason { get; set; }
    }

    public class ApiLogEntry
    {

        public string Id { get; set; }                      // DB unique ID 

        public string SubscriptionId { get; set; }
        public string ApiType { get; set; }                 // ACC // CONFIG // DOMAIN 
        public string ApiAction { get; set; }               // ADD // QUERY // UPDATE // DELETE 
        public string UserInfo { get; set; }                // Receipt ID / Device / System 
        public string ActionState { get; set; }             
        public string ActionResult { get; set; }
        public object ApiContent { get; set; }
        public DateTime LastChange { get; set; }

        #region Constructors 

        public ApiLogEntry()
        {
            // The "D" format gives a 36-character GUID with hyphens.
            this.Id = Guid.NewGuid().ToString("D");
            this.SubscriptionId = "";
            this.ApiType = "";
            this.ApiAction = "";
            this.UserInfo = "system";
            this.ActionState = "ERROR"; // OK // ERROR 
            this.ActionResult = "undefined";
            this.ApiContent = null;
            // Local time from DateTime.Now, not UTC.
            this.LastChange = DateTime.Now;
        }

        #endregion 

    }
}
