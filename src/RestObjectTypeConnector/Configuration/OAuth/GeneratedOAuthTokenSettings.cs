/*
 * Holds the HTTP header name and prefix that OAuth2ServiceCredentials.ToDataProviderCredentials
 * passes on for sending the obtained access token. When these are not configured, the initializers
 * supply "Authorization" and "Bearer", which match the editor defaults.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.RestObjectTypeConnector.Configuration.OAuth
{
    /// <summary>
    /// Processed token information that will be used in api requests.
    /// </summary>
    [DataContract]
    public class GeneratedOAuthTokenSettings
    {
        [DataMember(Order = 1, Name = "AccessTokenHeader")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(Label = "Header name", IsRequired = false, DefaultValue = "Authorization",  HelpText = "HTTP header in which token will be sent in order to authenticate requests.")]
        public string AccessTokenHeader { get; set; } = "Authorization";

        [DataMember(Order = 2, Name = "AccessTokenPrefix")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(Label = "Token prefix", IsRequired = false, HelpText = "Value to prefix token with.", DefaultValue = "Bearer")]
        public string AccessTokenPrefix { get; set; } = "Bearer";
    }
}
