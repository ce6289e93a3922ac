/*
 * Reads, counts and creates State documents in Elasticsearch through the NEST clients returned by
 * ElsBasics, always addressing the StateAliasR alias. The lookups return null when nothing is
 * found or on any exception, and log the cause. The three limit checks count States whose Submited
 * time falls in the current day or week for one counter id or destination, and return true once
 * that count has reached the limit. CreateState indexes one new State per call, so each call adds
 * one to the later day and week counts for its counter id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nest;
using Elasticsearch.Net;
using log4net;
using Newtonsoft.Json;






namespace ws.velbeto.com.models
{
    public class StateElsFunctions
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(StateElsFunctions));
        private static bool isDebug = true;

        /// <summary>
        /// Returns the States from a single match-all search capped at 10000 hits, so States beyond
        /// the first 10000 are not returned. Only this method passes elsUrls on to getClient; the
        /// others here call it with no argument.
        /// </summary>
        public static List<State> GetAllStates(string elsUrls = "")
        {
            try
            {
                var response = ElsBasics.getClient(elsUrls).Search<State>(s => s
                        .Index(ElsBasics.StateAliasR)
                        .From(0).Size(10000)
                        .Query(q => q.MatchAll()));
                // Null is returned both here and on an exception, so callers get either a list or
                // null.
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
                log.Error("StateEntry Exception: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// A null or empty id is rejected before any request is sent; otherwise an exact term match
        /// on CounterId returns up to 1000 States.
        /// </summary>
        public static List<State> GetStatesForCounterId(string counterId) 
        {
            if (String.IsNullOrEmpty(counterId))
            {
                log.Error("Missing parameter value!");
                return null;
            }
            try
            {
                var response = ElsBasics.getClient().Search<State>(s => s
                        .Index(ElsBasics.StateAliasR)
                        .From(0).Size(1000)
                        .Query(q => q.Term(p => p.CounterId, counterId)));
                if (response.Documents != null)
                {
                    log.Debug("Found # of StateEntries: " + response.Documents.Count().ToString());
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

        public static State GetState(string id)
        {
            if (String.IsNullOrEmpty(id))
            {
                log.Error("Missing id value!");
                return null;
            }
            try
            {
                // Fetches by document id instead of searching; when no document has that id,
                // Source is null and the method takes the "Nothing found" path.
                var state = ElsBasics.getClient().Get<State>(g => g.Index(ElsBasics.StateAliasR).Id(id)).Source;

                if (state != null)
                {
                    log.Debug("Found StateEntry: " + state.MsgTransactionId);
                    return state;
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

        // checks over day limit
        public static bool CheckOverDayLimit(string counterID, int limit, out string info)
        {
            // Returns true when the account may not submit and false when it may, with info
            // explaining the outcome. info starts empty so that every path assigns it, as an out
            // parameter requires.
            info = "";
            if (String.IsNullOrEmpty(counterID))
            {
                info = "Missing counterID value!";
                log.Error(info);
                return false;
            }
            // limit of -1 means disabled
            if (limit == -1)
            {
                info = "Disabled / blacklist account! (limit == -1)";
                log.Info(info);
                return true;
            }
            // limit of 0 means unlimited
            if (limit == 0)
            {
                info = "Account OK, no limit / system account! (limit == 0)";
                log.Info(info);
                return false;
            }
            try
            {
                // today including req.word count
                var client = ElsBasics.getClientNonCamel();
                // JsonConvert.ToString emits the counter id as a quoted, escaped JSON string, so
                // the raw query stays well formed. The range from now/d counts only States whose
                // Submited is at or after the start of the current day.
                string queryDslstring = @"{""bool"": {""must"":[ {""term"": {""CounterId.raw"": " 
                                        + JsonConvert.ToString(counterID) 
                                        + @"}},{""range"": {""Submited"": {""from"": ""now/d""}}} ]}}";
                var response = client.Count<State>(so => so.Index(ElsBasics.StateAliasR)
                    .Query(q => q.Raw(queryDslstring)));

                // A count is acted on only with an HTTP 200 reply; any other status returns false
                // with the connection status text in info, the same value an account under its
                // limit gets.
                if (response.ConnectionStatus.HttpStatusCode == 200)
                {
                    // The comparison is strictly less-than. With limit 5, four States today
                    // returns false and five returns true, so at most five are submitted before
                    // the check refuses.
                    if (response.Count < limit)
                    {
                        long count = response.Count;
                        info = String.Format("Account OK. APIKEY Counter for today: {0} Limit: {1}", count, limit);
                        log.Info(info);
                        log.Debug("Found: " + count.ToString());
                        return false;
                    }
                    else
                    {
                        info = String.Format("Account is over limit, not allowed. APIKEY Counter for today Limit: {0}", limit);
                        log.Info(info);
                        return true;
                    }
                }
                else
                {
                    info = "ElasticSearch Error Exception: " + response.ConnectionStatus.ToString();
                    log.Error(info);
                    return false;
                }
            }
            catch (Exception ex)
            {
                info = "Exception: " + ex.Message;
                log.Error(info);
                return false;
            }

        }

        /// <summary>
        /// Follows the same rules as CheckOverDayLimit, including -1 and 0, but counts from the
        /// start of the current week. limit defaults to 5, no info text is returned, and the client
        /// comes from getClient rather than getClientNonCamel.
        /// </summary>
        public static bool CheckOverWeekLimit(string counterID, int limit=5)
        {
            if (String.IsNullOrEmpty(counterID))
            {
                log.Error("Missing value!");
                return false;
            }
            if (limit == -1)
            {
                log.Info("Disabled / blacklist account!");
                return true;
            }
            if (limit == 0)
            {
                log.Info("Account OK, no limit / system account");
                return false;
            }
            try
            {
                // week - from Monday
                var response = ElsBasics.getClient().Count<State>(so => so.Index(ElsBasics.StateAliasR)
                    .Query(q => q.Raw(
                            @"{""bool"": {""must"":[ {""term"": {""CounterId.raw"": "
                            + JsonConvert.ToString(counterID)
                            + @"}},{""range"": {""Submited"": {""from"": ""now/w""}}} ]}}")));

                if (response.ConnectionStatus.HttpStatusCode == 200)
                {
                    if (response.Count < limit)
                        {
                            long count = response.Count;
                            log.Info(String.Format("Account OK. APIKEY Counter for today: {0} Limit: {1}", count, limit));
                            log.Debug("Found: " + count.ToString());
                            return false;
                        }
                    log.Info(String.Format("Account is over limit, not allowed. APIKEY Counter for today Limit: {0}", limit));
                    return true;
                }
                else
                {
                    log.Error("ElasticSearch Error Exception: " + response.ConnectionStatus.ToString());
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                return false;
            }

        }


        /// <summary>
        /// Counts today's States for one destination with an exact Destination term. Unlike the
        /// counter checks, -1 and 0 get no special handling and the HTTP status is not inspected.
        /// With limit 0, a count of 0 is not below 0, so the method returns true.
        /// </summary>
        public static bool CheckTargetLimit(string destination, int limit)
        {
            if (String.IsNullOrEmpty(destination))
            {
                log.Error("Missing value!");
                return false;
            }
            try
            {
                // today including req.word count
                var response = ElsBasics.getClient().Count<State>(so => so.Index(ElsBasics.StateAliasR)
                    .Query(q => q.Raw(
                            "{ 'bool': { 'must':[ {'term': {'Destination': " 
                            + JsonConvert.ToString(destination, '\'')
                            + "}},{'range': {'Submited': {'from': 'now/d'}}} ]}}")));
                if (response == null || response.Count < limit)
                {
                    log.Info(String.Format("Account ok. Destination Counter for today: {0} Limit: {1}", response.Count, limit));
                    log.Debug("Found: " + response.Count.ToString());
                    return false;
                }
                log.Info(String.Format("Account is over limit, not allowed. Destination Counter for today: {0} Limit: {1}", response.Count, limit));
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                return false;
            }

        }


        public static State CreateState(string counterID)
        {
            try
            {
                // A null or empty counterID returns null before anything is indexed.
                if (String.IsNullOrEmpty(counterID))
                {
                    log.Error("JSON invalid format (counterID)");
                    return null;
                }
                var client = ElsBasics.getClientNonCamel();
                // The constructor gives the entry a new GUID Id and sets Submited and LastAct to
                // the local DateTime.Now. That Submited value is what the now/d and now/w ranges
                // in the limit checks compare against.
                State entry = new State(counterID);

                var response = client.Index(entry, i => i
                            .Index(ElsBasics.StateAliasR));
                
                log.Debug("INFO: " + response.ToString());
                // The caller receives the locally built entry; the index response is only written
                // to the debug log.
                return entry;
            }
            catch (Exception ex)
            {
                log.Error("Exception: "+ ex.Message);
                return null;
            }
        }

    }
}
