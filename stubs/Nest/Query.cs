// Stand-in for the NEST 1.x request descriptors and queries (see ElasticClient.cs): the members
// the library calls, evaluated against the stored JSON documents.
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace Nest
{
    public class RequestDescriptor<TSelf, T> where TSelf : RequestDescriptor<TSelf, T>
    {
        internal string index;
        internal string id;
        internal int from;
        internal int size = 10;
        internal Expression<Func<T, object>> sort;
        internal Func<QueryDescriptor<T>, QueryContainer> query;

        public TSelf Index(string index)
        {
            this.index = index;
            return (TSelf)this;
        }

        public TSelf Query(Func<QueryDescriptor<T>, QueryContainer> query)
        {
            this.query = query;
            return (TSelf)this;
        }
    }

    public class IndexDescriptor<T> : RequestDescriptor<IndexDescriptor<T>, T> { }

    public class DeleteDescriptor<T> : RequestDescriptor<DeleteDescriptor<T>, T> { }

    public class CountDescriptor<T> : RequestDescriptor<CountDescriptor<T>, T> { }

    public class GetDescriptor<T> : RequestDescriptor<GetDescriptor<T>, T>
    {
        public GetDescriptor<T> Id(string id)
        {
            this.id = id;
            return this;
        }
    }

    public class SearchDescriptor<T> : RequestDescriptor<SearchDescriptor<T>, T>
    {
        public SearchDescriptor<T> From(int from)
        {
            this.from = from;
            return this;
        }

        public SearchDescriptor<T> Size(int size)
        {
            this.size = size;
            return this;
        }

        public SearchDescriptor<T> SortAscending(Expression<Func<T, object>> field)
        {
            sort = field;
            return this;
        }
    }

    public class QueryDescriptor<T>
    {
        private readonly Func<LambdaExpression, string> fieldName;

        internal QueryDescriptor(Func<LambdaExpression, string> fieldName)
        {
            this.fieldName = fieldName;
        }

        public QueryContainer MatchAll()
        {
            return new QueryContainer(d => true);
        }

        // A null or empty value makes the term conditionless: it is dropped and matches everything.
        public QueryContainer Term(Expression<Func<T, object>> field, object value)
        {
            if (value == null || value as string == "")
            {
                return MatchAll();
            }
            var name = fieldName(field);
            var term = JToken.FromObject(value);
            // The whole stored value is compared ignoring case, whereas an Elasticsearch term
            // query matches the exact indexed token, so on an analyzed text field a capitalised or
            // multi-word value finds nothing there.
            return new QueryContainer(d => Nest.Query.Same(d[name], term, true));
        }

        public QueryContainer Raw(string rawJson)
        {
            return new QueryContainer(Nest.Query.Parse(JObject.Parse(rawJson)));
        }
    }

    public class QueryContainer
    {
        internal readonly Func<JObject, bool> Matches;

        internal QueryContainer(Func<JObject, bool> matches)
        {
            Matches = matches;
        }

        public static QueryContainer operator &(QueryContainer left, QueryContainer right)
        {
            return new QueryContainer(d => left.Matches(d) && right.Matches(d));
        }

        // With these, "a && b" is "a & b".
        public static bool operator true(QueryContainer query) { return false; }

        public static bool operator false(QueryContainer query) { return false; }
    }

    internal static class Query
    {
        // Raw query JSON: bool/must, term, match and range "from" (a date, now/d or now/w, in UTC).
        internal static Func<JObject, bool> Parse(JObject query)
        {
            var clause = query.Properties().Single();
            if (clause.Name == "bool")
            {
                var must = clause.Value["must"];
                var parts = (must is JArray all ? all.Cast<JObject>() : new[] { (JObject)must }).Select(Parse).ToList();
                return d => parts.All(p => p(d));
            }
            var condition = ((JObject)clause.Value).Properties().Single();
            var field = condition.Name;
            switch (clause.Name)
            {
                case "term":
                case "match":
                    // field.raw: the value as stored, case kept
                    var exact = field.EndsWith(".raw");
                    field = exact ? field.Substring(0, field.Length - 4) : field;
                    var value = condition.Value is JObject options ? options["value"] ?? options["query"] : condition.Value;
                    // A match query is compared here as one whole value; Elasticsearch analyzes
                    // the query text and by default matches a document that shares any one token
                    // with it.
                    return d => Same(d[field], value, !exact);
                case "range":
                    // Only the from bound is read, and the field must parse as a date;
                    // Elasticsearch also applies to, lt and lte bounds and ranges over numbers and
                    // strings.
                    var start = Date((string)condition.Value["from"]);
                    return d => d[field] != null && Date((string)d[field]) >= start;
                default:
                    // Elasticsearch runs many more query types; here any of them makes the search
                    // or count fail with a 400 response.
                    throw new NotSupportedException("query [" + clause.Name + "] is not supported");
            }
        }

        internal static bool Same(JToken stored, JToken value, bool ignoreCase)
        {
            if (stored is JArray values)
            {
                return values.Any(v => Same(v, value, ignoreCase));
            }
            if (stored == null || stored.Type == JTokenType.Null)
            {
                return false;
            }
            if (IsNumber(stored) && IsNumber(value))
            {
                return (decimal)stored == (decimal)value;
            }
            return string.Equals(Text(stored), Text(value), ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        internal static int Compare(JToken left, JToken right)
        {
            if (IsNumber(left) && IsNumber(right))
            {
                return ((decimal)left).CompareTo((decimal)right);
            }
            return string.CompareOrdinal(Text(left), Text(right));
        }

        private static bool IsNumber(JToken token)
        {
            return token != null && (token.Type == JTokenType.Integer || token.Type == JTokenType.Float);
        }

        private static string Text(JToken token)
        {
            return token is JValue value ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token?.ToString();
        }

        private static DateTimeOffset Date(string text)
        {
            var today = new DateTimeOffset(DateTime.UtcNow.Date, TimeSpan.Zero);
            switch (text)
            {
                case "now/d":
                    return today;
                case "now/w":
                    return today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
                default:
                    return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
            }
        }
    }
}
