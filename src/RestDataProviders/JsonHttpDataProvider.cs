/*
 * Adds the JSON format to HttpDataProvider. Responses are parsed and, when the endpoint's
 * transformation is on, narrowed with a JSONPath expression. Arrays are opened one level and only
 * objects are kept. Items are written as compact JSON, and an insert id is picked from the
 * response with a single JSONPath match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Fenleno.RestDataProvider;
using Fenleno.RestDataProvider.Credentials;
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog.Core;

namespace Fenleno.RestDataProviders
{
    /// <summary>
    /// A REST service that speaks JSON; transformations are JSONPath expressions.
    /// </summary>
    public class JsonHttpDataProvider : HttpDataProvider
    {
        public JsonHttpDataProvider(Logger logger, Vault vault, DataProviderEndpoints readEndpoints, DataProviderEndpoint insertEndpoint,
            DataProviderEndpoint updateEndpoint, DataProviderEndpoint deleteEndpoint, ICredentials basicCredentials,
            ApiKeyCredentials apiKeyCredentials = null, OAuth2Credentials oauth2Credentials = null, IEnumerable<string> trustedHosts = null,
            bool urlRemoveTrailingSlash = true)
            : base(logger, readEndpoints, insertEndpoint, updateEndpoint, deleteEndpoint, basicCredentials, apiKeyCredentials, oauth2Credentials, trustedHosts, urlRemoveTrailingSlash)
        {
        }

        protected override string MediaType => "application/json";

        protected override IEnumerable<JObject> ParseItems(string content, DataProviderEndpoint endpoint)
        {
            var token = JToken.Parse(content);
            // For {"data":[{"id":1},{"id":2}]}, both "$.data" and "$.data[*]" give the two
            // objects. Without a transformation, a top-level array gives its objects and a
            // top-level object gives itself.
            var selected = endpoint.Transformation ? token.SelectTokens(endpoint.TransformationExpression) : new[] { token };
            // Numbers, strings and arrays nested inside arrays are dropped.
            return selected.SelectMany(t => t is JArray array ? array.Children() : Enumerable.Repeat(t, 1)).OfType<JObject>();
        }

        protected override string Serialize(JObject item, bool insert) => item.ToString(Formatting.None);

        /// <summary>
        /// For {"id":"7"} with "$.id" this gives "7" without quotes. No match gives null;
        /// Newtonsoft throws when several tokens match.
        /// </summary>
        protected override string SelectId(string content, string expression) => JToken.Parse(content).SelectToken(expression)?.ToString();
    }
}
