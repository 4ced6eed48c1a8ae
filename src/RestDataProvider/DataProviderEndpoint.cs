/*
 * Holds HTTP endpoint settings. Everything is fixed at construction except the query parameters
 * and headers, which can be replaced. DataProviderEndpoints extends an endpoint for reads: it
 * holds several URLs, sets of URL variables, an optional pagination parameter and a page limit,
 * and leaves the base Url null. Null collections become empty, so consumers can enumerate them
 * directly.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.RestDataProvider
{
    /// <summary>
    /// One HTTP endpoint: method, body, URL, query parameters, headers and the optional response transformation.
    /// </summary>
    public class DataProviderEndpoint
    {
        public DataProviderEndpoint(string httpMethod, string body, string url,
            IEnumerable<KeyValuePair<string, string>> urlQueryParameters, IEnumerable<KeyValuePair<string, string>> headers,
            bool transformation, string transformationExpression)
        {
            HttpMethod = httpMethod;
            Body = body;
            Url = url;
            // Empty instead of null, so request building can enumerate these without checks.
            UrlQueryParameters = urlQueryParameters ?? Enumerable.Empty<KeyValuePair<string, string>>();
            Headers = headers ?? Enumerable.Empty<KeyValuePair<string, string>>();
            Transformation = transformation;
            TransformationExpression = transformationExpression;
        }

        public string HttpMethod { get; }

        public string Body { get; }

        public string Url { get; }

        public IEnumerable<KeyValuePair<string, string>> UrlQueryParameters { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Headers { get; set; }

        public bool Transformation { get; }

        public string TransformationExpression { get; }
    }

    /// <summary>
    /// The read endpoints: each URL is requested once per URL variable combination, page by page when a query parameter is the pagination.
    /// </summary>
    public class DataProviderEndpoints : DataProviderEndpoint
    {
        public DataProviderEndpoints(string httpMethod, string body, IEnumerable<string> urls,
            IEnumerable<Dictionary<string, string>> urlVariables,
            IEnumerable<KeyValuePair<string, string>> urlQueryParameters, KeyValuePair<string, string>? pagination,
            IEnumerable<KeyValuePair<string, string>> headers, bool transformation, string transformationExpression,
            bool continueOnError, int maxPaginationValue)
            : base(httpMethod, body, null, urlQueryParameters, headers, transformation, transformationExpression)
        {
            // The base Url stays null; reads use these URLs instead.
            Urls = urls ?? Enumerable.Empty<string>();
            UrlVariables = urlVariables ?? Enumerable.Empty<Dictionary<string, string>>();
            // The key names the query parameter that is overwritten with the page number, and the
            // value is the first page as an integer string, for example ("page", "1").
            Pagination = pagination;
            // When true, pagination stops at the first failing page after the first page; when
            // false, that page is skipped and the next one is requested.
            ContinueOnError = continueOnError;
            // The last page number requested, inclusive: with first page 1 and a maximum of 3, at
            // most three pages are read. A maximum below the first page means no request at all,
            // and the read still succeeds.
            MaxPaginationValue = maxPaginationValue;
        }

        public IEnumerable<string> Urls { get; }

        /// <summary>
        /// Each dictionary is one combination of variable values, and every URL is requested once
        /// per dictionary.
        /// </summary>
        public IEnumerable<Dictionary<string, string>> UrlVariables { get; }

        public KeyValuePair<string, string>? Pagination { get; }

        public bool ContinueOnError { get; }

        public int MaxPaginationValue { get; }
    }
}
