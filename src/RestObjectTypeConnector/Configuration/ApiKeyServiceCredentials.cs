/*
 * Holds the configured API key header name and value, and turns them into data-provider
 * credentials only when a value is actually set.
 */
using Serilog;
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Fenleno.RestDataProvider.Credentials;

namespace Fenleno.RestObjectTypeConnector.Configuration
{
    [DataContract]
    public class ApiKeyServiceCredentials
    {
        /// <summary>
        /// Returns null instead of credentials when the value is empty or whitespace, so callers
        /// must treat null as no API key; the header name is passed through unchecked.
        /// </summary>
        public ApiKeyCredentials ToDataProviderCredentials()
        {
            if (!string.IsNullOrWhiteSpace(this.HeaderValue))
                return new ApiKeyCredentials(this.HeaderName, this.HeaderValue);

            return null;
        }

        /// <summary>
        /// Defaults to "Authorization"; an explicit empty name is not replaced by the default.
        /// </summary>
        [DataMember(Order = 1, Name = "HeaderName")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(DefaultValue = "Authorization", IsRequired = false, Label = "Authorization header name")]
        public string HeaderName { get; set; } = "Authorization";

        [DataMember(Order = 2, Name = "HeaderValue")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Authorization header value")]
        public string HeaderValue { get; set; } = "";
    }
}
