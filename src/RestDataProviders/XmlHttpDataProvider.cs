/*
 * Connects an HTTP data provider to XML payloads. Response text is parsed with LINQ to XML, and
 * each item element is converted to a JSON object for the column parser. Outgoing JSON items are
 * converted back to XML under a root element taken from XmlSettings. An external id is picked out
 * of a response by evaluating an XPath expression.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Xml.XPath;
using Fenleno.RestDataProvider;
using Fenleno.RestDataProvider.Credentials;
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog.Core;

namespace Fenleno.RestDataProviders
{
    /// <summary>
    /// A REST service that speaks XML; transformations are XPath expressions. Items become JSON objects for the column parser.
    /// </summary>
    public class XmlHttpDataProvider : HttpDataProvider
    {
        public XmlHttpDataProvider(DataProviderXmlFormatSettings xmlSettings, Logger logger, Vault vault, DataProviderEndpoints readEndpoints,
            DataProviderEndpoint insertEndpoint, DataProviderEndpoint updateEndpoint, DataProviderEndpoint deleteEndpoint,
            ICredentials basicCredentials, ApiKeyCredentials apiKeyCredentials = null, OAuth2Credentials oauth2Credentials = null,
            IEnumerable<string> trustedHosts = null, bool urlRemoveTrailingSlash = true)
            : base(logger, readEndpoints, insertEndpoint, updateEndpoint, deleteEndpoint, basicCredentials, apiKeyCredentials, oauth2Credentials, trustedHosts, urlRemoveTrailingSlash)
        {
            XmlSettings = xmlSettings;
        }

        protected DataProviderXmlFormatSettings XmlSettings { get; }

        protected override string MediaType => "application/xml";

        protected override IEnumerable<JObject> ParseItems(string content, DataProviderEndpoint endpoint)
        {
            var document = XDocument.Parse(content);
            // When a transformation is set, its XPath expression selects the item elements
            // anywhere in the document. Otherwise each child element of the root is one item, so
            // <items><item/><item/></items> gives two items.
            var elements = endpoint.Transformation ? document.XPathSelectElements(endpoint.TransformationExpression) : document.Root.Elements();
            // Because the root is omitted, the element's own name is dropped and
            // <item><id>1</id></item> becomes {"id":"1"}, with every value a string. An element
            // holding only text, or nothing at all, converts to a plain JSON value rather than an
            // object, and an empty JObject takes its place.
            return elements.Select(e => JToken.Parse(JsonConvert.SerializeXNode(e, Formatting.None, true)) as JObject ?? new JObject());
        }

        /// <summary>
        /// The JSON object's properties become child elements of the configured root, so
        /// {"name":"A"} with root "project" gives
        /// &lt;project&gt;&lt;name&gt;A&lt;/name&gt;&lt;/project&gt; on one line.
        /// </summary>
        protected override string Serialize(JObject item, bool insert) =>
            JsonConvert.DeserializeXNode(item.ToString(), insert ? XmlSettings.InsertRootNode : XmlSettings.UpdateRootNode).ToString(SaveOptions.DisableFormatting);

        protected override string SelectId(string content, string expression)
        {
            // XPathEvaluate returns either a node sequence or a scalar. For nodes, the first one's
            // value is used: an attribute gives its value, an element gives all its text, and an
            // empty set gives null. A scalar such as count(...) returns a double, which is
            // formatted with the invariant culture, for example "3".
            var result = XDocument.Parse(content).XPathEvaluate(expression);
            return result is IEnumerable<object> nodes
                ? nodes.Select(n => n is XAttribute attribute ? attribute.Value : (n as XElement)?.Value ?? n.ToString()).FirstOrDefault()
                : Convert.ToString(result, CultureInfo.InvariantCulture);
        }
    }
}
