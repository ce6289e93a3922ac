/*
 * Checks, on plain option objects, how ConfigurationFunctions merges a change set into stored
 * options and writes the filter line; each test reads back the stored object it passed in, so the
 * updates are expected to change it in place.
 */
using System.Collections.Generic;
using ws.velbeto.com.models;
using Xunit;

namespace Backend.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void UpdateConfigOptionsMergesTruncatesAndStrips()
        {
            var stored = new ConfigurationOptions { CustomerId = "old", SmsShortId = "short", MaxMulti = 3, ForceUnicode = 1 };
            var changes = new ConfigurationOptions { CustomerId = new string('c', 60), SmsOriginator = ";", RestrictCountry = "DE;AT", MaxMulti = 11, ForceUnicode = 0 };

            // Expected trace: the 60-character customer id is cut to 50, the null short id empties
            // the stored one, semicolons are removed so ";" becomes empty and DE;AT becomes DEAT,
            // MaxMulti 11 is refused so 3 stays, and ForceUnicode 0 replaces 1.
            Assert.True(ConfigurationFunctions.UpdateConfigOptions(stored, changes));
            Assert.Equal(new string('c', 50), stored.CustomerId);
            Assert.Equal("", stored.SmsShortId);
            Assert.Equal("", stored.SmsOriginator);
            Assert.Equal("DEAT", stored.RestrictCountry);
            Assert.Equal(3, stored.MaxMulti);
            Assert.Equal(0, stored.ForceUnicode);

            // Semicolons inside values are stripped as well: c;1 becomes c1 and s;1 becomes s1.
            Assert.True(ConfigurationFunctions.UpdateConfigOptions(stored, new ConfigurationOptions { CustomerId = "c;1", SmsShortId = "s;1" }));
            Assert.Equal("c1", stored.CustomerId);
            Assert.Equal("s1", stored.SmsShortId);
        }

        [Fact]
        public void UpdateDlrConfigOptionsTypeMinusOneClearsTargets()
        {
            var stored = new DlrConfigurationOptions { DlrType = 1, DlrWebUrl = "http://dlr.example/in", DeliveryDetails = 1 };

            // Switching DlrType from 1 to 2 is expected to empty the web URL kept from type 1.
            ConfigurationFunctions.UpdateDlrConfigOptions(stored, new DlrConfigurationOptions { DlrType = 2, DlrEmailAddress = "dlr@example.com", DeliveryDetails = 2 });
            Assert.Equal(2, stored.DlrType);
            Assert.Equal("dlr@example.com", stored.DlrEmailAddress);
            Assert.Equal("", stored.DlrWebUrl);
            Assert.Equal(2, stored.DeliveryDetails);

            // DlrType -1 empties the e-mail target even though the change supplies one, and resets
            // DeliveryDetails to 0 despite the 2 given.
            ConfigurationFunctions.UpdateDlrConfigOptions(stored, new DlrConfigurationOptions { DlrType = -1, DlrEmailAddress = "dlr@example.com", DeliveryDetails = 2 });
            Assert.Equal(-1, stored.DlrType);
            Assert.Equal("", stored.DlrEmailAddress);
            Assert.Equal(0, stored.DeliveryDetails);
        }

        [Fact]
        public void UpdateFaxConfigOptionsReplacesAndKeepsCoverSheetList()
        {
            var stored = new FaxConfigurationOptions { CSID = "old", CoverSheet = "old.pdf", CustomCoverSheets = new List<string> { "a.pdf" } };

            // A null CustomCoverSheets keeps the stored list, while the unset CoverSheet empties
            // the stored name.
            Assert.True(ConfigurationFunctions.UpdateFaxConfigOptions(stored, new FaxConfigurationOptions { CSID = "+49301234", CustomCoverSheets = null }));
            Assert.Equal("+49301234", stored.CSID);
            Assert.Equal("", stored.CoverSheet);
            Assert.Equal(new[] { "a.pdf" }, stored.CustomCoverSheets);
        }

        [Fact]
        public void CreateFilterOptionsLineWritesSetValuesInOrder()
        {
            var options = new ConfigurationOptions { CustomerId = "c1", SmsOriginator = "Shop", DeliveryDetails = 0, MaxMulti = 3 };

            // Pairs come in the fixed order SI, CI, OR, RE, MM, LP; SI comes from the second
            // argument, and LP appears as 0 though options never set it.
            Assert.Equal("SI:s1;CI:c1;OR:Shop;RE:0;MM:3;LP:0;", ConfigurationFunctions.CreateFilterOptionsLine(options, "s1"));
        }
    }
}
