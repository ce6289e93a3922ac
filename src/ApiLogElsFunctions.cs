/*
 * Writes API log documents to Elasticsearch and reads them back, using the NEST client from
 * ElsBasics. Reads go through the read alias LogAliasR and writes through the write alias
 * LogAliasW, as the class note describes. SubscriptionElsFunctions calls AddApiLog after each add,
 * update and delete to record the outcome together with the affected object. Neither method
 * throws. Failures are logged, then reported as null or as false with a reason string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Nest;

namespace ws.velbeto.com.models
{

    /// <summary>
    /// Note:
    /// - Alias Read combines all ipindex indices (rotation) - WRITE ONLY LATEST INDEX
    /// - To Query for a specific company, a filter have to applied
    /// </summary>
    public class ApiLogElsFunctions
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ApiLogElsFunctions));
        private static bool isDebug = true;

        #region Read Log

        /// <summary>
        /// Get ILog entries by subscription
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="startDocuement">From position</param>
        /// <returns></returns>
        public static List<ApiLogEntry> GetApiLogBySubscription(string subscriptionId, int startDocuement = 0)
        {
            try
            {
                // matchall if null
                var client = ElsBasics.getClient("");
                List<ApiLogEntry> found = null;

                // Specific key entry iterate over all
                if (!String.IsNullOrEmpty(subscriptionId))
                {
                    // The term query matches exactly, and AddApiLog stores subscription ids in
                    // lower case. Lowercasing here lets "ABC" find entries written as "abc".
                    subscriptionId = subscriptionId.ToLower();
                    var response = client.Search<ApiLogEntry>(s => s
                        .Index(ElsBasics.LogAliasR)
                        .From(startDocuement)
                        .Size(100)
                        .Query(q => q
                            .Term(p => p.SubscriptionId, subscriptionId)
                            )
                        );
                    found = response.Documents.ToList();
                }
                else
                {
                    // Get all entries
                    var response = client.Search<ApiLogEntry>(s => s
                        .Index(ElsBasics.LogAliasR)
                        .From(startDocuement)
                        .Size(100)
                        .Query(q => q
                            .Term(p => p.SubscriptionId, subscriptionId)
                            )
                        );
                    found = response.Documents.ToList();
                }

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
                // Any failure, such as a connection or query error, ends here and returns null to
                // the caller.
                log.Error("ElasticSearchDAL: WriteApiLog: Exception: " + ex.Message);
                return null;
            }
        } // GetApiLogBySubscription

        #endregion

        #region Write Log

        /// <summary>
        /// Builds one ApiLogEntry and indexes it as a new document through the write alias. On
        /// success it returns true with res set to "OK". On failure it returns false, and res holds
        /// the server error or exception message. apiAction must be non-empty. A null
        /// subscriptionId or apiContent throws at ToLower or GetType, and the catch turns that into
        /// false with the exception message.
        /// </summary>
        public static bool AddApiLog(string subscriptionId, string apiAction, string userInfo, bool apiState, string apiDetails, object apiContent, out string res)
        {
            try
            {

                if (string.IsNullOrEmpty(apiAction))
                {
                    log.Error("Invalid format!");
                    res = "PARAMETER MISSING";
                    return false;
                }
                subscriptionId = subscriptionId.ToLower();

                // Build log - Same index entry, Add but do not update create/open records
                var logEntry = new ApiLogEntry();

                logEntry.ApiAction = apiAction;
                logEntry.SubscriptionId = subscriptionId;

                // The boolean outcome is stored as the text "OK" or "ERROR" in ActionState.
                if (apiState)
                {
                    logEntry.ActionState = "OK";
                }
                else
                {
                    logEntry.ActionState = "ERROR";
                }

                logEntry.ActionResult = apiDetails;
                logEntry.UserInfo = userInfo;

                // ApiType is the lowercased runtime type name of the content. A SubscriptionEntry
                // gives "subscriptionentry", and a plain string id gives "string".
                logEntry.ApiType = apiContent.GetType().Name.ToLower();
                logEntry.ApiContent = apiContent;

                // Direct write document
                var response = ElsBasics.getClient("")
                    .Index<ApiLogEntry>(logEntry, i => i
                            .Index(ElsBasics.LogAliasW));

                log.Debug("INFO: " + response.ToString());
                // An invalid response, such as an error status from the cluster, is reported
                // through res with the server error appended.
                if (!response.IsValid)
                {
                    res = "Not OK: " + response.ServerError;
                    log.Error(res);
                    return false;
                }

                res = "OK";
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Exception: " + ex.Message);
                res = ex.Message;
                return false;
            }
        } // AddApiLog

        #endregion
    }
}
