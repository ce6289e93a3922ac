/*
 * Plain option holders, one with e-mail, subject and web fields and one with CSID and cover-sheet
 * fields. The constructors set every string to empty, so a freshly built object has no null
 * strings.
 */
using System.Collections.Generic;

namespace ws.velbeto.com.models
{
    public class MsisdnConfigurationOptions
    {
        public string EmailFrom { get; set; }
        public string EmailTo { get; set; }
        public string Subject { get; set; }
        public string WebUrl { get; set; }
        public MsisdnConfigurationOptions()
        {
            this.EmailFrom = "";
            this.EmailTo = "";
            this.Subject = "";
            this.WebUrl = "";

        }

    }

    public class FaxConfigurationOptions
    {
        public string CSID { get; set; }
        public string CoverSheet { get; set; }
        public List<string> CustomCoverSheets { get; set; }


        public FaxConfigurationOptions()
        {
            this.CSID = "";
            this.CoverSheet = "";
            // Starts as an empty list so callers can add cover sheets without a null check.
            this.CustomCoverSheets = new List<string>();
        }


    }

}
