/*
 * Extends ConfigurationOptions with delivery-report fields. DlrType starts at -1, and the URL,
 * auth and e-mail fields start empty rather than null.
 */
namespace ws.velbeto.com.models
{
    public class DlrConfigurationOptions : ConfigurationOptions
    {
        public int DlrType { get; set; }        // 0 = SMPP, 1 = REST 2=SMTP // -1 = DO NOT SEND
        public string DlrWebUrl { get; set; }
        public string DlrWebAuth { get; set; }
        public string DlrEmailAddress { get; set; }
        public DlrConfigurationOptions()
        {
            DlrType = -1;
            DlrWebUrl = "";
            DlrWebAuth = "";
            DlrEmailAddress = "";
        }

    }
}
