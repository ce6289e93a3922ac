/*
 * Merges requested changes into stored option objects and turns the result into a compact filter
 * string. UpdateConfigOptions copies the shared text fields, range-checks the numeric ones, then
 * truncates and strips semicolons, so the values CreateFilterOptionsLine later joins stay within
 * their lengths and keep its "KEY:value;" layout intact. UpdateDlrConfigOptions runs that shared
 * step first and only then copies its delivery-report fields, while UpdateFaxConfigOptions handles
 * the fax-only fields on its own. Each update changes the first argument in place and reports
 * failure by logging and returning false rather than throwing.
 */
using log4net;
using System;

namespace ws.velbeto.com.models
{
    public class ConfigurationFunctions
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ConfigurationFunctions));
        /// <summary>
        /// Copies CoverSheet and CSID from optionChanges and turns a null or empty value into an
        /// empty string, so a field left out of the request clears the stored one.
        /// CustomCoverSheets works differently: a null in optionChanges keeps the current value. A
        /// null argument makes the member access throw, and the catch turns that into false.
        /// </summary>
        public static bool UpdateFaxConfigOptions(FaxConfigurationOptions confOption, FaxConfigurationOptions optionChanges)
        {
            try
            {
                if (!string.IsNullOrEmpty(optionChanges.CoverSheet))
                {
                    confOption.CoverSheet = optionChanges.CoverSheet;
                }
                else
                {
                    confOption.CoverSheet = "";
                }

                if (!string.IsNullOrEmpty(optionChanges.CSID))
                {
                    confOption.CSID = optionChanges.CSID;
                }
                else
                {
                    confOption.CSID = "";
                }

                if (optionChanges.CustomCoverSheets != null)
                {
                    confOption.CustomCoverSheets = optionChanges.CustomCoverSheets;
                }

                log.Debug("Properties updated");
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Updating UpdateDlrConfigOptions: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The DLR objects are passed straight to UpdateConfigOptions, so the shared fields are
        /// validated first. If that step fails, the method returns false and the delivery-report
        /// fields stay untouched. Otherwise DlrType, DlrEmailAddress, DlrWebAuth and DlrWebUrl are
        /// copied as given, with no null or length handling.
        /// </summary>
        public static bool UpdateDlrConfigOptions(DlrConfigurationOptions DlrConfOption, DlrConfigurationOptions DlrOptionChanges)
        {
            try
            {
                if (UpdateConfigOptions(DlrConfOption, DlrOptionChanges)) //grundoptions bearbeiten
                {
                    DlrConfOption.DlrType = DlrOptionChanges.DlrType;
                    DlrConfOption.DlrEmailAddress = DlrOptionChanges.DlrEmailAddress;
                    DlrConfOption.DlrWebAuth = DlrOptionChanges.DlrWebAuth;
                    DlrConfOption.DlrWebUrl = DlrOptionChanges.DlrWebUrl;
                    // DlrType -1 overrides what was just copied. The address, auth and URL are
                    // blanked, and DeliveryDetails is forced to 0 even if the shared update had
                    // just stored another value such as 5.
                    if (DlrOptionChanges.DlrType == -1)
                    {
                        log.Info("DlrType is set to -1, all dlr types will be cleared and DeliveryDetails is set to 0");
                        DlrConfOption.DeliveryDetails = 0;
                        DlrConfOption.DlrEmailAddress = "";
                        DlrConfOption.DlrWebAuth = "";
                        DlrConfOption.DlrWebUrl = "";
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error("Updating UpdateDlrConfigOptions: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Text fields are always overwritten, with null or empty becoming "". Numeric fields
        /// change only when the new value is in range. An out-of-range number keeps the old value,
        /// and the method still returns true.
        /// </summary>
        public static bool UpdateConfigOptions(ConfigurationOptions confOption, ConfigurationOptions optionChanges)
        {
            try
            {
                //                                      [NULL],  DEFAULT
                if (!string.IsNullOrEmpty(optionChanges.CustomerId))
                {
                    confOption.CustomerId = optionChanges.CustomerId;
                }
                else
                {
                    confOption.CustomerId = "";
                }

                if (!string.IsNullOrEmpty(optionChanges.SmsShortId))
                {
                    confOption.SmsShortId = optionChanges.SmsShortId;
                }
                else
                {
                    confOption.SmsShortId = "";
                }

                if (!string.IsNullOrEmpty(optionChanges.SmsOriginator))
                {
                    confOption.SmsOriginator = optionChanges.SmsOriginator;
                }
                else
                {
                    confOption.SmsOriginator = "";
                }

                if (!string.IsNullOrEmpty(optionChanges.RestrictCountry))
                {
                    confOption.RestrictCountry = optionChanges.RestrictCountry;
                }
                else
                {
                    confOption.RestrictCountry = "";
                }

                if (!string.IsNullOrEmpty(optionChanges.RestrictServices))
                {
                    confOption.RestrictServices = optionChanges.RestrictServices;
                }
                else
                {
                    confOption.RestrictServices = "";
                }

                //                  [MIN  -  [N]     - MAX]
                if (optionChanges.DeliveryDetails >= -2 & optionChanges.DeliveryDetails < 21)
                {
                    // The accepted range here is -2 to 20, so 21 or -3 leaves DeliveryDetails as
                    // it was. Every numeric check accepts -2, which is the value
                    // CreateFilterOptionsLine treats as "omit this key". The single & evaluates
                    // both comparisons, which gives the same result as && for plain integers.
                    confOption.DeliveryDetails = optionChanges.DeliveryDetails;
                }

                //                   MIN [-2] DEFAULT [N]    MAX
                if (optionChanges.MaxMulti >= -2 & optionChanges.MaxMulti <= 10)
                {
                    // Accepts -2 through 10 inclusive; the other checks in this group use an
                    // exclusive upper bound.
                    confOption.MaxMulti = optionChanges.MaxMulti;
                }

                //                  NO [-2]                  MAX
                if (optionChanges.LookupProviderId >= -2 & optionChanges.LookupProviderId < 10)
                {
                    // Accepts -2 through 9.
                    confOption.LookupProviderId = optionChanges.LookupProviderId;
                }

                //                  NO [-2] DEFAULT [0]     MAX [3] 
                if (optionChanges.PrefixSenderType >= -2 & optionChanges.PrefixSenderType < 4)
                {
                    // Accepts -2 through 3.
                    confOption.PrefixSenderType = optionChanges.PrefixSenderType;
                }

                //                  NO [-2]    NO [0]   YES [1] 
                if (optionChanges.ForceUnicode >= -2 & optionChanges.ForceUnicode < 2)
                {
                    // Accepts -2 through 1.
                    confOption.ForceUnicode = optionChanges.ForceUnicode;
                }

                //                   Min [-2]  Def  [N]     MAX
                if (optionChanges.ReplaceId >= -2 & optionChanges.ReplaceId < 8)
                {
                    // Accepts -2 through 7.
                    confOption.ReplaceId = optionChanges.ReplaceId;
                }

                // The limits are 50, 10, 24, 255 and 10 characters. Truncation runs before
                // semicolons are removed, so a value can end up shorter than its limit. For
                // example, the 11-character SmsShortId "12;45678901" is cut to "12;4567890" and
                // then becomes the 9-character "124567890". A null field on confOption would throw
                // here, but the text fields above were just set to non-null values.
                if (confOption.CustomerId.Length > 50) { confOption.CustomerId = confOption.CustomerId.Substring(0, 50); };
                if (confOption.SmsShortId.Length > 10) { confOption.SmsShortId = confOption.SmsShortId.Substring(0, 10); };
                if (confOption.SmsOriginator.Length > 24) { confOption.SmsOriginator = confOption.SmsOriginator.Substring(0, 24); };
                if (confOption.RestrictCountry.Length > 255) { confOption.RestrictCountry = confOption.RestrictCountry.Substring(0, 255); };
                if (confOption.RestrictServices.Length > 10) { confOption.RestrictServices = confOption.RestrictServices.Substring(0, 10); };

                // Semicolons are stripped because CreateFilterOptionsLine uses ';' as its field
                // separator.
                confOption.CustomerId = confOption.CustomerId.Replace(";", "");
                confOption.SmsShortId = confOption.SmsShortId.Replace(";", "");
                confOption.SmsOriginator = confOption.SmsOriginator.Replace(";", "");
                confOption.RestrictCountry = confOption.RestrictCountry.Replace(";", "");
                confOption.RestrictServices = confOption.RestrictServices.Replace(";", "");

                log.Debug("Properties updated");
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Updating UpdateConfigOptions: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Appends one "KEY:value;" pair per set value in a fixed order, skipping empty strings and
        /// numbers equal to -2. For example, subscription "abc", CustomerId "c1", DeliveryDetails 0
        /// and every other value empty or -2 give "SI:abc;CI:c1;RE:0;". A null or empty
        /// subscription just leaves out SI.
        /// </summary>
        public static string CreateFilterOptionsLine(ConfigurationOptions confOption, string subscription)
        {
            string result = "";
            try
            {
                if (!string.IsNullOrEmpty(subscription)) { result += "SI:" + subscription + ";"; }
                if (!string.IsNullOrEmpty(confOption.CustomerId)) { result += "CI:" + confOption.CustomerId + ";"; }
                if (!string.IsNullOrEmpty(confOption.SmsShortId)) { result += "AI:" + confOption.SmsShortId + ";"; }
                if (!string.IsNullOrEmpty(confOption.SmsOriginator)) { result += "OR:" + confOption.SmsOriginator + ";"; }

                if (!string.IsNullOrEmpty(confOption.RestrictCountry)) { result += "RC:" + confOption.RestrictCountry + ";"; }
                if (!string.IsNullOrEmpty(confOption.RestrictServices)) { result += "SA:" + confOption.RestrictServices + ";"; }
                if (confOption.DeliveryDetails != -2) { result += "RE:" + confOption.DeliveryDetails.ToString() + ";"; }
                if (confOption.MaxMulti != -2) { result += "MM:" + confOption.MaxMulti.ToString() + ";"; }

                if (confOption.LookupProviderId != -2) { result += "LP:" + confOption.LookupProviderId.ToString() + ";"; }
                if (confOption.PrefixSenderType != -2) { result += "SF:" + confOption.PrefixSenderType.ToString() + ";"; }
                if (confOption.ForceUnicode != -2) { result += "FU:" + confOption.ForceUnicode.ToString() + ";"; }
                if (confOption.ReplaceId != -2) { result += "RI:" + confOption.ReplaceId.ToString() + ";"; }
            }
            catch (Exception ex)
            {
                // If anything throws, such as a null confOption, the error is logged and the pairs
                // built so far are returned, which may be an empty string.
                log.Error("CreateFilterOptionsLine: " + ex.Message);
            }
            return result;
        }


    }
}
