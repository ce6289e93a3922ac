/*
 * Manages TokenEntry documents in Elasticsearch, searching and fetching through
 * ElsBasics.ConfigAliasR and indexing and deleting through ElsBasics.ConfigAliasW. A token string
 * serves as the document id: GetToken fetches by it, and CheckToken confirms that a token belongs
 * to a given login id. UpdateToken reloads an entry through GetToken, sets Active to now and
 * re-indexes it. RemoveOldTokens deletes entries whose Active is more than 12 hours old, so
 * updating a token keeps it out of that sweep. Lookups return null or false on missing input, no
 * match or an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nest;
using Elasticsearch.Net;
using log4net;






namespace ws.velbeto.com.models
{
    public class TokenElsFunctions
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TokenElsFunctions));
        private static bool isDebug = true;

        /// <summary>
        /// A single match-all search capped at 10000 hits, so entries beyond that are not returned;
        /// elsUrls is passed straight to getClient.
        /// </summary>
        public static List<TokenEntry> GetAllTokens(string elsUrls = "")
        {
            try
            {
                var response = ElsBasics.getClient(elsUrls).Search<TokenEntry>(s => s
                        .Index(ElsBasics.ConfigAliasR)
                        .From(0).Size(10000)
                        .Query(q => q.MatchAll()));
                if (response.Documents != null)
                {
                    log.Debug("Number of all entries: " + response.Documents.Count().ToString());
                    return response.Documents.ToList();
                }
                else
                {
                    log.Debug("Nothing found");
                    return null;
                }
            }
            catch (Exception ex)
            {
                log.Error("TokenEntry Exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns every entry whose LoginId term-matches, up to 1000, or null on empty input, on a
        /// null Documents collection or on an exception.
        /// </summary>
        public static List<TokenEntry> GetTokenForLoginId(string loginId)
        {
            if (String.IsNullOrEmpty(loginId))
            {
                log.Error("Missing parameter value!");
                return null;
            }
            try
            {
                var response = ElsBasics.getClient().Search<TokenEntry>(s => s
                        .Index(ElsBasics.ConfigAliasR)
                        .From(0).Size(1000)
                        .Query(q => q.Term(p => p.LoginId, loginId)));
                if (response.Documents != null)
                {
                    log.Debug("Found # of TokenEntries: " + response.Documents.Count().ToString());
                    return response.Documents.ToList();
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


        public static TokenEntry GetToken(string token)
        {
            if (String.IsNullOrEmpty(token))
            {
                log.Error("Missing token/id value!");
                return null;
            }
            try
            {
                // The token is used directly as the document id; a missing document leaves Source
                // null and leads to the "Nothing found" return.
                var entry = ElsBasics.getClient().Get<TokenEntry>(g => g.Index(ElsBasics.ConfigAliasR).Id(token)).Source;

                if (entry != null)
                {
                    log.Debug("Found TokenEntry: " + entry.UserDisplay);
                    return entry;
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

        public static bool CheckToken(string token, string loginId)
        {
            if (String.IsNullOrEmpty(token) || String.IsNullOrEmpty(loginId))
            {
                log.Error("Missing token/id value!");
                return false;
            }
            try
            {
                // The & joins both term queries into one bool must, so a valid token paired with a
                // different login id yields false. Any hit at all, taken by FirstOrDefault,
                // returns true.
                var entry = ElsBasics.getClient().Search<TokenEntry>(s => s
                        .Index(ElsBasics.ConfigAliasR)
                        .From(0).Size(2)
                        .Query(q => q.Term(p => p.LoginId, loginId) &
                            q.Term(p => p.Id, token)
                            )).Documents.FirstOrDefault();
                if (entry != null)
                {
                    log.Debug("Found TokenEntry: " + entry.UserDisplay);
                    return true;
                }
                log.Debug("Nothing found");
                return false;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                return false;
            }
        }


        // Delete functions needed for testcases
        public static bool RemoveOldTokens(out string res)
        {
            try
            {
                log.Debug("Remove old Token from ELS");

                var client = ElsBasics.getClient();

                // Up to 10000 tokens are loaded and checked in memory, and one Delete request is
                // sent for each expired entry.
                var tokens = client.Search<TokenEntry>(s => s
                        .Index(ElsBasics.ConfigAliasR)
                        .From(0).Size(10000)
                        .Query(q => q.MatchAll())).Documents.ToList();
                TimeSpan age = new TimeSpan(12,0,0);
                foreach (var token in tokens)
                {
                    // An entry is removed once Active plus 12 hours is earlier than now. With
                    // Active at 08:00 the cutoff is 20:00, so a run at 21:00 deletes it and a run
                    // at 19:00 keeps it.
                    if (token.Active.Add(age) < DateTime.Now)
                    {
                        client.Delete<TokenEntry>(token, d => d.Index(ElsBasics.ConfigAliasW));
                    }
                }
                // res reports success whether zero or many entries were deleted; only an exception
                // returns false.
                res = "ALL OLD TOKENS DELETED";
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Delete query error: " + ex.Message);
                res = "GENERAL EXCEPTION";
                return false;
            }
        }


        public static bool RemoveTokenById(string Id, out string res)
        {
            try
            {
                log.Debug("Remove Token from ELS");

                var client = ElsBasics.getClient();

                // The literal id DELETEALL deletes every token found by a match-all search of up
                // to 10000 hits, instead of a single entry.
                if (Id == "DELETEALL")
                {
                    foreach (var token in client.Search<TokenEntry>(s => s
                                                                    .Index(ElsBasics.ConfigAliasR)
                                                                    .From(0).Size(10000)
                                                                    .Query(q => q.MatchAll())).Documents.ToList())
                    {
                        client.Delete<TokenEntry>(token, d => d.Index(ElsBasics.ConfigAliasW));
                    }
                    res = "ALL TokenS DELETED";
                    // Waits DeleteRefreshWaitMs from _DefaultValues before returning, because
                    // Elasticsearch searches reflect deletions only after an index refresh.
                    System.Threading.Thread.Sleep(_DefaultValues.DeleteRefreshWaitMs);
                    return true;
                }
                else if (client.Get<TokenEntry>(Id, ElsBasics.ConfigAliasR).Source == null)
                {
                    log.Error("Token ID not found!");
                    res = "KEY NOT FOUND";
                    return false;
                }

                if (client.Delete<TokenEntry>(Id, d => d
                                                    .Index(ElsBasics.ConfigAliasW)).Found )
                {
                    res = "OK";
                    return true;
                }
                else
                {
                    log.Info("Token not found for deletion!");
                    res = "ID NOT FOUND";
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error("Delete query error: " + ex.Message);
                res = "GENERAL EXCEPTION";
                return false;
            }
        }

        /// <summary>
        /// Discards the result text; passing DELETEALL here still clears every token.
        /// </summary>
        public static bool RemoveToken(string Id)
        {
            string res;
            return RemoveTokenById(Id, out res);
        }



        /// <summary>
        /// role uses -2 to mean "not given". Any value above -2, such as -1 or 0, is written to
        /// Role, while -2 or lower leaves the Role that a new TokenEntry starts with.
        /// </summary>
        public static TokenEntry CreateToken(string loginId, string UserDisplay, out string res, int role = -2)
        {
            try
            {
                if (String.IsNullOrEmpty(loginId))
                {
                    log.Error("JSON invalid format (LoginId)");
                    res = "INVALID JSON PARAMETER";
                    return null;
                }
                var client = ElsBasics.getClient();
                TokenEntry entry = new TokenEntry
                {
                    LoginId = loginId,
                    UserDisplay = UserDisplay
                };
                if (role > -2)
                    entry.Role = role;

                var response = client.Index(entry, i => i
                            .Index(ElsBasics.ConfigAliasW));

                log.Debug("INFO: " + response.ToString());
                // An invalid index response returns null with the server error in res; only
                // success sets res to OK.
                if (!response.IsValid)
                {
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



        public static TokenEntry UpdateToken(string token, out string res, int role = -2)
        {
            try
            {
                // On success res stays empty, unlike CreateToken, which sets it to OK.
                res = "";
                if (String.IsNullOrEmpty(token))
                {
                    log.Error("MISSING OR INVALID PARAMETER!");
                    res = "MISSING OBJECT OR PARAMETER";
                    return null;
                }

                // Loads the stored entry so that fields not changed here are written back as they
                // were when the whole entry is indexed again.
                TokenEntry entry = GetToken(token);

                if(entry == null)
                {
                    res = "TokenEntry does not exists!";
                    log.Error(res);
                    return null;
                }

                if (role > -2)
                {
                    entry.Role = role;
                }
                // Setting Active to now restarts the 12-hour window that RemoveOldTokens measures
                // from.
                entry.Active = DateTime.Now;

                var client = ElsBasics.getClient();


                // The whole modified entry is indexed through the write alias; an invalid response
                // returns null with the server error in res.
                var response = client.Index(entry, i => i
                            .Index(ElsBasics.ConfigAliasW));

                log.Debug("INFO: " + response.ToString());
                if (!response.IsValid)
                {
                    res = "Not OK: " + response.ServerError;
                    return null;
                }
                return entry;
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
