/*
 * Defines the fax domain record that FaxDomainElsFunctions stores in Elasticsearch, plus a small
 * result type that pairs a state flag with a reason. A new entry starts with empty strings,
 * DayLimit 0, MonthLimit -2, creation and change times set to the local current time, and default
 * fax options.
 */
using log4net;
using Newtonsoft.Json;
using System;

namespace ws.velbeto.com.models
{
    public class FaxDomainResult
    {
        public bool State { get; set; }
        public string Reason { get; set; }
    }

    public class FaxDomainEntry
    {
        private FaxConfigurationOptions _config;

        public string Id { get; set; }
        public string SubscriptionId { get; set; }
        public string Domain { get; set; }
        public int DayLimit { get; set; }
        public int MonthLimit { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastChange { get; set; }
        /// <summary>
        /// Never returns null. Assigning null stores fresh default options, and the getter falls
        /// back to a new instance if the field is unset.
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

        public FaxDomainEntry()
        {
            this.Id = "";
            this.SubscriptionId = "";
            this.Domain = "";
            this.DayLimit = 0;
            this.MonthLimit = -2;
            this.Created = DateTime.Now;
            this.LastChange = DateTime.Now;
            this._config = new FaxConfigurationOptions();
        }
    }
}
