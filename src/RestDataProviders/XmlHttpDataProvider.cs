using System.Collections.Generic;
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
        public XmlHttpDataProvider(DatProviderXmlFormatSettings xmlSettings, Logger logger, Vault vault, DataProviderEndpoints readEndpoints,
            DataProviderEndpoint insertEndpoint, DataProviderEndpoint updateEndpoint, DataProviderEndpoint deleteEndpoint,
            ICredentials basicCredentials, ApiKeyCredentials apiKeyCredentials = null, OAuth2Credentials oauth2Credentials = null,
            IEnumerable<string> trustedHosts = null, bool urlRemoveTrailingSlash = true)
            : base(logger, readEndpoints, insertEndpoint, updateEndpoint, deleteEndpoint, basicCredentials, apiKeyCredentials, oauth2Credentials, trustedHosts, urlRemoveTrailingSlash)
        {
            XmlSettings = xmlSettings;
        }

        protected DatProviderXmlFormatSettings XmlSettings { get; }

        protected override string MediaType => "application/xml";

        protected override IEnumerable<JObject> ParseItems(string content, DataProviderEndpoint endpoint)
        {
            var document = XDocument.Parse(content);
            var elements = endpoint.Transformation ? document.XPathSelectElements(endpoint.TransformationExpression) : document.Root.Elements();
            return elements.Select(e => JToken.Parse(JsonConvert.SerializeXNode(e, Formatting.None, true)) as JObject ?? new JObject());
        }
    }
}
