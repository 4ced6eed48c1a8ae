/*
 * Picks the HTTP data provider that matches a service's data format and passes the shared
 * endpoint, credential, host and URL settings to it unchanged.
 */
using MFilesAPI;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Net;
using Fenleno.RestDataProvider;
using Fenleno.RestDataProvider.Credentials;
using Fenleno.RestDataProviders;

namespace Fenleno.RestObjectTypeConnector
{
    public static class DataProviderFactory
    {
        /// <summary>
        /// Written as an extension on DataFormat, so callers invoke it on the format value.
        /// xmlSettings is only used for the XML provider; the optional credentials and trusted
        /// hosts default to null.
        /// </summary>
        public static DataProvider CreateDataProvider(this DataFormat dataFormat,
            DataProviderXmlFormatSettings xmlSettings,
            Logger logger,
            Vault vault,
            DataProviderEndpoints readEndpoints,
            DataProviderEndpoint insertEndpoint,
            DataProviderEndpoint updateEndpoint,
            DataProviderEndpoint deleteEndpoint,
            ICredentials basicCredentials,
            ApiKeyCredentials apiKeyCredentials = null,
            OAuth2Credentials oauth2Credentials = null,
            IEnumerable<string> trustedHosts = null,
            bool urlRemoveTrailingSlash = true
            )
        {
            switch (dataFormat)
            {
                case DataFormat.Json:
                    return new JsonHttpDataProvider(logger, vault, readEndpoints, insertEndpoint, updateEndpoint, deleteEndpoint, basicCredentials, apiKeyCredentials, oauth2Credentials, trustedHosts, urlRemoveTrailingSlash);
                case DataFormat.Xml:
                    return new XmlHttpDataProvider(xmlSettings, logger, vault, readEndpoints, insertEndpoint, updateEndpoint, deleteEndpoint, basicCredentials, apiKeyCredentials, oauth2Credentials, trustedHosts, urlRemoveTrailingSlash);

                // Any format other than Json or Xml fails here with a FormatException instead of
                // returning a provider.
                default:
                    throw new FormatException("Error initializing data provider. Unsupported service data format.");
            };
        }
    }
}
