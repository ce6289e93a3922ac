/*
 * Stores and looks up login records of type LoginEntry in an Elasticsearch index through NEST.
 * Reads go through ElsBasics.ConfigAliasR and writes through ElsBasics.ConfigAliasW. AddLogin and
 * UpdateLogin normalize a record before writing it: for Type 1 the login name is trimmed,
 * lowercased and passed through crypto.hashForElsString, and passwords go through
 * crypto.EncryptString with PassPhraseEncryption. SearchLogin and CheckLogin apply the same
 * transforms to a query before an exact term match, so both sides must stay in step. Lookups
 * return null for missing input, no match or an exception, which they log; adds, updates and
 * deletes also write an audit record through ApiLogElsFunctions.AddApiLog and report a status text
 * in an out string.
 */
using log4net;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ws.velbeto.com.models
{
    public class LoginElsFunctions
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LoginElsFunctions));
        private static bool isDebug = true;

        /// <summary>
        /// Passphrase handed to both crypto.EncryptString and crypto.DecryptString. A stored
        /// password can only be read back, or matched in CheckLogin, with the same value used when
        /// AddLogin or UpdateLogin wrote it.
        /// </summary>
        private const string PassPhraseEncryption = "PASSPHRASE_PLACEHOLDER";

        // Local access functions

        public string decrypePasword(string encPw)
        {
            // This is an instance method, unlike every other method here. Null or empty input
            // returns null without calling crypto.DecryptString.
            if (!string.IsNullOrEmpty(encPw))
            {
                return crypto.DecryptString(encPw, PassPhraseEncryption);
            }
            return null;
        }

        /// <summary>
        /// elsUrls is handed to ElsBasics.getClient. Every other method in this class passes an
        /// empty string instead.
        /// </summary>
        public static List<LoginEntry> GetAllLogins(string elsUrls = "")
        {
            try
            {
                // Match-all search capped at 10000 hits, which is the Elasticsearch default result
                // window, so a larger index returns only the first 10000 documents.
                List<LoginEntry> entries = ElsBasics.getClient(elsUrls).Search<LoginEntry>(s =>
                            s.Index(ElsBasics.ConfigAliasR)
                                .From(0)
                                .Size(10000)
                                .Query(q =>
                                            q.MatchAll()
                                        )
                                ).Documents.ToList();

                // ToList never yields null, so no match gives an empty list here. A failed call
                // throws and ends in the catch block, which returns null instead.
                if (entries != null)
                {
                    log.Debug("Number of all entries: " + entries.Count().ToString());

                    // remove all passwords
                    foreach (LoginEntry entry in entries) entry.Password = null;

                    // Passwords are cleared only on the returned objects; the stored documents
                    // keep theirs.
                    return entries;
                }

                log.Debug("Nothing found");
                return null;
            }
            catch (Exception ex)
            {
                log.Error("LoginEntry Exception: " + ex.Message);
                return null;
            }
        }
        public static LoginEntry GetLoginById(string Id)
        {
            if (string.IsNullOrEmpty(Id))
            {
                log.Error("Missing id value!");
                return null;
            }

            try
            {
                // Reads one document by its Elasticsearch id. Source is null when the id does not
                // exist, which leads to the "Nothing found" branch.
                LoginEntry singleResult = ElsBasics.getClient("").Get<LoginEntry>(g => 
                                                g.Index(ElsBasics.ConfigAliasR).Id(Id)).Source;

                if (singleResult != null)
                {
                    log.Debug("Found LoginEntry: " + singleResult.Login);
                    // The password is cleared before the entry is returned, as in GetAllLogins.
                    singleResult.Password = null;
                    return singleResult;
                }

                log.Debug("Nothing found");
                return null;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                return null;
            }
        }

        public static LoginEntry GetLoginByIndividualId(string IndividualId)
        {
            if (string.IsNullOrEmpty(IndividualId))
            {
                log.Error("Missing LinkIndividual value!");
                return null;
            }

            try
            {
                // Lowercased and trimmed to match how AddLogin and UpdateLogin store IndividualId,
                // because a term query compares exact values. For example, " AB12 " is searched as
                // "ab12".
                IndividualId = IndividualId.ToLower().Trim();

                // Up to 5 hits are fetched but only the first is returned, so when several records
                // share the value the choice depends on hit order. Unlike GetLoginById, the
                // Password field is left on the result.
                LoginEntry singleResult = ElsBasics.getClient("").Search<LoginEntry>(s =>
                            s.Index(ElsBasics.ConfigAliasR)
                                .From(0)
                                .Size(5)
                                .Query(q =>
                                        q.Term( p => p.IndividualId, IndividualId)
                                        )
                                ).Documents.FirstOrDefault();

                if (singleResult != null)
                {
                    log.Debug("Found entry: " + singleResult.Login);
                    return singleResult;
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

        public static LoginEntry GetLoginByProviderId(string extProviderId)
        {
            if (string.IsNullOrEmpty(extProviderId))
            {
                log.Error("Invalid parameter value!");
                return null;
            }

            try
            {
                // No normalization here: AddLogin and UpdateLogin store ExtProviderId as given, so
                // the term must match exactly, including case.
                LoginEntry singleResult = ElsBasics.getClient("").Search<LoginEntry>(s =>
                            s.Index(ElsBasics.ConfigAliasR)
                                .From(0)
                                .Size(5)
                                .Query(q =>
                                        q.Term(p => p.ExtProviderId, extProviderId)
                                        )
                                ).Documents.FirstOrDefault();

                if (singleResult != null)
                {
                    log.Debug("Found entry: " + singleResult.Login);
                    return singleResult;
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

        public static LoginEntry GetLoginByIdToken(string idToken)
        {
            if (string.IsNullOrEmpty(idToken))
            {
                log.Error("Invalid parameter value!");
                return null;
            }

            try
            {
                // Same first-hit rule as the other single lookups. UpdateLogin overwrites
                // ExtIdToken whenever a new value arrives, so only the latest token can be found.
                LoginEntry singleResult = ElsBasics.getClient("").Search<LoginEntry>(s =>
                            s.Index(ElsBasics.ConfigAliasR)
                                .From(0)
                                .Size(5)
                                .Query(q =>
                                        q.Term(p => p.ExtIdToken, idToken)
                                        )
                                ).Documents.FirstOrDefault();

                if (singleResult != null)
                {
                    log.Debug("Found entry: " + singleResult.Login);
                    return singleResult;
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
        public static LoginEntry GetLoginByAccessToken(string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                log.Error("Invalid parameter value!");
                return null;
            }

            try
            {
                // Exact term match on ExtAccessToken, which UpdateLogin replaces whenever a new
                // value is sent. The Password field is left on the result.
                LoginEntry singleResult = ElsBasics.getClient("").Search<LoginEntry>(s =>
                            s.Index(ElsBasics.ConfigAliasR)
                                .From(0)
                                .Size(5)
                                .Query(q =>
                                        q.Term(p => p.ExtAccessToken, accessToken)
                                        )
                                ).Documents.FirstOrDefault();

                if (singleResult != null)
                {
                    log.Debug("Found entry: " + singleResult.Login);
                    return singleResult;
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

        public static List<LoginEntry> SearchLoginByType(int type)
        {
            // Negative types are rejected, so Type -1, which AddLogin accepts, cannot be listed
            // through this method.
            if (type < 0)
            {
                log.Error("Invalid parameter value!");
                return null;
            }

            try
            {
                // Same 10000-hit cap as GetAllLogins. Passwords are not cleared in this result.
                List<LoginEntry> entries = ElsBasics.getClient("").Search<LoginEntry>(s =>
                            s.Index(ElsBasics.ConfigAliasR)
                                .From(0)
                                .Size(10000)
                                .Query(q =>
                                            q.Term(p => p.Type, type)
                                        )
                                ).Documents.ToList();

                if (entries != null)
                {
                    log.Debug("Number of all entries: " + entries.Count().ToString());
                    return entries;
                }

                log.Debug("Nothing found");
                return null;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Finds the entry whose stored Login equals the hash of the normalized query and returns
        /// it with its password cleared. res is "QUERY PARAMETER MISSING", "LOGIN NOT FOUND", "OK
        /// FOUND" or an exception message.
        /// </summary>
        public static LoginEntry SearchLogin(string LoginQuery, out string res)
        {
            try
            {
                // 1 - validate parameters
                if (string.IsNullOrEmpty(LoginQuery))
                {
                    res = "QUERY PARAMETER MISSING";
                    return null;
                }

                // Uses the same trim, lowercase and hash steps that AddLogin applies for Type 1;
                // for example, " Alice " becomes the hash of "alice". Type 0 logins are stored
                // unhashed, so this query does not match them.
                string loginHash = crypto.hashForElsString(LoginQuery.Trim().ToLower());

                // Size 2 is enough because only the first hit is used.
                LoginEntry entry = ElsBasics.getClient("").Search<LoginEntry>(s =>
                            s.Index(ElsBasics.ConfigAliasR)
                                .From(0)
                                .Size(2)
                                .Query(q =>
                                        q.Term(p => p.Login, loginHash)
                                        )
                                ).Documents.FirstOrDefault();

                if (entry == null)
                {
                    log.Error("Login not found!");
                    res = "LOGIN NOT FOUND";
                    return null;
                }

                entry.Password = null;

                log.Debug("FOUND Login: " + entry.Id);
                res = "OK FOUND";
                return entry;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Both terms must match in one query, since &amp; combines them as a bool must. An unknown
        /// login and a wrong password therefore both give "LOGIN NOT FOUND".
        /// </summary>
        public static LoginEntry CheckLogin(string LoginQuery, string PasswordQuery, out string res)
        {
            string loginHash;
            try
            {
                // 1 - validate parameters
                if (string.IsNullOrEmpty(LoginQuery))
                {
                    res = "QUERY PARAMETER MISSING";
                    return null;
                }

                loginHash = crypto.hashForElsString(LoginQuery.Trim().ToLower());

                // The stored password is compared exactly, not decrypted. The match therefore
                // depends on crypto.EncryptString giving the same output for the same input and
                // passphrase as when the record was written.
                LoginEntry entry = ElsBasics.getClient("").Search<LoginEntry>(s =>
                            s.Index(ElsBasics.ConfigAliasR)
                                .From(0)
                                .Size(2)
                                .Query(q =>
                                        q.Term(p => p.Login, loginHash) &
                                        q.Term(p => p.Password, crypto.EncryptString(PasswordQuery, PassPhraseEncryption))
                                        )
                                ).Documents.FirstOrDefault();

                if (entry == null)
                {
                    log.Error("Login not found!");
                    res = "LOGIN NOT FOUND";
                    return null;
                }

                // Unlike SearchLogin, the returned entry keeps its stored Password value.
                log.Debug("FOUND Number of existing first/lastname matches: " + entry.Id);
                res = "OK FOUND";
                return entry;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                return null;
            }
        }

        public static bool RemoveLoginById(string Id, out string res)
        {
            try
            {
                log.Debug("Remove Login from ELS");
                string callerApp = "";

                // One client instance serves both the read through ConfigAliasR and the delete
                // through ConfigAliasW.
                ElasticClient client = ElsBasics.getClient("");

                // The Id "DELETEALL" is a reserved value. It deletes every document returned by a
                // match-all search, up to 10000, with one delete call each.
                if (Id == "DELETEALL") // this is for testing only!!
                {
                    foreach (var item in client.Search<LoginEntry>(s => s.Index(ElsBasics.ConfigAliasR)
                                            .From(0).Size(10000).Query(q => q.MatchAll())).Documents.ToList())
                    {
                        client.Delete<LoginEntry>(item, d => d.Index(ElsBasics.ConfigAliasW));
                    }
                    // AddApiLog sets res through its out parameter; the next line replaces that
                    // value.
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", true, "DELETE ALL LoginS", Id, out res);
                    res = "ALL LoginS DELETED";
                    // Waits _DefaultValues.DeleteRefreshWaitMs before returning. Elasticsearch
                    // shows deletes to searches only after a refresh, so a search made right away
                    // could still see the removed documents.
                    System.Threading.Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);
                    return true;
                }

                // read entry
                LoginEntry entry = client.Get<LoginEntry>(Id, ElsBasics.ConfigAliasR).Source;

                if (entry == null)
                {
                    log.Error("Login ID not found!");
                    res = "KEY NOT FOUND";
                    return false;
                }

                // Found is false when the document is gone by the time of the delete, for example
                // if it was removed after the read; this leads to "ID NOT FOUND".
                if (client.Delete<LoginEntry>(Id, d => d.Index(ElsBasics.ConfigAliasW)).Found)
                {
                    // Here callerApp, an empty string, goes in the first AddApiLog argument, where
                    // the other branches pass "SYSTEM".
                    ApiLogElsFunctions.AddApiLog(callerApp, "DELETE", "SYSTEM", true, "DELETE OK", entry, out res);
                    res = "OK";
                    System.Threading.Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);
                    return true;
                }
                else
                {
                    log.Info("Login not found for deletion!");
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "Login not found", Id, out res);
                    res = "ID NOT FOUND";
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error("Delete query error: " + ex.Message);
                // Exceptions are also audited, with success set to false. res then ends as
                // "GENERAL EXCEPTION" rather than the exception message.
                ApiLogElsFunctions.AddApiLog("SYSTEM", "DELETE", "SYSTEM", false, "EXCEPTION: " + ex.Message, Id, out res);
                res = "GENERAL EXCEPTION";
                return false;
            }
        }

        /// <summary>
        /// Same as RemoveLoginById with the status text discarded, so the reserved "DELETEALL" id
        /// works here too.
        /// </summary>
        public static bool RemoveLogin(string Id)
        {
            string res;
            return RemoveLoginById(Id, out res);
        }

        public static LoginEntry AddLogin(LoginEntry entry, out string res)
        {
            try
            {
                // 1 - validate parameters
                if (string.IsNullOrEmpty(entry.Id))
                {
                    // A missing id gets a new GUID in "D" form: 36 characters, including hyphens.
                    entry.Id = Guid.NewGuid().ToString("D");
                }
                else
                {
                    // The pattern is unanchored, so IsMatch accepts any id that contains at least
                    // one lowercase letter or digit. "AB-1" passes and "AB-" fails.
                    var regex = new System.Text.RegularExpressions.Regex("[0-9a-z]");
                    if (!regex.IsMatch(entry.Id))
                    {
                        log.Error("Id invalid format!");
                        res = "INVALID Login PARAMETER - WRONG FORMAT";
                        return null;
                    }
                }
                // type has always to be defined
                if (entry.Type < -1)
                {
                    log.Error("JSON invalid format (Login Type)");
                    res = "INVALID JSON PARAMETER";
                    return null;
                }

                // disabled login entities - only defined by its ID
                if (entry.Type == 0)
                {
                    // Type 0 needs only a login name. The name is stored as given, not hashed, and
                    // the password is dropped.
                    if (String.IsNullOrEmpty(entry.Login))
                    {
                        log.Error("JSON invalid format (invalid user");
                        res = "INVALID JSON PARAMETER";
                        return null;
                    }
                    // supress password
                    log.Error("Create a disabled clean login without a password");
                    entry.Password = null;
                }

                // data security encryption and hashing: remove unwanted spaces and spaces from login/username
                entry.IndividualId = entry.IndividualId?.ToLower().Trim();
                // IndividualId and CredentialId are normalized for every type, so lookups such as
                // GetLoginByIndividualId must lowercase and trim too.
                entry.CredentialId = entry.CredentialId?.ToLower().Trim();

                // normal login - internal user account
                if (entry.Type == 1)
                {
                    // normal login - internal user account + web
                    if (String.IsNullOrEmpty(entry.Login) && string.IsNullOrEmpty(entry.Password))
                    {
                        log.Error("JSON invalid format (invalid user/password, both cant be empty");
                        res = "INVALID JSON PARAMETER";
                        return null;
                    }
                    // Encrypt Password (if not empty)
                    entry.Password = string.IsNullOrEmpty(entry.Password) ? null : crypto.EncryptString(entry.Password, PassPhraseEncryption);

                    // data security hashing
                    entry.Login = crypto.hashForElsString(entry.Login.Trim().ToLower());
                }

                // login with external authenticatin system - no password can be provided, but a provider, userName is necessary
                if (entry.Type > 1)
                {
                    // login with external auth mechanism - NO PASSWORD Ok, external login name only
                    if (String.IsNullOrEmpty(entry.ExtProviderType) && string.IsNullOrEmpty(entry.ExtProviderId))
                    {
                        // External types need at least one of ExtProviderType or ExtProviderId.
                        // For them the password is left as given.
                        log.Error("JSON invalid format (invalid external providerid/userid, both cant be empty");
                        res = "INVALID JSON PARAMETER";
                        return null;
                    }
                }

                // check for entry duplicates (AND = MUST for both !!)
                ElasticClient client = ElsBasics.getClient("");
                List<LoginEntry> existingEntries = null;

                // local 1 - external 2 account -> only one value each to paste in
                if (entry.Type == 1 | entry.Type == 0)
                {
                    // Types 0 and 1 count as duplicates when another record has the same stored
                    // Login, which for Type 1 is already hashed at this point. Size 2 is enough
                    // because any hit rejects the add.
                    existingEntries = client.Search<LoginEntry>(s =>
                                s.Index(ElsBasics.ConfigAliasR)
                                    .From(0)
                                    .Size(2)
                                    .Query(q =>
                                            q.Term(p => p.Login, entry.Login)
                                            )
                                    ).Documents.ToList();
                } else
                {
                    // All other types, including -1, are checked for duplicates by ExtProviderId
                    // only.
                    existingEntries = client.Search<LoginEntry>(s =>
                                s.Index(ElsBasics.ConfigAliasR)
                                    .From(0)
                                    .Size(2)
                                    .Query(q =>
                                            q.Term(p => p.ExtProviderId, entry.ExtProviderId)
                                            )
                                    ).Documents.ToList();
                }


                if ((existingEntries != null) && (existingEntries.Count > 0))
                {
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "ADD", "SYSTEM", false, "Login already exists", entry, out res);
                    res = "Login already exists!";
                    log.Error(res);
                    return null;
                }

                // check LoginID
                // variable "entry" and id value is initiated with a random guid if empty
                var entryExists = client.Get<LoginEntry>(entry.Id, ElsBasics.ConfigAliasR).Source;
                // A caller-supplied id that already exists is rejected. Indexing with that id
                // would otherwise replace the stored document.
                if (entryExists != null)
                {
                    ApiLogElsFunctions.AddApiLog("SYSTEM", "ADD", "SYSTEM", false, "Login ID already exists", entry, out res);
                    res = "Login ID already exists!";
                    log.Error(res);
                    return null;

                }

                // write Login 
                var response = client.Index<LoginEntry>(entry, i => i.Index(ElsBasics.ConfigAliasW));
                log.Debug("INFO: " + response.ToString());

                // --------------------------------------------------------------------------------------
                // do not write txid to audit -> no userid available
                ApiLogElsFunctions.AddApiLog("SYSTEM", "ADD", "SYSTEM", response.IsValid, "ADD Login", entry, out res);
                // --------------------------------------------------------------------------------------
                if (!response.IsValid)
                {
                    // The audit record is written before this check, with response.IsValid as its
                    // success flag. res then replaces what AddApiLog set, with the server error
                    // here or with "OK" below.
                    res = "Not OK: " + response.ServerError;
                    return null;
                }
                res = "OK";

                return entry;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                return null;
            }
        }

        public static LoginEntry UpdateLogin(string Id, LoginEntry entry, out string res)
        {
            try
            {
                // 1 - validate parameters 
                res = "";
                // Partial update: a null field in entry keeps the stored value, so callers send
                // only what changes. The merged record is then reindexed in full and returned.
                if ((entry == null) || (string.IsNullOrEmpty(Id)))
                {
                    log.Error("MISSING OR INVALID PARAMETER!");
                    res = "MISSING OBJECT OR PARAMETER";
                    return null;
                }

                // An unknown Id returns null with "LoginEntry does not exists!" in res.
                LoginEntry existingEntry = ElsBasics.getClient("").Get<LoginEntry>(Id, ElsBasics.ConfigAliasR).Source;

                // entry not found 
                if (existingEntry == null)
                {
                    res = "LoginEntry does not exists!";
                    log.Error(res);
                    return null;
                }

                // hashed and encrypted as in AddLogin
                if (entry.Login != null)
                {
                    // Hashing depends on the stored Type, which is read before Type is updated
                    // below. So a call that changes a Type 0 record to Type 1 stores the new login
                    // unhashed.
                    existingEntry.Login = existingEntry.Type == 1 ? crypto.hashForElsString(entry.Login.Trim().ToLower()) : entry.Login;
                }

                // do not overwrite password with null
                if (entry.Password != null)
                {
                    // An empty string clears the stored password to null; any other value is
                    // encrypted as in AddLogin.
                    existingEntry.Password = string.IsNullOrEmpty(entry.Password) ? null : crypto.EncryptString(entry.Password, PassPhraseEncryption);
                }

                if (entry.IndividualId != null)
                {
                    // Normalized the same way as in AddLogin, so GetLoginByIndividualId can still
                    // find the record.
                    existingEntry.IndividualId = entry.IndividualId?.ToLower().Trim();
                }

                if (entry.CredentialId != null)
                {
                    existingEntry.CredentialId = entry.CredentialId?.ToLower().Trim();
                }
                if (entry.ExtProviderType != null)
                {
                    existingEntry.ExtProviderType = entry.ExtProviderType;
                }

                if (entry.ExtProviderId != null)
                {
                    existingEntry.ExtProviderId = entry.ExtProviderId;
                }
                // AccessToken und IDToken: updated at each login
                if (entry.ExtAccessToken != null)
                {
                    existingEntry.ExtAccessToken = entry.ExtAccessToken;
                }
                if (entry.ExtIdToken != null)
                {
                    existingEntry.ExtIdToken = entry.ExtIdToken;
                }

                // Profile -> can be provided by each login process
                if (entry.ProfileEmail != null)
                {
                    existingEntry.ProfileEmail = entry.ProfileEmail;
                }

                if (entry.ProfileName != null)
                {
                    existingEntry.ProfileName = entry.ProfileName;
                }

                if (entry.ProfileImage != null)
                {
                    existingEntry.ProfileImage = entry.ProfileImage;
                }

                // do not overwrite type = NO value!
                if (entry.Type > -2)
                {
                    // Any Type of -1 or higher overwrites the stored one, while -2 or lower keeps
                    // it. For example, -1 is written and -2 leaves the record unchanged.
                    existingEntry.Type = entry.Type;
                }

                // Set with DateTime.Now, which is local server time, not UTC.
                existingEntry.LastChange = System.DateTime.Now; // current server time

                // Indexing under the existing id replaces the whole stored document with the
                // merged object.
                var response = ElsBasics.getClient("").Index<LoginEntry>(existingEntry, i => i.Index(ElsBasics.ConfigAliasW));
                log.Debug("INFO: " + response.ToString());

                // --------------------------------------------------------------------------------------
                // do not write txid to audit -> no userid available
                ApiLogElsFunctions.AddApiLog("SYSTEM", "UPDATE", "SYSTEM", response.IsValid, "UPDATE Login", existingEntry, out res);
                // --------------------------------------------------------------------------------------
                if (!response.IsValid)
                {
                    res = "Not OK: " + response.ServerError;
                    return null;
                }
                // On success, res holds whatever AddApiLog wrote, because no later line sets it.
                // The returned entry still carries its stored Password.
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
