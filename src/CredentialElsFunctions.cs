/*
 * Reads, adds, updates and deletes CredentialEntry documents in Elasticsearch through the NEST
 * client returned by ElsBasics.getClient. Reads go through ElsBasics.ConfigAliasR and writes
 * through ElsBasics.ConfigAliasW. After a successful add, update or delete the thread sleeps for a
 * _DefaultValues pause, so that a read through ConfigAliasR right afterwards can see the change.
 * AddCredential and UpdateCredential store SubscriptionId, ApiKey and UserId in lowercase, and
 * lookups with exact Term queries lowercase their input to match. Failures come back as null or
 * false with a status text in the out parameter rather than as exceptions, and writes are recorded
 * with ApiLogElsFunctions.AddApiLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Nest;


namespace ws.velbeto.com.models
{
    public class CredentialElsFunctions
    {

        /// <summary>
        /// Caught exceptions are logged here before the methods return null or false.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(CredentialElsFunctions));

        /// <summary>
        /// Returns every entry from a match-all query, with elsUrls handed to getClient unchanged.
        /// Entries with SecretHashed set have Secret blanked in the returned objects, so stored
        /// hashes are not handed out. Any exception is logged and yields null.
        /// </summary>
        public static List<CredentialEntry> GetAllCredentials(string elsUrls = "")
        {
            try
            {
                ElasticClient client = ElsBasics.getClient(elsUrls);

                // From(0).Size(10000) fetches a single page, so at most 10000 entries come back.
                List<CredentialEntry> existingEntries = client.Search<CredentialEntry>(
                    s => s.Index(ElsBasics.ConfigAliasR)
                          .From(0)
                          .Size(10000)
                          .Query(q => q
                              .MatchAll())).Documents.ToList();

                if (existingEntries != null)
                {
                    log.Debug("Number of all entries: " + existingEntries.Count().ToString());
                    foreach (CredentialEntry credential in existingEntries)
                    {
                        if (credential.SecretHashed) { credential.Secret = ""; }
                    }
                    return existingEntries;
                }
                else
                {
                    log.Debug("Nothing found");
                    return null;
                }
            }
            catch (Exception ex)
            {
                log.Error("GetAllCredentials Exception: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Lists up to 100 entries of one subscription. Null or empty input is rejected before any
        /// client call, and exceptions yield null.
        /// </summary>
        public static List<CredentialEntry> GetCredentialsBySubscription(string subscriptionId)
        {
            if (String.IsNullOrEmpty(subscriptionId))
            {
                log.Error("Missing parameter value!");
                return null;
            }

            try
            {
                ElasticClient client = ElsBasics.getClient();

                // Lowercased because the Term query below matches exactly, and AddCredential and
                // UpdateCredential store SubscriptionId in lowercase.
                subscriptionId = subscriptionId.ToLower();

                List<CredentialEntry> existingEntries = client.Search<CredentialEntry>(
                    s => s.Index(ElsBasics.ConfigAliasR)
                          .From(0)
                          .Size(100)
                          .Query(q => q
                                 .Term(p => p.SubscriptionId, subscriptionId)
                    )).Documents.ToList();

                if (existingEntries != null)
                {
                    log.Debug("Number of all entries: " + existingEntries.Count().ToString());
                    foreach (CredentialEntry credential in existingEntries)
                    {
                        // Blanks hashed secrets the same way GetAllCredentials does.
                        if (credential.SecretHashed) { credential.Secret = ""; }
                    }
                    return existingEntries;
                }
                else
                {
                    log.Debug("Nothing found");
                    return null;
                }
            }
            catch (Exception ex)
            {
                log.Error("ElasticSearchDAL: WriteConfigLog: Exception: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Fetches one document by its document id through ConfigAliasR. Unlike the list and query
        /// methods, it keeps Secret as stored, and UpdateCredential relies on this when it
        /// re-indexes the fetched entry.
        /// </summary>
        public static CredentialEntry GetCredential(string Id)
        {
            if (String.IsNullOrEmpty(Id))
            {
                log.Error("Missing id value!");
                return null;
            }

            try
            {
                ElasticClient client = ElsBasics.getClient();

                CredentialEntry credential = client.Get<CredentialEntry>(g => g.Index(ElsBasics.ConfigAliasR).Id(Id))
                    .Source;
                if (credential != null)
                {
                    log.Debug("Found Credential: " + credential.UserId);
                    return credential;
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
        }

        /// <summary>
        /// Finds an entry by UserId. res carries "QUERY PARAMETER MISSING", "USERID NOT FOUND", "OK
        /// FOUND" or the exception message.
        /// </summary>
        public static CredentialEntry QueryCredentialUser(string userIdQuery, out string res)
        {
            try
            {
                if (String.IsNullOrEmpty(userIdQuery))
                {
                    res = "QUERY PARAMETER MISSING";
                    return null;
                }
                // IDs werden alle in LowerCase ausgeliefert 
                userIdQuery = userIdQuery.ToLower();

                ElasticClient client = ElsBasics.getClient();
                // Size(2) with FirstOrDefault means that if several documents share this UserId,
                // the first hit is returned.
                CredentialEntry credential = client.Search<CredentialEntry>(
                       s => s.Index(ElsBasics.ConfigAliasR)
                             .From(0)
                             .Size(2)
                             .Query(q => q
                                 .Term(p => p.UserId, userIdQuery)
                       )).Documents.FirstOrDefault();

                if (credential == null)
                {
                    log.Error("UserId or ID not found!");
                    res = "USERID NOT FOUND";
                    return null;
                }

                log.Debug("FOUND USER (id): " + credential.Id);
                if (credential.SecretHashed) { credential.Secret = ""; }
                res = "OK FOUND";
                return credential;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Follows the same flow as QueryCredentialUser, but matches the ApiKey field and reports
        /// "KEY NOT FOUND" when nothing matches.
        /// </summary>
        public static CredentialEntry QueryCredentialApiKey(string apiKeyQuery, out string res)
        {
            try
            {
                if (String.IsNullOrEmpty(apiKeyQuery))
                {
                    res = "QUERY PARAMETER MISSING";
                    return null;
                }
                // IDs werden alle in LowerCase ausgeliefert 
                apiKeyQuery = apiKeyQuery.ToLower();

                ElasticClient client = ElsBasics.getClient();
                CredentialEntry credential = client.Search<CredentialEntry>(
                       s => s.Index(ElsBasics.ConfigAliasR)
                             .From(0)
                             .Size(2)
                             .Query(q => q
                                 .Term(p => p.ApiKey, apiKeyQuery)
                       )).Documents.FirstOrDefault();

                if (credential == null)
                {
                    log.Error("ApiKey or ID not found!");
                    res = "KEY NOT FOUND";
                    return null;
                }

                log.Debug("FOUND Key(id): " + credential.Id);
                if (credential.SecretHashed) { credential.Secret = ""; }
                res = "OK FOUND";
                return credential;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Deletes one entry by document id, or every entry when Id is the literal "DELETEALL". The
        /// out text written by each AddApiLog call is replaced by this method's own status: "OK",
        /// "ALL CREDENTIAL DELETED", "KEY NOT FOUND", "ID NOT FOUND" or "GENERAL EXCEPTION".
        /// </summary>
        public static bool RemoveCredentialById(string Id, out string res)
        {
            try
            {
                log.Debug("Remove Credential from ELS");
                string subId = "";

                ElasticClient client = ElsBasics.getClient();

                // The bulk path reads at most 10000 entries, deletes them one request at a time,
                // then writes a single SYSTEM log entry.
                if (Id == "DELETEALL")
                {
                    // ALL 

                    List<CredentialEntry> existingEntries = client.Search<CredentialEntry>(
                        s => s.Index(ElsBasics.ConfigAliasR)
                            .From(0)
                            .Size(10000)
                            .Query(q => q
                                .MatchAll()
                        )).Documents.ToList();

                    foreach (CredentialEntry entry in existingEntries)
                    {
                        client.Delete<CredentialEntry>(entry, d => d.Index(ElsBasics.ConfigAliasW));
                    }
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", true, "DELETE ALL USERID", Id, out res);
                    res = "ALL CREDENTIAL DELETED";

                    // Delete Summary von ELS kommt diese Rückmeldung extrem spät, deshalb warten 
                    System.Threading.Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);

                    return true;
                }


                // Read first so that the entry's SubscriptionId and content can go into the API
                // log after the delete.
                CredentialEntry credential = client.Get<CredentialEntry>(Id, ElsBasics.ConfigAliasR).Source;
                if (credential == null)
                {
                    log.Error("Credential or ID not found!");
                    res = "KEY NOT FOUND";
                    return false;
                }
                subId = credential.SubscriptionId;

                // Found is false when the delete request finds no document, and that case is
                // logged as a failed delete.
                if (client.Delete<CredentialEntry>(Id, d => d.Index(ElsBasics.ConfigAliasW)).Found)
                {
                    ApiLogElsFunctions.AddApiLog(subId, "DELETE", "SYSTEM", true, "DELETE USERID OK", credential, out res);
                    res = "OK";

                    // Delete Summary von ELS kommt diese Rückmeldung extrem spät, deshalb warten 
                    System.Threading.Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);

                    return true;
                }
                else
                {
                    log.Info("Credential not found for deletion!");
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "USERID not found", Id, out res);
                    res = "ID NOT FOUND";
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error("Delete query error: " + ex.Message);
                ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "EXCEPTION: " + ex.Message, Id, out res);
                res = "GENERAL EXCEPTION";
                return false;
            }
        }

        /// <summary>
        /// Validates, normalises and stores a new entry, returning it with generated values filled
        /// in, or null with a reason in res. The steps run in order: default Id, required-field
        /// check, per-type key or secret defaults, lowercasing, optional hashing, duplicate checks,
        /// indexing, logging and the refresh pause.
        /// </summary>
        public static CredentialEntry AddCredential(CredentialEntry ao, out string res)
        {
            try
            {
                // A caller-supplied Id is kept. Otherwise a 36-character hyphenated GUID is used.
                if (String.IsNullOrEmpty(ao.Id))
                {
                    ao.Id = Guid.NewGuid().ToString("D");
                }

                // AuthenticationType must be 0 or more, so the constructor default of -1 is
                // rejected here and callers must choose a type.
                if (String.IsNullOrEmpty(ao.SubscriptionId)
                    | (ao.AuthenticationType < 0))
                {
                    log.Error("JSON invalid format!");
                    res = "JSON PARAMETER MISSING";
                    return null;
                }

                // Type 1 needs a UserId, and a missing Secret gets a 32-character GUID in "N"
                // format.
                if (ao.AuthenticationType == 1)
                {
                    Regex textCheck = new Regex("[0-9a-z]"); // Regular expression to check for valid characters
                    // IF User AND Password 
                    if (String.IsNullOrEmpty(ao.UserId) || !textCheck.IsMatch(ao.UserId))
                    {
                        log.Error("UserId invalid format!");
                        res = "INVALID UserId PARAMETER - WRONG FORMAT";
                        return null;
                    }

                    if (String.IsNullOrEmpty(ao.Secret))
                    {
                        ao.Secret = Guid.NewGuid().ToString("N");
                    }
                }
                else if (ao.AuthenticationType == 0)
                {
                    // Type 0 with no ApiKey gets a generated 32-hex-digit key, and a supplied key
                    // goes through the format check.
                    if (String.IsNullOrEmpty(ao.ApiKey))
                    {
                        ao.ApiKey = Guid.NewGuid().ToString("N").ToLower();
                    }
                    else
                    {
                        Regex textCheck = new Regex("[0-9a-z]"); // Regular expression to check for valid characters
                        if (!textCheck.IsMatch(ao.ApiKey))
                        {
                            log.Error("ApiKey invalid format!");
                            res = "INVALID APIKEY PARAMETER - WRONG FORMAT";
                            return null;
                        }
                    }
                }

                // Lowercased after validation so that the query methods, which lowercase their
                // input, find these values with Term queries.
                if (ao.SubscriptionId != null) { ao.SubscriptionId = ao.SubscriptionId.ToLower(); }
                if (ao.ApiKey != null) { ao.ApiKey = ao.ApiKey.ToLower(); }
                if (ao.UserId != null) { ao.UserId = ao.UserId.ToLower(); }

                // Hashing runs after any Secret was generated. With SecretHashed set, the stored
                // and returned Secret is therefore the output of WsEncryption.hashSha256string,
                // not the plain value.
                if (ao.SecretHashed)
                {
                    ao.Secret = ioClasses.WsEncryption.hashSha256string(ao.Secret);
                }

                ElasticClient client = ElsBasics.getClient();
                // Rejects an Id that is already present, which matters when the caller supplied
                // its own Id.
                CredentialEntry existingEntry = client.Get<CredentialEntry>(ao.Id, ElsBasics.ConfigAliasR).Source;
                if (existingEntry != null)
                {
                    ApiLogElsFunctions.AddApiLog(ao.SubscriptionId, "ADD", "SYSTEM", false, "ID already exists", ao, out res);
                    res = "Credential userID already exists!";
                    log.Error(res);
                    return null;
                }

                // Uniqueness is per ServiceType. For example, UserId "u1" may exist once for
                // ServiceType 0 and once for 1, but a second add with the same pair is refused.
                if (ao.AuthenticationType == 1)
                {
                    var searchQResults = client.Search<CredentialEntry>(s => s
                        .Index(ElsBasics.ConfigAliasR)
                        .From(0)
                        .Size(2)
                        .Query(q => q
                            .Term(p => p.UserId, ao.UserId) && q
                            .Term(p => p.ServiceType, ao.ServiceType)));

                    // Total counts all matches, not only the two requested hits, so any existing
                    // match blocks the add.
                    if (searchQResults.Total > 0)
                    {
                        ApiLogElsFunctions.AddApiLog(ao.SubscriptionId, "ADD", "SYSTEM", false, "Credential ID for USERID already exists", ao, out res);
                        res = "Credential ID already exists!";
                        log.Error(res);
                        if (searchQResults.ServerError != null)
                        { log.Info(searchQResults.ServerError.ToString()); }
                        return null;
                    }
                }
                else
                {

                    // Any AuthenticationType other than 1 is checked by ApiKey together with
                    // ServiceType.
                    var searchQResults = client.Search<CredentialEntry>(s => s
                        .Index(ElsBasics.ConfigAliasR)
                        .From(0)
                        .Size(2)
                        .Query(q => q
                            .Term(p => p.ApiKey, ao.ApiKey) && q
                            .Term(p => p.ServiceType, ao.ServiceType)));

                    if (searchQResults.Total > 0)
                    {
                        ApiLogElsFunctions.AddApiLog(ao.SubscriptionId, "ADD", "SYSTEM", false, "ApiKey for this ServiceID already exists", ao, out res);
                        res = "ApiKey for this ServiceID already exists!";
                        log.Error(res);
                        if (searchQResults.ServerError != null)
                        { log.Info(searchQResults.ServerError.ToString()); }
                        return null;
                    }
                }

                // Stores ao through ConfigAliasW, keyed by its Id.
                var response = client.Index(ao, i => i.Index(ElsBasics.ConfigAliasW));
                log.Debug("INFO: " + response);

                // The attempt is logged whether it succeeded or not, and the log call's out text
                // is then overwritten with this method's result.
                ApiLogElsFunctions.AddApiLog(ao.SubscriptionId, "ADD", "SYSTEM", response.IsValid, "ADD CREDENTIAL", ao, out res);
                if (!response.IsValid)
                {
                    res = "Not OK: " + response.ServerError;
                    return null;
                }
                res = "OK";

                // NewEntries sind erst nach ELS Refresh verfügbar 
                System.Threading.Thread.Sleep(_DefaultValues.AddRefreshWaitMs);
                // Returns the normalised object, including any generated Id, ApiKey or Secret, so
                // the caller learns those values.
                return ao;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Merges the set fields of ao into the stored entry with the given Id and re-indexes it.
        /// These values mean "keep": null for strings, -1 for AuthenticationType, and -2 or less
        /// for the limits and types. For example, a patch built with the default constructor keeps
        /// AuthenticationType (-1) and MonthLimit (-2) but sets DayLimit, CredentialType and
        /// ServiceType to 0.
        /// </summary>
        public static CredentialEntry UpdateCredential(string Id, CredentialEntry ao, out string res)
        {
            try
            {
                res = "";
                if ((ao == null) || String.IsNullOrEmpty(Id))
                {
                    log.Error("MISSING OR INVALID PARAMETER!");
                    res = "MISSING OBJECT OR PARAMETER";
                    return null;
                }

                // GetCredential keeps Secret as stored, so an untouched secret or hash survives
                // the re-index below.
                CredentialEntry existingEntry = GetCredential(Id);
                if (existingEntry == null)
                {
                    res = "CredentialEntry does not exists!";
                    log.Error(res);
                    return null;
                }

                if (ao.AuthenticationType != -1) { existingEntry.AuthenticationType = ao.AuthenticationType; }
                // lowercased and hashed as in AddCredential
                if (ao.ApiKey != null) { existingEntry.ApiKey = ao.ApiKey.ToLower(); }
                if (ao.UserId != null) { existingEntry.UserId = ao.UserId.ToLower(); }
                if (ao.Secret != null)
                {
                    // The patch's SecretHashed decides both whether the new secret is hashed and
                    // the flag stored with it.
                    existingEntry.Secret = ao.SecretHashed ? ioClasses.WsEncryption.hashSha256string(ao.Secret) : ao.Secret;
                    existingEntry.SecretHashed = ao.SecretHashed;
                }
                if (ao.ChargeTo != null) { existingEntry.ChargeTo = ao.ChargeTo; }
                if (ao.Name != null) { existingEntry.Name = ao.Name; }
                if (ao.SubscriptionId != null) { existingEntry.SubscriptionId = ao.SubscriptionId.ToLower(); }

                if (ao.DayLimit > -2) { existingEntry.DayLimit = ao.DayLimit; }
                if (ao.MonthLimit > -2) { existingEntry.MonthLimit = ao.MonthLimit; }
                if (ao.CredentialType > -2) { existingEntry.CredentialType = ao.CredentialType; }
                if (ao.ServiceType > -2) { existingEntry.ServiceType = ao.ServiceType; }

                // A false return is only logged, and the other changes are still saved.
                if (!ConfigurationFunctions.UpdateDlrConfigOptions(existingEntry.ConfigOptions, ao.ConfigOptions))
                {
                    log.Error("Update config properties not working!");
                }

                existingEntry.LastChange = DateTime.Now;

                ElasticClient client = ElsBasics.getClient();

                var response = client.Index(existingEntry, i => i.Index(ElsBasics.ConfigAliasW));
                log.Debug("INFO: " + response);

                // Logged under subscription "SYSTEM" rather than the entry's SubscriptionId.
                ApiLogElsFunctions.AddApiLog("SYSTEM", "UPDATE", "SYSTEM", response.IsValid, "UPDATE Contact", existingEntry, out res);
                if (!response.IsValid)
                {
                    res = "Not OK: " + response.ServerError;
                    return null;
                }

                // Uses the same refresh pause as AddCredential. On success res keeps whatever
                // AddApiLog set.
                System.Threading.Thread.Sleep(_DefaultValues.AddRefreshWaitMs);
                return existingEntry;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                return null;
            }
        }

    }


}
