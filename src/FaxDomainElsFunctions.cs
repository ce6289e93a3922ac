/*
 * Stores and manages fax domain records in Elasticsearch through the Nest client from ElsBasics,
 * reading through the ConfigAliasR alias and writing through ConfigAliasW. Records are looked up
 * by document Id, by exact domain name, or by filtering the full list in memory by subscription.
 * Add and update lowercase subscription IDs and domain names so that later exact term matches find
 * them, reject duplicate Ids and domain names, and record each outcome through ApiLogElsFunctions.
 * Renaming a domain re-points the matching FaxIndividualEntry documents, and deleting a domain
 * hands its name to FaxIndividualElsFunctions. The methods report their outcome through the out
 * string res and return null or false on failure instead of throwing.
 */
using log4net;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace ws.velbeto.com.models
{
    public class FaxDomainElsFunctions
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FaxDomainElsFunctions));
        private static bool isDebug = true;

        /// <summary>
        /// Fetches at most the first 10000 documents of the read alias, sorted by Domain in
        /// ascending order. An empty elsUrls is passed unchanged to ElsBasics.getClient. res holds
        /// a count message, or "NOT READY:" plus the exception text if the search throws.
        /// </summary>
        public static List<FaxDomainEntry> GetAllFaxDomains(out string res, string elsUrls = "")
        {
            try
            {
                var response = ElsBasics.getClient(elsUrls).Search<FaxDomainEntry>(s => s
                    .Index(ElsBasics.ConfigAliasR)
                    .From(0)
                    .Size(10000)
                    .SortAscending(p => p.Domain)
                    .Query(q => q
                        .MatchAll()));
                var domains = response.Documents.ToList();

                if (domains != null)
                {
                    res = ("Number of all entries: " + domains.Count().ToString());
                    log.Debug(res);
                    return domains;
                }
                else
                {
                    res = "Nothing found";
                    log.Debug(res);
                    return null;
                }
            }
            catch (Exception ex)
            {
                res = "NOT READY: " + ex.Message;
                log.Error(res);
                return null;
            }
        }

        /// <summary>
        /// Filters the full list from GetAllFaxDomains in memory, so only domains among its first
        /// 10000 results can match. The ID is lowercased because AddFaxDomain and UpdateFaxDomain
        /// store subscription IDs in lower case; apart from that the comparison is exact. When
        /// nothing matches, the result is an empty list with the message "Number of all entries:
        /// 0", not null.
        /// </summary>
        public static List<FaxDomainEntry> GetFaxDomainBySubscription(string subscriptionId, out string res)
        {
            if (string.IsNullOrEmpty(subscriptionId))
            {
                res = "Missing parameter value!";
                log.Error(res);
                return null;
            }

            try
            {
                subscriptionId = subscriptionId.ToLower();

                var domains = GetAllFaxDomains(out res).Where(domain => domain.SubscriptionId == subscriptionId).ToList();

                if (domains != null)
                {
                    res = ("Number of all entries: " + domains.Count().ToString());
                    log.Debug(res);
                    return domains;
                }
                else
                {
                    res = "Nothing found";
                    log.Debug(res);
                    return null;
                }
            }
            catch (Exception ex)
            {
                res = "NOT READY: " + ex.Message;
                log.Error(res);
                return null;
            }
        }

        /// <summary>
        /// Reads one document by Id from the read alias. The Id is used as given and is not
        /// lowercased here, while AddFaxDomain stores the Ids it is given in lower case.
        /// </summary>
        public static FaxDomainEntry GetFaxDomain(string Id, out string res)
        {
            if (string.IsNullOrEmpty(Id))
            {
                res = "Missing parameter value!";
                log.Error(res);
                return null;
            }

            try
            {
                var source = ElsBasics.getClient().Get<FaxDomainEntry>(g => g
                    .Index(ElsBasics.ConfigAliasR)
                    .Id(Id)).Source;

                if (source != null)
                {
                    res = ("Found faxdomain: " + source.Domain);
                    log.Debug(res);
                    return source;
                }
                else
                {
                    res = "Nothing found";
                    log.Debug(res);
                    return null;
                }
            }
            catch (Exception ex)
            {
                res = "NOT READY: " + ex.Message;
                log.Error(res);
                return null;
            }
        }

        /// <summary>
        /// Returns the first document whose Domain equals the query. A second hit is fetched but
        /// not used. res tells a missing query, not found, found and error apart.
        /// </summary>
        public static FaxDomainEntry QueryFaxDomain(string FaxDomainQuery, out string res)
        {
            try
            {
                if (string.IsNullOrEmpty(FaxDomainQuery))
                {
                    res = "QUERY PARAMETER MISSING";
                    return null;
                }

                // A term query matches the stored value exactly, so the input is lowercased to
                // match the lowercase names that AddFaxDomain and UpdateFaxDomain store.
                FaxDomainQuery = FaxDomainQuery.ToLower();

                var source = ElsBasics.getClient().Search<FaxDomainEntry>(s => s
                            .Index(ElsBasics.ConfigAliasR)
                            .From(0)
                            .Size(2)
                            .Query(q => q
                                .Term(p => p.Domain, FaxDomainQuery))).Documents.FirstOrDefault();

                if (source == null)
                {
                    log.Info("FaxDomain not found!");
                    res = "DOMAIN NOT FOUND";
                    return null;
                }
                else
                {
                    log.Debug("FOUND DOMAIN: " + source.Id);
                    res = "OK FOUND";
                    return source;
                }
            }
            catch (Exception ex)
            {
                res = "NOT READY: " + ex.Message;
                log.Error(res);
                return null;
            }
        }

        /// <summary>
        /// The Id DELETEALL removes every domain document the search returns, up to 10000. Any
        /// other value deletes one document, which is read first so that its subscription and name
        /// are available for the audit entry and the follow-up call.
        /// </summary>
        public static bool RemoveFaxDomainById(string Id, out string res)
        {
            try
            {
                var deleted = 0;
                log.Debug("Remove FAXDOMAIN from ELS");
                var subscriptionId = "";
                var client = ElsBasics.getClient();
                if (Id == "DELETEALL")
                {
                    var list = client.Search<FaxDomainEntry>(s => s
                        .Index(ElsBasics.ConfigAliasR).From(0).Size(10000)
                        .Query(q => q.MatchAll())).Documents.ToList();

                    foreach (var item in list)
                    {
                        var response = client.Delete<FaxDomainEntry>(item, d => d.Index(ElsBasics.ConfigAliasW));
                        // deleted counts only deletes whose document was still present, so the
                        // audit message reports actual removals, for example "DELETE 3
                        // FAXDOMAINS".
                        if (response.Found) { deleted++; }
                    }
                    // AddApiLog also sets res. Here and after every other audit call, the next
                    // assignment replaces it, so the caller sees only this method's own message.
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", true, string.Format("DELETE {0} FAXDOMAINS", deleted), Id, out res);
                    res = "ALL FAXDOMAIN DELETED";
                    // Blocks the calling thread for the configured wait, giving Elasticsearch's
                    // periodic refresh time to make the deletions visible to searches before the
                    // caller goes on.
                    Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);
                    return true;
                }

                var data = client.Get<FaxDomainEntry>(Id, idx => idx.Index(ElsBasics.ConfigAliasR)).Source;
                if (data == null)
                {
                    log.Error("FaxDomain ID not found!");
                    res = "KEY NOT FOUND";
                    return false;
                }
                else { subscriptionId = data.SubscriptionId; }

                var deleteResponse = client.Delete<FaxDomainEntry>(Id, d => d.Index(ElsBasics.ConfigAliasW));
                if (deleteResponse.Found)
                {
                    // Runs only after a confirmed delete, passing the removed domain's name
                    // together with the DELETEALL value to
                    // FaxIndividualElsFunctions.RemoveFaxIndividual. The DELETEALL branch above
                    // makes no such call.
                    FaxIndividualElsFunctions.RemoveFaxIndividual("DELETEALL", data.Domain);
                    ApiLogElsFunctions.AddApiLog(subscriptionId, "DELETE", "SYSTEM", true, "DELETE FAX DOMAIN OK", data, out res);
                    res = "OK";
                    Thread.Sleep(_DefaultValues.AddRefreshWaitMs);
                    return true;
                }
                else
                {
                    log.Info("FaxDomain not found for deletion!");
                    // Reached when the read alias returned the document but the delete on the
                    // write alias reported it missing. This audit entry is filed under SYSTEM
                    // rather than the record's subscription.
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "FaxDomain not found", Id, out res);
                    res = "ID NOT FOUND";
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error("Delete query error: " + ex.Message);
                ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "EXCEPTION: " + ex.Message, Id, out res);
                res = "NOT READY: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Shorter form that discards the result message and returns only the success flag.
        /// </summary>
        public static bool RemoveFaxDomain(string Id)
        {
            string res;
            return RemoveFaxDomainById(Id, out res);
        }

        /// <summary>
        /// Validates and normalizes the entry, refuses an Id or domain name that is already taken,
        /// and then indexes it. Returns the stored object on success; on any rejection or error it
        /// returns null and puts the reason in res.
        /// </summary>
        public static FaxDomainEntry AddFaxDomain(FaxDomainEntry inputValue, out string res)
        {
            try
            {
                if (string.IsNullOrEmpty(inputValue.Id))
                {
                    // A missing Id gets a new GUID in the hyphenated "D" format, which is 36
                    // characters long.
                    inputValue.Id = Guid.NewGuid().ToString("D");
                }
                else
                {
                    inputValue.Id = inputValue.Id.ToLower().Trim();
                    // The pattern has no anchors, so any Id containing at least one lowercase
                    // letter or digit is accepted. After lowercasing, "Abc-1" becomes "abc-1" and
                    // passes, while "---" is rejected.
                    var pattern = new Regex("[0-9a-z]");
                    if (!pattern.IsMatch(inputValue.Id))
                    {
                        log.Error("Id invalid format!");
                        res = "INVALID FAXDOMAIN PARAMETER - WRONG FORMAT";
                        return null;
                    }
                }

                if (string.IsNullOrEmpty(inputValue.Domain))
                {
                    log.Error("JSON invalid format!");
                    res = "JSON PARAMETER MISSING";
                    return null;
                }
                inputValue.SubscriptionId = inputValue.SubscriptionId.ToLower();
                inputValue.Domain = inputValue.Domain.ToLower();

                var client = ElsBasics.getClient();
                // An existing document with the same Id blocks the add instead of being
                // overwritten.
                if (client.Get<FaxDomainEntry>(inputValue.Id, (g => g.Index(ElsBasics.ConfigAliasR))).Source != null)
                {
                    ApiLogElsFunctions.AddApiLog(inputValue.SubscriptionId, "ADD", "SYSTEM", false, "FAXDOMAIN ID already exists", inputValue, out res);
                    res = "FAXDOMAIN already exists!";
                    log.Error(res);
                    return null;
                }

                // Searches for the lowercase domain name. Any hit means the name is taken, and the
                // message names the subscription of the first hit.
                var query = client.Search<FaxDomainEntry>(s => s
                            .Index(ElsBasics.ConfigAliasR)
                            .From(0)
                            .Size(2)
                            .Query(q => q
                                .Term(p => p.Domain, inputValue.Domain)));
                if (query == null || query.Documents.Count() > 0)
                {
                    ApiLogElsFunctions.AddApiLog(inputValue.SubscriptionId, "ADD", "SYSTEM", false, "FaxDomain already exists", inputValue, out res);
                    res = "FaxDomain already exists for subscription: " + query.Documents.First().SubscriptionId;
                    log.Error(res);
                    if (query.ServerError != null)
                    {
                        log.Info(query.ServerError.ToString());
                    }

                    return null;
                }
                var response = client.Index(inputValue, i => i
                    .Index(ElsBasics.ConfigAliasW));
                log.Debug("INFO: " + response.ToString());
                // The audit entry records whether the index call succeeded.
                ApiLogElsFunctions.AddApiLog(inputValue.SubscriptionId, "ADD", "SYSTEM", response.IsValid, "ADD FaxDomain", inputValue, out res);
                // Since the Id was checked above, "Overwritten" stays only when Elasticsearch
                // reports that the document was not newly created.
                res = "Overwritten";
                if (response.Created) { res = "OK Created"; }
                // A failed index call returns null. By this point the audit entry has already been
                // written with IsValid false.
                if (!response.IsValid)
                {
                    inputValue = null;
                    res = "Not OK: " + response.ServerError.ToString();
                }

                // Waits so that a following search, such as the domain-name check in a later add,
                // can see the new document.
                Thread.Sleep(_DefaultValues.AddRefreshWaitMs);
                return inputValue;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = "NOT READY: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Merges the non-empty fields of inputValue into the stored entry and re-indexes it under
        /// the same Id. A missing Id, a null inputValue or an unknown Id returns null with the
        /// reason in res.
        /// </summary>
        public static FaxDomainEntry UpdateFaxDomain(string Id, FaxDomainEntry inputValue, out string res)
        {
            try
            {
                FaxDomainEntry existingEntry;
                res = "";
                if (inputValue == null || string.IsNullOrEmpty(Id))
                {
                    log.Error("MISSING OR INVALID PARAMETER!");
                    res = "MISSING OBJECT OR PARAMETER";
                    return null;
                }

                existingEntry = GetFaxDomain(Id, out res);
                if (existingEntry == null)
                {
                    res = "FaxDomain does not exists!";
                    log.Error(res);
                    return null;
                }

                var client = ElsBasics.getClient();
                // Lowercased as in AddFaxDomain, so term lookups and the uniqueness check find it.
                inputValue.Domain = inputValue.Domain?.ToLower();
                // Compares names before the merge below; an empty or null inputValue.Domain keeps the name.
                if (!string.IsNullOrEmpty(inputValue.Domain) && existingEntry.Domain != inputValue.Domain)
                {
                    // When the name changes, each FaxIndividualEntry still pointing at the old
                    // name is re-indexed with the new one before the domain itself is saved. Each
                    // response is only logged, and change counts the attempts, not confirmed
                    // writes.
                    int change = 0;
                    // Matches individuals on the stored, already lowercased name.
                    foreach (var item in FaxIndividualElsFunctions.GetAllFaxIndividuals(out res).Where(individual => individual.FaxDomain == existingEntry.Domain).ToList())
                    {
                        item.FaxDomain = inputValue.Domain;
                        var indexResponse = client.Index(item, i => i.Index(ElsBasics.ConfigAliasW));
                        log.Info(string.Format("Change RESULS {0}", indexResponse));
                        change++;
                    }
                    log.Info("Update: " + change.ToString() + " individuals");
                }

                // An empty or null string means "leave unchanged". Limits below -2 mean the same. For
                // example, DayLimit -3 keeps the old value, while -2 is stored.
                if (!string.IsNullOrEmpty(inputValue.SubscriptionId)) { existingEntry.SubscriptionId = inputValue.SubscriptionId.ToLower(); }
                if (!string.IsNullOrEmpty(inputValue.Domain)) { existingEntry.Domain = inputValue.Domain; }
                if (inputValue.DayLimit > -2) { existingEntry.DayLimit = inputValue.DayLimit; }
                if (inputValue.MonthLimit > -2) { existingEntry.MonthLimit = inputValue.MonthLimit; }
                // LastChange takes local time from DateTime.Now, and Created keeps its stored
                // value.
                existingEntry.LastChange = DateTime.Now;

                // The fax options are merged through UpdateFaxConfigOptions, which clears
                // CoverSheet and CSID when the request leaves them empty, unlike the fields above.
                // The getter returns the stored options object, so the merge changes what gets
                // indexed. A false result is only logged, and the save still goes ahead.
                if (!ConfigurationFunctions.UpdateFaxConfigOptions(existingEntry.ConfigOptions, inputValue.ConfigOptions))
                {
                    log.Error("Update config properties not working!");
                }

                var response = client.Index(existingEntry, i => i.Index(ElsBasics.ConfigAliasW));
                log.Debug("INFO: " + response.ToString());
                ApiLogElsFunctions.AddApiLog(inputValue.SubscriptionId, "UPDATE", "SYSTEM", response.IsValid, "UPDATE FaxDomain", existingEntry, out res);
                // A failed index call returns null with the server error in res and skips the
                // refresh wait.
                if (!response.IsValid)
                {
                    res = "Not OK: " + response.ServerError;
                    return null;
                }
                Thread.Sleep(_DefaultValues.AddRefreshWaitMs);
                return existingEntry;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = "NOT READY: " + ex.Message;
                return null;
            }
        }
    }
}
