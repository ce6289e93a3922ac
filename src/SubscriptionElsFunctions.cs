/*
 * Creates, reads, updates and deletes SubscriptionEntry documents in Elasticsearch. Reads go
 * through ConfigAliasR and writes through ConfigAliasW. Add, update and delete record their
 * outcome through ApiLogElsFunctions.AddApiLog. Each of them then overwrites the res value that
 * call set, except on a successful update. Lookups return null for missing input, a missing
 * document or an exception, and write the cause to the log. UpdateSubscription builds on
 * GetSubscription: it reads the stored document, merges in the non-null fields and writes the
 * whole document back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;
using Nest;

namespace ws.velbeto.com.models
{
    /// <summary>
    /// Note:
    /// - Alias Read combines all ipindex indices (rotation) - WRITE ONLY LATEST INDEX
    /// - To Query for a specific company, a filter have to applied
    /// </summary>
    public class SubscriptionElsFunctions
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SubscriptionElsFunctions));
        private static bool isDebug = true;

        /// <summary>
        /// SubscriptionEntry: Get all entries
        /// </summary>
        /// <param name="elsUrls"></param>
        /// <returns></returns>
        public static List<SubscriptionEntry> GetAllSubscriptions(string elsUrls = "")
        {
            try
            {

                //Get all entries
                var response = ElsBasics.getClient(elsUrls)
                    .Search<SubscriptionEntry>(s => s
                    .Index(ElsBasics.ConfigAliasR)
                    .From(0)
                    .Size(10000)
                    .Query(q => q
                        .MatchAll()
                    ));
                var found = response.Documents.ToList();

                if (found != null)
                {
                    log.Debug("Number of all entries: " + found.Count().ToString());
                    return found;
                }
                else
                {
                    log.Debug("Nothing found");
                    return null;
                }
            }
            catch (Exception ex)
            {
                log.Error("SubscriptionEntry Exception: " + ex.Message);
                return null;
            }
        } // GetAllSubscriptions

        /// <summary>
        /// SubscriptionEntry: Get entries witd specific loginId
        /// </summary>
        /// <param name="elsUrls"></param>
        /// <returns></returns>
        public static List<SubscriptionEntry> GetSubscriptionsByLoginId(string loginId, string elsUrls = "")
        {

            // An empty or null loginId returns null before any query is sent.
            if (string.IsNullOrEmpty(loginId))
            {
                log.Error("Missing id value!");
                return null;
            }

            try
            {

                //Get all entries
                var response = ElsBasics.getClient(elsUrls)
                    .Search<SubscriptionEntry>(s => s
                    .Index(ElsBasics.ConfigAliasR)
                    .From(0)
                    .Size(10000)
                    .Query(q => q
                        .MatchAll()
                    ));
                var allEntries = response.Documents.ToList();

                var found = new List<SubscriptionEntry>();

                if (allEntries != null)
                {
                    foreach (var subscriptionEntry in allEntries)
                    {
                        // Because of the else-if, a subscription that lists the login in both
                        // AdminLoginIds and ReadonlyLoginIds is added only once.
                        if (subscriptionEntry.AdminLoginIds != null && subscriptionEntry.AdminLoginIds.Contains(loginId))
                        {
                            found.Add(subscriptionEntry);
                        }
                        else if (subscriptionEntry.ReadonlyLoginIds != null && subscriptionEntry.ReadonlyLoginIds.Contains(loginId))
                        {
                            found.Add(subscriptionEntry);
                        }
                    }

                    log.Debug("Number of entries: " + found.Count().ToString());
                    return found;
                }
                else
                {
                    log.Debug("Nothing found");
                    return null;
                }
            }
            catch (Exception ex)
            {
                log.Error("SubscriptionEntry Exception: " + ex.Message);
                return null;
            }
        } // GetSubscriptionsByLoginId

        /// <summary>
        /// SubscriptionEntry: Get entry
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static SubscriptionEntry GetSubscription(string Id)
        {

            if (string.IsNullOrEmpty(Id))
            {
                log.Error("Missing id value!");
                return null;
            }

            try
            {
                var entry = ElsBasics.getClient("")
                    .Get<SubscriptionEntry>(g => g
                    .Index(ElsBasics.ConfigAliasR)
                    .Id(Id)
                    ).Source;

                if (entry != null)
                {
                    log.Debug("Found SubscriptionEntry: " + entry.DisplayName);
                    return entry;
                }
                else
                {
                    log.Debug("Nothing found");
                    return null;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                return null;
            }
        } // GetSubscription

        /// <summary>
        /// SubscriptionEntry: IsSubscription with named subscriptionId
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        public static SubscriptionEntry QuerySubscriptionEntry(string subscriptionId, out string res)
        {
            try
            {

                if (string.IsNullOrEmpty(subscriptionId))
                {
                    res = "QUERY PARAMETER MISSING";
                    return null;
                }
                subscriptionId = subscriptionId.ToLower();

                // -- check if key ID already exists
                var entry = ElsBasics.getClient("")
                            .Search<SubscriptionEntry>(s => s
                                    .Index(ElsBasics.ConfigAliasR)
                                    .From(0)
                                    .Size(2)
                                    .Query(q => q
                                            .Term(p => p.Id, subscriptionId)
                                            )
                                        )
                                    .Documents.FirstOrDefault();

                if (entry == null)
                {
                    log.Error("subscriptionId not found!");
                    res = "KEY NOT FOUND";
                    return null;
                }

                log.Debug("FOUND KEY: " + entry.Id);
                res = "OK FOUND";
                return entry;

            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                return null;
            }
        } // QuerySubscriptionEntry

        /// <summary>
        /// SubscriptionEntry: Remove subscription
        /// </summary>
        /// <param name="Id"></param>
        public static bool RemoveSubscriptionById(string Id, out string res)
        {

            try
            {
                log.Debug("Remove SubscriptionEntry from ELS");

                // optional subscriptionId
                var subscriptionId = "";

                var client = ElsBasics.getClient("");

                // Special function: Delete all entries
                if (Id == "DELETEALL")
                {

                    // Deletes whatever the first 10000 match-all hits return, one Delete call per
                    // document, and does not inspect the delete responses.
                    var searchResponse = client.Search<SubscriptionEntry>(s => s
                    .Index(ElsBasics.ConfigAliasR)
                    .From(0)
                    .Size(10000)
                    .Query(q => q
                        .MatchAll()
                    ));
                    var allEntries = searchResponse.Documents.ToList();

                    foreach (var subscription in allEntries)
                    {
                        // Delete single entry
                        client.Delete<SubscriptionEntry>(subscription, d => d
                            .Index(ElsBasics.ConfigAliasW));
                    }

                    // The bulk delete is logged under the subscription id "SYSTEM", with the
                    // literal "DELETEALL" as content. res is then replaced by the method's own
                    // message.
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", true, "DELETE ALL SUBSCRIPTIONS", Id, out res);
                    res = "ALL SUBSCRIPTION DELETED";

                    // Blocks the calling thread for DeleteRefreshWaitMs before returning. A search
                    // issued right afterwards is then less likely to still show deleted documents,
                    // because Elasticsearch searches only see changes after an index refresh.
                    System.Threading.Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);
                    return true;
                }

                // check if SubscriptionEntry ID exists for deletion
                var entry = client.Get<SubscriptionEntry>(Id, ElsBasics.ConfigAliasR).Source;
                if (entry == null)
                {
                    log.Error("SubscriptionId not found!");
                    res = "KEY NOT FOUND";
                    return false;
                }
                // The log entry is written under the stored document's Id, which AddSubscription
                // keeps in lower case.
                subscriptionId = entry.Id;

                // Delete document
                var deleteResponse = client.Delete<SubscriptionEntry>(Id, d => d
                            .Index(ElsBasics.ConfigAliasW));

                // Found is false when the document disappeared between the Get and the Delete.
                // That failure is logged under "SYSTEM" with the requested Id.
                if (deleteResponse.Found)
                {
                    ApiLogElsFunctions.AddApiLog(subscriptionId, "DELETE", "SYSTEM", true, "DELETE OK", entry, out res);
                    res = "OK";
                    System.Threading.Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);
                    return true;
                }
                else
                {
                    log.Info("SubscriptionId not found for deletion!");
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "SUBSCRIPTION not found", Id, out res);
                    res = "ID NOT FOUND";
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error("Delete query error: " + ex.Message);
                // AddApiLog catches its own exceptions, so logging from inside this catch does not
                // throw again.
                ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "EXCEPTION: " + ex.Message, Id, out res);
                res = "GENERAL EXCEPTION";
                return false;
            }
        } // RemoveSubscriptionById


        /// <summary>
        /// Add SubscriptionEntry
        /// </summary>
        /// <param name="entry"></param>
        public static SubscriptionEntry AddSubscription(SubscriptionEntry entry, out string res)
        {

            try
            {

                // check if key ID already exists
                if (String.IsNullOrEmpty(entry.Id))
                {
                    // generate unique id
                    entry.Id = System.Guid.NewGuid().ToString("D").ToLower();
                }
                else
                {
                    // verify the format of entry.Id

                    Regex regex = new Regex(@"[0-9a-z]", RegexOptions.None);

                    if (!regex.IsMatch(entry.Id))
                    {
                        log.Error("SubscriptionId invalid format!");
                        res = "INVALID APIKEY PARAMETER - WRONG FORMAT";
                        return null;
                    }

                }
                entry.Id = entry.Id.ToLower();

                // Replace unknown enum value with DB Value!

                if (entry.PlanType == -2)
                {
                    // -2 is the constructor's "not set" value, and it is stored as plan type 0.
                    entry.PlanType = 0;
                }

                var client = ElsBasics.getClient("");

                // Duplicate check: a term query on the already lowercased Id, so "ABC" and "abc"
                // count as the same subscription.
                var existing = client.Search<SubscriptionEntry>(s => s
                        .Index(ElsBasics.ConfigAliasR)
                        .From(0)
                        .Size(2)
                        .Query(q => q
                            .Term(p => p.Id, entry.Id)
                            )
                        )
                        ;

                // The duplicate check and the later index write are separate calls, so two
                // concurrent adds with one id can both pass. A failed check refuses the add.
                if (!existing.IsValid || existing.Total > 0)
                {
                    // The refusal is logged as a failed ADD under the requested Id. res is then
                    // replaced with the method's own message.
                    ApiLogElsFunctions.AddApiLog(entry.Id, "ADD", "SYSTEM", false, "SubscriptionId already exists", entry, out res);

                    res = "Subscription or ID already exists!";
                    log.Error(res);
                    // ServerError exists only when the cluster answered with an error, for example
                    // when the alias is missing. A plain duplicate leaves it null.
                    if (existing.ServerError != null)
                        log.Info(existing.ServerError.ToString());
                    return null;
                }

                // write document
                var response = client.Index<SubscriptionEntry>(entry, i => i
                            .Index(ElsBasics.ConfigAliasW));

                log.Debug("INFO: " + response.ToString());

                // Create log entry
                ApiLogElsFunctions.AddApiLog(entry.Id, "ADD", "SYSTEM", response.IsValid, "ADD new Subscription", entry, out res);
                // The log entry above records response.IsValid as its state, so a failed write is
                // logged as ERROR before null is returned.
                if (!response.IsValid)
                {
                    res = "Not OK: " + response.ServerError;
                    return null;
                }

                // return 
                res = "OK";
                // The caller gets the same object it passed in, now carrying the generated or
                // lowercased Id and the PlanType substitution.
                return entry;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                return null;
            }
        } // AddSubscription

        /// <summary>
        /// SubscriptionEntry: Update data with group
        ///     - Find id, replace all values with new ones
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        public static SubscriptionEntry UpdateSubscription(string Id, SubscriptionEntry entry, out string res)
        {
            try
            {
                // On success res is not reset again, so it holds whatever AddApiLog returned,
                // normally "OK".
                res = "";
                if (entry == null || String.IsNullOrEmpty(Id))
                {
                    log.Error("MISSING OR INVALID PARAMETER!");
                    res = "MISSING OBJECT OR PARAMETER";
                    return null;
                }

                // get original subscription
                var dbEntry = GetSubscription(Id);

                if (dbEntry == null)
                {
                    res = "Subscription does not exists!";
                    log.Error(res);
                    return null;
                }

                if (entry.AdminContactId != null)
                {
                    dbEntry.AdminContactId = entry.AdminContactId;
                }

                if (entry.AdminLoginIds != null)
                {
                    dbEntry.AdminLoginIds = entry.AdminLoginIds;
                }

                if (entry.ReadonlyLoginIds != null)
                {
                    dbEntry.ReadonlyLoginIds = entry.ReadonlyLoginIds;
                }

                if (entry.BillingContactId != null)
                {
                    dbEntry.BillingContactId = entry.BillingContactId;
                }

                if (entry.CustomerRemark != null)
                {
                    dbEntry.CustomerRemark = entry.CustomerRemark;
                }

                if (entry.DisplayName != null)
                {
                    dbEntry.DisplayName = entry.DisplayName;
                }

                // Set only if value is greater than -2
                if (entry.State > -2)
                {
                    // -2, the constructor default, means "keep the stored state". -1 and higher
                    // are copied, so -1 overwrites and -2 does not.
                    dbEntry.State = entry.State;
                }

                // Add only specific values PlanTypes -> > -2 & < 3
                if (entry.PlanType > -2 & entry.PlanType < 3)
                {
                    dbEntry.PlanType = entry.PlanType;
                }

                // Update time
                dbEntry.LastChange = System.DateTime.Now;

                // Write document
                var response = ElsBasics.getClient("").Index<SubscriptionEntry>(dbEntry, i => i
                            .Index(ElsBasics.ConfigAliasW));

                log.Debug("INFO: " + response.ToString());

                // Create log entry
                ApiLogElsFunctions.AddApiLog(Id, "UPDATE", "SYSTEM", response.IsValid, "UPDATE Contact", dbEntry, out res);
                // The update is logged with the write outcome as its state before the result is
                // returned. An invalid write returns null with the server error in res.
                if (!response.IsValid)
                {
                    res = "Not OK: " + response.ServerError;
                    return null;
                }


                // return updated subscription
                return dbEntry;


            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                return null;
            }
        } // UpdateSubscription
    }
}
