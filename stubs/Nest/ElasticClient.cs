// Stand-in for the NEST 1.x client together with the Elasticsearch server it talks to: only the
// members the library calls. Documents are kept in memory as JSON text, per node address, index,
// document type (the class name) and id (the document's Id), and every read returns a fresh copy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Elasticsearch.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Nest
{
    public class ConnectionSettings
    {
        internal readonly Uri Node;
        internal Func<string, string> PropertyNameInferrer = p => char.ToLowerInvariant(p[0]) + p.Substring(1);

        public ConnectionSettings(Uri uri)
        {
            Node = uri;
        }

        public ConnectionSettings SetDefaultPropertyNameInferrer(Func<string, string> inferrer)
        {
            PropertyNameInferrer = inferrer;
            return this;
        }
    }

    public class ElasticClient
    {
        // "node index type" -> id -> document as JSON
        private static readonly Dictionary<string, Dictionary<string, string>> Store = new Dictionary<string, Dictionary<string, string>>();

        private readonly string node;
        private readonly JsonSerializerSettings json;

        public ElasticClient(ConnectionSettings settings)
        {
            node = settings.Node.ToString();
            json = new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver { NamingStrategy = new InferredNamingStrategy(settings.PropertyNameInferrer) },
                DateParseHandling = DateParseHandling.None
            };
        }

        public IndexResponse Index<T>(T document, Func<IndexDescriptor<T>, IndexDescriptor<T>> selector) where T : class
        {
            var request = selector(new IndexDescriptor<T>());
            // Writes are visible to Search and Count at once here, while Elasticsearch makes them
            // searchable only after the index refreshes; a Get in Elasticsearch sees them at once
            // either way.
            var id = IdOf(document) ?? Guid.NewGuid().ToString("N");
            lock (Store)
            {
                var bucket = Bucket<T>(request.index);
                var created = !bucket.ContainsKey(id);
                bucket[id] = JsonConvert.SerializeObject(document, json);
                return new IndexResponse { Created = created };
            }
        }

        public GetResponse<T> Get<T>(Func<GetDescriptor<T>, GetDescriptor<T>> selector) where T : class
        {
            var request = selector(new GetDescriptor<T>());
            return Get<T>(request.id, request.index);
        }

        public GetResponse<T> Get<T>(string id, Func<GetDescriptor<T>, GetDescriptor<T>> selector) where T : class
        {
            return Get<T>(id, selector(new GetDescriptor<T>()).index);
        }

        public GetResponse<T> Get<T>(string id, string index) where T : class
        {
            lock (Store)
            {
                string found = null;
                var exists = id != null && Bucket<T>(index).TryGetValue(id, out found);
                return new GetResponse<T> { Source = exists ? JsonConvert.DeserializeObject<T>(found, json) : null };
            }
        }

        public IDeleteResponse Delete<T>(T document, Func<DeleteDescriptor<T>, DeleteDescriptor<T>> selector) where T : class
        {
            return Delete<T>(IdOf(document), selector);
        }

        public IDeleteResponse Delete<T>(string id, Func<DeleteDescriptor<T>, DeleteDescriptor<T>> selector) where T : class
        {
            var request = selector(new DeleteDescriptor<T>());
            lock (Store)
            {
                return new DeleteResponse { Found = id != null && Bucket<T>(request.index).Remove(id) };
            }
        }

        public SearchResponse<T> Search<T>(Func<SearchDescriptor<T>, SearchDescriptor<T>> selector) where T : class
        {
            var request = selector(new SearchDescriptor<T>());
            try
            {
                var hits = Matches(request);
                if (request.sort != null)
                {
                    var field = FieldName(request.sort);
                    hits = hits.OrderBy(h => h.Doc[field], Comparer<JToken>.Create(Query.Compare)).ToList();
                }
                return new SearchResponse<T>
                {
                    Total = hits.Count,
                    Documents = hits.Skip(request.from).Take(request.size).Select(h => JsonConvert.DeserializeObject<T>(h.Json, json)).ToList()
                };
            }
            catch (Exception ex)
            {
                return Response.Failed(new SearchResponse<T> { Documents = new List<T>() }, ex);
            }
        }

        public CountResponse Count<T>(Func<CountDescriptor<T>, CountDescriptor<T>> selector) where T : class
        {
            try
            {
                return new CountResponse { Count = Matches(selector(new CountDescriptor<T>())).Count };
            }
            catch (Exception ex)
            {
                return Response.Failed(new CountResponse(), ex);
            }
        }

        private List<(JObject Doc, string Json)> Matches<TSelf, T>(RequestDescriptor<TSelf, T> request) where TSelf : RequestDescriptor<TSelf, T>
        {
            var query = request.query == null ? null : request.query(new QueryDescriptor<T>(FieldName));
            lock (Store)
            {
                return Bucket<T>(request.index).Values
                    .Select(d => (Doc: JsonConvert.DeserializeObject<JObject>(d, json), Json: d))
                    .Where(d => query == null || query.Matches(d.Doc))
                    .ToList();
            }
        }

        private Dictionary<string, string> Bucket<T>(string index)
        {
            var key = node + " " + index + " " + typeof(T).Name;
            // A read from an index that was never written gives an empty result here, where
            // Elasticsearch answers a get, search or count on a missing index with an
            // index-missing error.
            if (!Store.TryGetValue(key, out var bucket))
            {
                Store[key] = bucket = new Dictionary<string, string>();
            }
            return bucket;
        }

        private static string IdOf<T>(T document)
        {
            var id = typeof(T).GetProperty("Id")?.GetValue(document) as string;
            return string.IsNullOrEmpty(id) ? null : id;
        }

        // The JSON name a property is stored under, as the serializer writes it.
        private string FieldName(LambdaExpression field)
        {
            var body = field.Body is UnaryExpression convert ? convert.Operand : field.Body;
            var member = ((MemberExpression)body).Member;
            var contract = (JsonObjectContract)json.ContractResolver.ResolveContract(member.ReflectedType);
            return contract.Properties.First(p => p.UnderlyingName == member.Name).PropertyName;
        }

        private class InferredNamingStrategy : NamingStrategy
        {
            private readonly Func<string, string> inferrer;

            public InferredNamingStrategy(Func<string, string> inferrer)
            {
                this.inferrer = inferrer;
            }

            protected override string ResolvePropertyName(string name)
            {
                return inferrer(name);
            }
        }
    }

    public class Response
    {
        /// <summary>
        /// The status stays 200 unless Failed runs, so a get or delete of an unknown id still
        /// reports 200 here, where Elasticsearch answers 404.
        /// </summary>
        public ElasticsearchResponse ConnectionStatus { get; private set; } = new ElasticsearchResponse { HttpStatusCode = 200 };
        public ServerError ServerError { get; private set; }
        public bool IsValid { get { return ServerError == null; } }

        internal static TResponse Failed<TResponse>(TResponse response, Exception ex) where TResponse : Response
        {
            response.ConnectionStatus = new ElasticsearchResponse { HttpStatusCode = 400 };
            response.ServerError = new ServerError { Status = 400, Error = ex.Message };
            return response;
        }
    }

    public class ServerError
    {
        public int Status { get; set; }
        public string Error { get; set; }

        public override string ToString()
        {
            return Status + ": " + Error;
        }
    }

    public class IndexResponse : Response
    {
        public bool Created { get; internal set; }
    }

    public class GetResponse<T> : Response where T : class
    {
        public T Source { get; internal set; }
    }

    public interface IDeleteResponse
    {
        bool Found { get; }
    }

    public class DeleteResponse : Response, IDeleteResponse
    {
        public bool Found { get; internal set; }
    }

    public class SearchResponse<T> : Response where T : class
    {
        public long Total { get; internal set; }
        public IEnumerable<T> Documents { get; internal set; }
    }

    public class CountResponse : Response
    {
        public long Count { get; internal set; }
    }
}

namespace Elasticsearch.Net
{
    public class ElasticsearchResponse
    {
        public int? HttpStatusCode { get; set; }

        public override string ToString()
        {
            return "HTTP status " + HttpStatusCode;
        }
    }
}
