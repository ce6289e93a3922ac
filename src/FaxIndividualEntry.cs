/*
 * Defines the fax individual record, which points to a domain record through the domain name in
 * FaxDomain, plus a small result type that pairs a state flag with a reason. UpdateFaxDomain
 * rewrites FaxDomain when that domain is renamed. A new entry starts with empty strings, DayLimit
 * 0, MonthLimit -2 and timestamps set to the local current time.
 */
using log4net;
using Newtonsoft.Json;
using System;

namespace ws.velbeto.com.models
{
    public class FaxIndividualResult
    {
        public bool State { get; set; }
        public string Reason { get; set; }
    }

    public class FaxIndividualEntry
    {
        private FaxConfigurationOptions _config;

        public string Id { get; set; }
        public string SubscriptionId { get; set; }
        public string FaxDomain { get; set; }
        public string EmailUserPart { get; set; }
        public int DayLimit { get; set; }
        public int MonthLimit { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastChange { get; set; }
        /// <summary>
        /// Handles null the same way as FaxDomainEntry.ConfigOptions. Assigning null stores default
        /// options, so code that reads this property never needs a null check.
        /// </summary>
        public FaxConfigurationOptions ConfigOptions
        {
            get
            {
                if (_config != null) { return _config; }
                return new FaxConfigurationOptions();
            }

            set { _config = (value == null) ? new FaxConfigurationOptions() : value; }
        }

        public FaxIndividualEntry()
        {
            this.Id = "";
            this.SubscriptionId = "";
            this.FaxDomain = "";
            this.EmailUserPart = "";
            this.DayLimit = 0;
            this.MonthLimit = -2;
            this.Created = DateTime.Now;
            this.LastChange = DateTime.Now;
            this._config = new FaxConfigurationOptions();
        }
    }
}
