/*
 * Stores and looks up fax individual entries in Elasticsearch through NEST, reading through
 * ElsBasics.ConfigAliasR and writing through ElsBasics.ConfigAliasW. Each public method reports a
 * status text through its out parameter and returns null or false on failure, and most of them
 * catch exceptions and turn them into a "NOT READY: " message. Domain ids are turned into the
 * domain name stored on each entry by FaxDomainElsFunctions.GetFaxDomain. User parts, subscription
 * ids and domains are lowercased on write and before lookups, so the exact term queries match.
 * Add, update and remove operations record an entry through ApiLogElsFunctions.AddApiLog and then
 * sleep for a configured wait before they return.
 */
using ioClasses;
using log4net;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json;
using Configurations;
using System.Text.RegularExpressions;
using System.Threading;


namespace ws.velbeto.com.models
{
    /// <summary>
    /// Holds only static members, so every call shares the one logger and builds its own client
    /// through ElsBasics.getClient.
    /// </summary>
    public class FaxIndividualElsFunctions
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FaxIndividualElsFunctions));
        private static Boolean isDebug = true;

        /// <summary>
        /// Only this reader passes elsUrls on to ElsBasics.getClient, and the other methods call it
        /// with no argument. A match-all query of size 10000 returns at most the first 10000
        /// entries and gives no sign of any entries beyond that.
        /// </summary>
        public static List<FaxIndividualEntry> GetAllFaxIndividuals(out string res, string elsUrls = "")
        {
            try
            {
                var ElsClient = ElsBasics.getClient(elsUrls);

                var mySearch = ElsClient.Search<FaxIndividualEntry>(s => s
                    .Index(ElsBasics.ConfigAliasR)
                    .From(0)
                    .Size(10000)
                    .Query(c => c.MatchAll()));

                var resultList = mySearch.Documents.ToList();

                if (resultList != null)
                {
                    res = "Number of all entries: " + resultList.Count().ToString();
                    log.Debug(res);
                    return resultList;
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
                // The status message carries the exception text, and the method returns null
                // rather than an empty list.
                res = "NOT READY: " + ex.Message;
                log.Error(res);
                return null;
            }
        }

        /// <summary>
        /// Loads every entry through GetAllFaxIndividuals and filters in memory, so it sees at most
        /// the first 10000 entries. The comparison is an exact, case-sensitive equality against the
        /// lowercased argument, which matches because AddFaxIndividual stores SubscriptionId in
        /// lowercase.
        /// </summary>
        public static List<FaxIndividualEntry> GetFaxIndividualBySubscription(string subscriptionId, out string res)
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

                // If GetAllFaxIndividuals returns null, calling Where on it throws, and the catch
                // block below turns that into a "NOT READY" result.
                var resultList = GetAllFaxIndividuals(out res).Where(individual => individual.SubscriptionId == subscriptionId).ToList();

                if (resultList != null)
                {
                    res = "Number of all entries: " + resultList.Count().ToString();
                    log.Debug(res);
                    return resultList;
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
        /// Accepts either a domain id or a domain name. For example, if "Fax.Example" is not a
        /// known id, the lookup fails and the term query uses "fax.example" instead of a name
        /// loaded from a domain record.
        /// </summary>
        public static List<FaxIndividualEntry> GetFaxIndividualByDomain(string domainId, out string res)
        {
            if (string.IsNullOrEmpty(domainId))
            {
                res = "Missing parameter value!";
                log.Error(res);
                return null;
            }

            string domainName = domainId.ToLower();

            // This call sits outside the try block, and it overwrites res. Every path below
            // assigns res again.
            FaxDomainEntry faxDomain = FaxDomainElsFunctions.GetFaxDomain(domainId, out res);
            if (faxDomain != null)
            {
                domainName = faxDomain.Domain;
                log.Debug("Found Domain " + domainName + " for DomainID");
            }
            else
            {
                log.Error("DomainID, not found, try to search by domain: " + res);
            }

            try
            {
                var ElsClient = ElsBasics.getClient();

                // The term query is not analyzed, so it only finds entries whose FaxDomain equals
                // domainName exactly. This holds for entries added through AddFaxIndividual, which
                // copies the domain record's name.
                var mySearch = ElsClient.Search<FaxIndividualEntry>(s => s
                   .Index(ElsBasics.ConfigAliasR)
                   .From(0)
                   .Size(10000)
                   .Query(q => q.Term(p => p.FaxDomain, domainName)));

                var resultList = mySearch.Documents.ToList();

                if (resultList != null)
                {
                    res = "Number of all entries: " + resultList.Count().ToString();
                    log.Debug(res);
                    return resultList;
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
        /// Fetches one document by its Id, unlike the search methods. The null-conditional on the
        /// response means a null response is reported as "Nothing found", the same as a missing
        /// document.
        /// </summary>
        public static FaxIndividualEntry GetFaxIndividual(string Id, out string res)
        {
            if (string.IsNullOrEmpty(Id))
            {
                res = "Missing parameter value!";
                log.Error(res);
                return null;
            }

            try
            {
                var ElsClient = ElsBasics.getClient();

                FaxIndividualEntry entry = ElsClient.Get<FaxIndividualEntry>(g => g.Index(ElsBasics.ConfigAliasR).Id(Id))?.Source;

                if (entry != null)
                {
                    res = "Found FaxIndividualEntry: " + entry.EmailUserPart;
                    log.Debug(res);
                    return entry;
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
        /// Both parts are required and are lowercased to match the stored values. Size 2 is enough
        /// because only the first hit is returned, and AddFaxIndividual refuses a second entry with
        /// the same user part and domain.
        /// </summary>
        public static FaxIndividualEntry QueryFaxIndividual(string FaxUserQuery, string FaxDomainQuery, out string res)
        {
            try
            {
                if (string.IsNullOrEmpty(FaxUserQuery) || string.IsNullOrEmpty(FaxDomainQuery))
                {
                    res = "QUERY PARAMETER MISSING";
                    return null;
                }

                FaxUserQuery = FaxUserQuery.ToLower();
                FaxDomainQuery = FaxDomainQuery.ToLower();

                var ElsClient = ElsBasics.getClient();
     
                var mySearch = ElsClient.Search<FaxIndividualEntry>(s => s
                    .Index(ElsBasics.ConfigAliasR)
                    .From(0)
                    .Size(2)
                    .Query(q => q.Term(p => p.EmailUserPart, FaxUserQuery) & q.Term(p => p.FaxDomain, FaxDomainQuery)));

                FaxIndividualEntry resultData = mySearch.Documents.FirstOrDefault();

                if (resultData == null)
                {
                    log.Info("FaxIndividual not found!");
                    res = "USER + DOMAIN NOT FOUND";
                    return null;
                }
                else
                {
                    log.Debug("FOUND USER AND DOMAIN: " + resultData.Id);
                    res = "OK FOUND";
                    return resultData;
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
        /// Id "DELETEALL" switches to bulk deletion, and domainId is only read in that mode. Any
        /// other Id deletes one document after first reading it, so the audit entry can carry its
        /// SubscriptionId.
        /// </summary>
        public static Boolean RemoveFaxIndividualById(string Id, string domainId, out string res)
        {
            try
            {
                Int32 deleteCounter = 0;

                log.Debug("Remove FaxIndividual from ELS");
                string SubscriptionId = "";

                var ElsClient = ElsBasics.getClient();

                // Bulk mode reads only the first 10000 entries, so a larger set needs several
                // calls to clear.
                if (Id == "DELETEALL")
                {
                    var allSearch = ElsClient.Search<FaxIndividualEntry>(s => s
                        .Index(ElsBasics.ConfigAliasR)
                        .From(0)
                        .Size(10000)
                        .Query(c => c.MatchAll()));

                    var resultList = allSearch.Documents.ToList();

                    // domainId must not be null here, because Length is read directly. An empty
                    // string deletes every loaded entry.
                    if (domainId.Length > 0)
                    {
                        FaxDomainEntry faxDomain = FaxDomainElsFunctions.GetFaxDomain(domainId, out res);
                        // No domain with that id (or already deleted): domainId is the domain name.
                        string domainName = faxDomain != null ? faxDomain.Domain : domainId.ToLower();
                        // The 100 ms pause runs for every loaded entry, including those that don't
                        // match. For example, 200 loaded entries give about 20 seconds of
                        // sleeping, even if only 3 of them are deleted.
                        foreach (FaxIndividualEntry resultEntry in resultList)
                        {
                            if (resultEntry.FaxDomain == domainName)
                            {
                                IDeleteResponse dr = ElsClient.Delete<FaxIndividualEntry>(resultEntry, d => d.Index(ElsBasics.ConfigAliasW));
                                if (dr.Found)
                                {
                                    // Only deletions that Elasticsearch reports as found are
                                    // counted in the audit message.
                                    deleteCounter++;
                                }
                            }
                            Thread.Sleep(100);
                        }
                    }
                    else
                    {
                        // Without a domain filter, every loaded entry is deleted, with a 50 ms
                        // pause after each one.
                        foreach (FaxIndividualEntry resultEntry in resultList)
                        {
                            IDeleteResponse dr = ElsClient.Delete<FaxIndividualEntry>(resultEntry, d => d.Index(ElsBasics.ConfigAliasW));
                            if (dr.Found)
                            {
                                deleteCounter++;
                            }
                            Thread.Sleep(50);
                        }
                    }
                    // AddApiLog's out value is overwritten on the next line, so the caller never
                    // sees it.
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", true, String.Format("DELETE {0} FAXINDIVIDUALS", deleteCounter), Id, out res);
                    res = "ALL FAXINDIVIDUALS DELETED";
                    Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);
                    return true;
                }

                // The read happens before the delete, so an unknown id returns "KEY NOT FOUND"
                // without trying the delete.
                var entry = ElsClient.Get<FaxIndividualEntry>(Id, g => g.Index(ElsBasics.ConfigAliasR)).Source;
                if (entry == null)
                {
                    log.Error("FaxIndividual ID not found!");
                    res = "KEY NOT FOUND";
                    return false;
                }
                else
                {
                    SubscriptionId = entry.SubscriptionId;
                }

                // Found on the delete response separates a real removal from an id that vanished
                // between the read and the delete.
                if (ElsClient.Delete<FaxIndividualEntry>(Id, d => d.Index(ElsBasics.ConfigAliasW)).Found)
                {
                    ApiLogElsFunctions.AddApiLog(SubscriptionId, "DELETE", "SYSTEM", true, "DELETE OK", entry, out res);
                    res = "OK";
                    // The pause comes after the successful delete, so searches made right after
                    // the return, which only see refreshed documents, are likelier to reflect the
                    // removal.
                    Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);
                    return true;
                }
                else
                {
                    log.Info("FaxIndividual not found for deletion!");
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "FaxDomain not found", Id, out res);
                    res = "ID NOT FOUND";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and also written to the audit log as failed deletes before
                // the "NOT READY" status is set.
                log.Error("Delete query error: " + ex.Message);
                ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "EXCEPTION: " + ex.Message, Id, out res);
                res = "NOT READY: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Same as RemoveFaxIndividualById but discards the status message and returns only the
        /// success flag.
        /// </summary>
        public static Boolean RemoveFaxIndividual(string Id, string DomainId)
        {
            return RemoveFaxIndividualById(Id, DomainId, out _);
        }

        /// <summary>
        /// The checks run in this order: normalize or generate the Id, resolve the domain, check
        /// the required fields, normalize values, reject a reused Id, reject a reused user part
        /// plus domain, then index. The method mutates the caller's myData object and returns that
        /// same instance on success.
        /// </summary>
        public static FaxIndividualEntry AddFaxIndividual(string domainId, FaxIndividualEntry myData, out string res)
        {
            try
            {

                // A missing Id gets a new GUID in the hyphenated "D" form. A supplied Id is
                // lowercased and trimmed first.
                if (String.IsNullOrEmpty(myData.Id))
                    myData.Id = Guid.NewGuid().ToString("D");
                else
                {
                    myData.Id = myData.Id.ToLower().Trim();
                    var regex = new Regex("[0-9a-z]");
                    // IsMatch passes when at least one character of the Id is a digit or a
                    // lowercase letter.
                    if (!regex.IsMatch(myData.Id))
                    {
                        log.Error("Id invalid format!");
                        res = "INVALID FAXINDIVIDUAL PARAMETER - WRONG FORMAT";
                        return null;
                    }
                }

                // The domain must resolve by id, and unlike GetFaxIndividualByDomain no fallback
                // to a domain name is tried here.
                FaxDomainEntry faxDomain = FaxDomainElsFunctions.GetFaxDomain(domainId, out res);
                if (faxDomain == null)
                {
                    log.Error("INVALID DomainID, not found!");
                    res = "INVALID DOMAIN ID";
                    return null;
                }

                if (String.IsNullOrEmpty(myData.EmailUserPart) || String.IsNullOrEmpty(myData.SubscriptionId))
                {
                    log.Error("JSON invalid format!");
                    res = "JSON PARAMETER MISSING";
                    return null;
                }

                myData.SubscriptionId = myData.SubscriptionId.ToLower();
                // FaxDomain is always replaced by the resolved domain name, whatever the caller
                // sent. For example, a user part "Sales" under a domain record named "fax.example"
                // is stored as "sales" in "fax.example".
                myData.FaxDomain = faxDomain.Domain;
                myData.EmailUserPart = myData.EmailUserPart.ToLower();

                var ElsClient = ElsBasics.getClient();

                // A Get by Id on the read alias detects Id reuse before the pair check runs.
                var existingEntry = ElsClient.Get<FaxIndividualEntry>(myData.Id, g => g.Index(ElsBasics.ConfigAliasR)).Source;
                if (existingEntry != null)
                {
                    ApiLogElsFunctions.AddApiLog(myData.SubscriptionId, "ADD", "SYSTEM", false, "FAXINDIVIDUAL ID already exists", myData, out res);
                    res = "FAXINDIVIDUAL already exists!";
                    log.Error(res);
                    return null;
                }

                // This is the same user part and domain pair that QueryFaxIndividual looks up, and
                // any hit blocks the add.
                var mySearch = ElsClient.Search<FaxIndividualEntry>(s => s
                    .Index(ElsBasics.ConfigAliasR)
                    .From(0)
                    .Size(2)
                    .Query(q => q.Term(p => p.FaxDomain, myData.FaxDomain) & q.Term(p => p.EmailUserPart, myData.EmailUserPart)));

                if (mySearch == null || mySearch.Documents.Count() > 0)
                {
                    ApiLogElsFunctions.AddApiLog(myData.SubscriptionId, "ADD", "SYSTEM", false, "FaxIndividual already exists", myData, out res);
                    res = "FaxIndividual already exists for subscription: " + mySearch.Documents.First().SubscriptionId;
                    log.Error(res);
                    if (mySearch.ServerError != null)
                    {
                        log.Info(mySearch.ServerError.ToString());
                    }
                    return null;
                }


                // NEST indexes the document under the Id set on myData above.
                var response = ElsClient.Index<FaxIndividualEntry>(myData, i => i.Index(ElsBasics.ConfigAliasW));
                log.Debug("INFO: " + response.ToString());

                // The audit log records whether the document was indexed.
                ApiLogElsFunctions.AddApiLog(myData.SubscriptionId, "ADD", "SYSTEM", response.IsValid, "ADD FaxIndividual", myData, out res);
                if (!response.IsValid)
                {
                    res = "Not OK: " + response.ServerError;
                    return null;
                }

                // The wait lets a search made right after the return find the new entry.
                System.Threading.Thread.Sleep(_DefaultValues.AddRefreshWaitMs);
                res = "OK";
                return myData;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = "NOT READY: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Reads the stored entry and copies selected fields from myData onto it, then indexes the
        /// whole document again under the same Id. Fields other than EmailUserPart, the two limits,
        /// LastChange and ConfigOptions keep their stored values.
        /// </summary>
        public static FaxIndividualEntry UpdateFaxIndividual(string Id, FaxIndividualEntry myData, out string res)
        {
            try
            {
                // res is set at the start because GetFaxIndividual and AddApiLog both overwrite it
                // later.
                res = "";

                if (myData == null || String.IsNullOrEmpty(Id))
                {
                    log.Error("MISSING OR INVALID PARAMETER!");
                    res = "MISSING OBJECT OR PARAMETER";
                    return null;
                }

                // GetFaxIndividual catches its own errors, so a failed read shows up here as a
                // null entry.
                FaxIndividualEntry updateEntry = GetFaxIndividual(Id, out res);

                if (updateEntry == null)
                {
                    res = "FaxIndividualEntry does not exists!";
                    log.Error(res);
                    return null;
                }

                // Lowercased as in AddFaxIndividual, for the exact term lookups.
                if (!String.IsNullOrEmpty(myData.EmailUserPart))
                    updateEntry.EmailUserPart = myData.EmailUserPart.ToLower();
                // A limit of -2 or lower in myData leaves the stored limit unchanged. A value of
                // -1, 0 or any higher number replaces it; for example, DayLimit 0 sets the stored
                // limit to 0.
                if (myData.DayLimit >-2)
                    updateEntry.DayLimit = myData.DayLimit;
                if (myData.MonthLimit > -2)
                    updateEntry.MonthLimit = myData.MonthLimit;

                updateEntry.LastChange = DateTime.Now;

                // A failed config merge is only logged, and the entry is still saved with whatever
                // ConfigOptions hold at that point.
                if (!ConfigurationFunctions.UpdateFaxConfigOptions(updateEntry.ConfigOptions, myData.ConfigOptions))
                {
                    log.Error("Update config properties not working!");
                }

                var ElsClient = ElsBasics.getClient();
                var response = ElsClient.Index<FaxIndividualEntry>(updateEntry, i => i.Index(ElsBasics.ConfigAliasW));
                log.Debug("INFO: " + response.ToString());

                // The audit entry uses the subscription id from myData, not from the stored entry,
                // so it is null or empty when the caller didn't send one.
                ApiLogElsFunctions.AddApiLog(myData.SubscriptionId, "UPDATE", "SYSTEM", response.IsValid, "UPDATE FaxIndividual", updateEntry, out res);
                if (!response.IsValid)
                {
                    res = "Not OK: " + response.ServerError;
                    return null;
                }

                // Unlike AddFaxIndividual, success leaves res with the value from AddApiLog
                // instead of setting "OK".
                System.Threading.Thread.Sleep(_DefaultValues.AddRefreshWaitMs);
                return updateEntry;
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
