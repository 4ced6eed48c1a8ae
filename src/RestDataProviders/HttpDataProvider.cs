/*
 * Carries out the DataProvider operations over one HttpClient and leaves the body format to
 * subclasses through MediaType, ParseItems, Serialize and SelectId. Reads flow from TryGetAll to
 * TryGetPages to TryGetPage to Send and report an HTTP error status through a false result. Writes
 * flow from Insert, Update or Delete to Write to Send and throw HttpRequestException instead. Send
 * adds the endpoint headers plus any API key or OAuth2 header to each request. All calls block
 * until the response has arrived, and Dispose releases the client.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Text;
using Fenleno.RestDataProvider;
using Fenleno.RestDataProvider.Credentials;
using Newtonsoft.Json.Linq;
using Serilog.Core;

namespace Fenleno.RestDataProviders
{
    /// <summary>
    /// Reads and writes the items of a REST service over HTTP; the format of the bodies is left to the subclasses.
    /// </summary>
    public abstract class HttpDataProvider : DataProvider
    {
        protected HttpDataProvider(Logger logger, DataProviderEndpoints readEndpoints, DataProviderEndpoint insertEndpoint,
            DataProviderEndpoint updateEndpoint, DataProviderEndpoint deleteEndpoint, ICredentials basicCredentials,
            ApiKeyCredentials apiKeyCredentials, OAuth2Credentials oauth2Credentials, IEnumerable<string> trustedHosts,
            bool urlRemoveTrailingSlash)
        {
            Log = logger;
            ReadEndpoints = readEndpoints;
            InsertEndpoint = insertEndpoint;
            UpdateEndpoint = updateEndpoint;
            DeleteEndpoint = deleteEndpoint;
            ApiKeyCredentials = apiKeyCredentials;
            OAuth2Credentials = oauth2Credentials;
            UrlRemoveTrailingSlash = urlRemoveTrailingSlash;
            // A certificate with SSL errors is accepted only when the request host is in this
            // list, compared without regard to case; "api.local" also admits "API.local". The list
            // is copied once here.
            var hosts = trustedHosts?.ToList() ?? new List<string>();
            // The handler answers server authentication challenges with the given ICredentials.
            Client = new HttpClient(new HttpClientHandler
            {
                Credentials = basicCredentials,
                ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                    errors == SslPolicyErrors.None || hosts.Contains(request.RequestUri.Host, StringComparer.OrdinalIgnoreCase)
            });
        }

        protected Logger Log { get; }

        protected DataProviderEndpoint InsertEndpoint { get; }

        protected DataProviderEndpoint UpdateEndpoint { get; }

        protected DataProviderEndpoint DeleteEndpoint { get; }

        protected ApiKeyCredentials ApiKeyCredentials { get; }

        protected OAuth2Credentials OAuth2Credentials { get; }

        protected bool UrlRemoveTrailingSlash { get; }

        protected HttpClient Client { get; }

        protected abstract string MediaType { get; }

        /// <summary>
        /// The items of a read response, selected by the endpoint's transformation when it is on.
        /// </summary>
        protected abstract IEnumerable<JObject> ParseItems(string content, DataProviderEndpoint endpoint);

        /// <summary>
        /// The item as a request body; the XML root node is the insert or the update one.
        /// </summary>
        protected abstract string Serialize(JObject item, bool insert);

        /// <summary>
        /// The id that the transformation expression selects from an insert response.
        /// </summary>
        protected abstract string SelectId(string content, string expression);

        public override bool TryGetAll(out IEnumerable<ResponseData> items)
        {
            var result = new List<ResponseData>();
            // Assigned before the loop, so after a false result the caller still sees the items
            // read so far.
            items = result;
            // Without read endpoints, the result is true with an empty list.
            foreach (var url in ReadEndpoints?.Urls ?? Enumerable.Empty<string>())
            {
                // Without URL variables, each URL is requested once with an empty variable set.
                var combinations = ReadEndpoints.UrlVariables.Any() ? ReadEndpoints.UrlVariables : new[] { new Dictionary<string, string>() };
                foreach (var variables in combinations)
                {
                    // Longer keys are replaced first, so "@id" cannot consume part of "@idx". With
                    // id=5 and idx=7, "/a/@idx/@id" becomes "/a/7/5"; shortest-first would give
                    // "/a/5x/5". Values are percent-escaped, so "a b" becomes "a%20b".
                    var resolvedUrl = variables.OrderByDescending(v => v.Key.Length).Aggregate(url, (u, v) => u.Replace("@" + v.Key, Uri.EscapeDataString(v.Value)));
                    // The first URL and variable combination that fails ends the whole read.
                    if (!TryGetPages(Url(resolvedUrl), variables, result))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Requests the pages in turn from the first page number until a page gives no items or the max page is passed.
        /// An error status on the first page fails the read; on a later page the pagination stops there when ContinueOnError
        /// ('Stop pagination on HTTP error') is set, else that page is skipped.
        /// </summary>
        private bool TryGetPages(string url, Dictionary<string, string> urlVariables, List<ResponseData> result)
        {
            var pagination = ReadEndpoints.Pagination;
            if (pagination == null)
            {
                // Without pagination there is one request, with the query as configured.
                return TryGetPage(url, ReadEndpoints.UrlQueryParameters, urlVariables, result, out _);
            }

            // The first page comes from the pagination value; int.Parse throws FormatException if
            // that value is not an integer.
            var firstPage = int.Parse(pagination.Value.Value);
            for (var page = firstPage; page <= ReadEndpoints.MaxPaginationValue; page++)
            {
                var pageNumber = page.ToString(CultureInfo.InvariantCulture);
                // Only the pagination parameter is replaced; if its key is not among the query
                // parameters, every page sends the same query.
                var query = ReadEndpoints.UrlQueryParameters.Select(p => p.Key == pagination.Value.Key ? new KeyValuePair<string, string>(p.Key, pageNumber) : p);
                var read = TryGetPage(url, query, urlVariables, result, out var count);
                if (!read && page == firstPage)
                {
                    return false;
                }

                // With pages 1 to 5 where page 2 returns 404: if ContinueOnError is set, the read
                // stops with page 1's items, otherwise it goes on to page 3. An empty page ends
                // the loop in both cases.
                if (read ? count == 0 : ReadEndpoints.ContinueOnError)
                {
                    break;
                }
            }

            return true;
        }

        public override string Insert(JObject item)
        {
            var content = Write(InsertEndpoint, Url(InsertEndpoint.Url), Serialize(item, true));
            // Without a transformation, the trimmed response body is the id; "42\n" gives "42".
            return InsertEndpoint.Transformation ? SelectId(content, InsertEndpoint.TransformationExpression) : content.Trim();
        }

        /// <summary>
        /// The id becomes one escaped path segment after any trailing slashes: ".../items/" and
        /// "a/b" give ".../items/a%2Fb". UrlRemoveTrailingSlash does not apply here.
        /// </summary>
        public override void Update(string id, JObject item) => Write(UpdateEndpoint, UpdateEndpoint.Url.TrimEnd('/') + "/" + Uri.EscapeDataString(id), Serialize(item, false));

        /// <summary>
        /// No body is sent, so the request has no content and takes no content headers.
        /// </summary>
        public override void Delete(string id) => Write(DeleteEndpoint, DeleteEndpoint.Url.TrimEnd('/') + "/" + Uri.EscapeDataString(id), null);

        public override void Dispose() => Client.Dispose();

        private bool TryGetPage(string url, IEnumerable<KeyValuePair<string, string>> query, Dictionary<string, string> urlVariables, List<ResponseData> result, out int count)
        {
            count = 0;
            using (var response = Send(ReadEndpoints, url, ReadEndpoints.Body, query))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // An error status is logged and reported, not thrown; network failures from
                    // Client.Send still throw.
                    Log?.Warning("Reading {Url} failed with HTTP status {StatusCode}.", url, (int)response.StatusCode);
                    return false;
                }

                // ToList fixes the page's item count; all items of one combination share the same
                // variables dictionary.
                var items = ParseItems(Read(response), ReadEndpoints).Select(i => new ResponseData(i, urlVariables)).ToList();
                result.AddRange(items);
                count = items.Count;
                return true;
            }
        }

        private string Write(DataProviderEndpoint endpoint, string url, string body)
        {
            using (var response = Send(endpoint, url, body, endpoint.UrlQueryParameters))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // Carries the status code, so callers can tell the HTTP status apart from
                    // network errors.
                    throw new HttpRequestException($"{endpoint.HttpMethod} {url} failed with HTTP status {(int)response.StatusCode} {response.ReasonPhrase}.", null, response.StatusCode);
                }

                return Read(response);
            }
        }

        private HttpResponseMessage Send(DataProviderEndpoint endpoint, string url, string body, IEnumerable<KeyValuePair<string, string>> query)
        {
            // A missing method defaults to GET.
            var request = new HttpRequestMessage(new HttpMethod(endpoint.HttpMethod ?? "GET"), WithQuery(url, query));
            if (!string.IsNullOrEmpty(body))
            {
                request.Content = new StringContent(body, Encoding.UTF8, MediaType);
            }

            // ToList copies the headers, so the credential headers added below never change the
            // endpoint's own list.
            var headers = endpoint.Headers.ToList();
            if (ApiKeyCredentials != null)
            {
                headers.Add(new KeyValuePair<string, string>(ApiKeyCredentials.HeaderName, ApiKeyCredentials.HeaderValue));
            }

            if (OAuth2Credentials != null)
            {
                // Called for every request; OAuth2Credentials reuses its cached token until it
                // expires.
                headers.Add(OAuth2Credentials.GetAuthorizationHeader(Client));
            }

            foreach (var header in headers)
            {
                // Headers the request refuses, such as Content-Type, move to the content headers
                // and replace the value StringContent set. Without a body they are dropped.
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                {
                    request.Content.Headers.Remove(header.Key);
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            Log?.Debug("Sending {HttpMethod} {Url}.", request.Method, request.RequestUri);
            return Client.Send(request);
        }

        private static string Read(HttpResponseMessage response) => response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

        /// <summary>
        /// Used for the read URLs and the insert URL only.
        /// </summary>
        private string Url(string url) => UrlRemoveTrailingSlash ? url?.TrimEnd('/') : url;

        private static string WithQuery(string url, IEnumerable<KeyValuePair<string, string>> query)
        {
            var pairs = string.Join("&", query.Select(p => Uri.EscapeDataString(p.Key ?? "") + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return pairs.Length == 0 ? url : url + (url.Contains('?') ? "&" : "?") + pairs;
        }
    }
}
