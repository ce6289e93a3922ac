using System;
using Nest;

namespace ws.velbeto.com.models
{
    /// <summary>
    /// Clients and index aliases for all *ElsFunctions classes. A read alias and its write alias
    /// name the same index by default, as on a one-index cluster.
    /// </summary>
    public class ElsBasics
    {
        public static string ConfigAliasR = "config";
        public static string ConfigAliasW = "config";
        public static string StateAliasR = "state";
        public static string LogAliasR = "apilog";
        public static string LogAliasW = "apilog";

        // elsUrls empty: the configured node address; field names in camelCase
        public static ElasticClient getClient(string elsUrls = "")
        {
            var node = string.IsNullOrEmpty(elsUrls) ? Configurations.ElsSettings.ElsUrls : elsUrls;
            return new ElasticClient(new ConnectionSettings(new Uri(node)));
        }

        // field names as they are in the class (State documents)
        public static ElasticClient getClientNonCamel()
        {
            return new ElasticClient(new ConnectionSettings(new Uri(Configurations.ElsSettings.ElsUrls))
                .SetDefaultPropertyNameInferrer(p => p));
        }
    }
}
