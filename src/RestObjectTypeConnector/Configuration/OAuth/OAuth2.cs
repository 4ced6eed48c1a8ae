/*
 * Groups the editor-bound OAuth request, response and generated-token settings and turns them into
 * an OAuth2Credentials for the REST data provider. A missing response section or token section
 * falls back to a default instance. A missing request section makes the conversion return null.
 * The credentials location is mapped through CredentialsLocationExtensions.Convert.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.RestDataProvider.Credentials;

namespace Fenleno.RestObjectTypeConnector.Configuration.OAuth
{
    [DataContract]
    public class OAuth2ServiceCredentials
    {
        /// <summary>
        /// Stored under the key GrantRequest; the Order values 1, 3 and 5 on these members only fix
        /// their relative order.
        /// </summary>
        [DataMember(Order = 1, Name = "GrantRequest")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Authorization request settings", HelpText = "OAuth authorization request settings. Typically this is request to /token endpoint.")]
        public AuthorizationRequestSettings AuthorizationRequest { get; set; } = new AuthorizationRequestSettings();


        [DataMember(Order = 3, Name = "GrantResponse")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Authorization response settings", HelpText = "Configurable OAuth authorization response field names.")]
        public AuthorizationResponseSettings AuthorizationResponse { get; set; } = new AuthorizationResponseSettings();


        [DataMember(Order = 5, Name = "GeneratedToken")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Generated token settings", HelpText = "The generated oauth token will be automatically added to Authorization header with Bearer scheme, unless otherwise configured.")]
        public GeneratedOAuthTokenSettings GeneratedOAuthToken { get; set; } = new GeneratedOAuthTokenSettings();


        /// <summary>
        /// Returns null when AuthorizationRequest is null, meaning no OAuth is configured. Convert
        /// throws ArgumentOutOfRangeException for any CredentialsLocation other than RequestBody or
        /// BasicAuthHeader.
        /// </summary>
        public OAuth2Credentials ToDataProviderCredentials()
        {
            // Get response settings
            var authorizationResponseSettings = AuthorizationResponse ?? new AuthorizationResponseSettings();

            // Get generated token settings
            var generatedAuthorizationHeader = GeneratedOAuthToken ?? new GeneratedOAuthTokenSettings();

            // Check if credentials object is configured.
            if (AuthorizationRequest == null) return null;

            // Values are passed as named tuples in this order: client id and secret, username and
            // password, response field names, then the token header and prefix; UseRefreshTokens
            // comes from the response settings.
            return new OAuth2Credentials(
                new OAuth2CredentialsSettings(
                    AuthorizationRequest.AuthorizationUrl,
                    AuthorizationRequest.GrantTypeString(),
                    AuthorizationRequest.Scope,
                    (ClientId:AuthorizationRequest.ClientId, ClientSecret:AuthorizationRequest.ClientSecret),
                    (Username: AuthorizationRequest.Username, Password: AuthorizationRequest.Password),
                    (AccessTokenResponseField: authorizationResponseSettings.AccessTokenResponseField,
                     ExpiresField: authorizationResponseSettings.ExpiresResponseField,
                        RefreshTokenField: authorizationResponseSettings.RefreshTokenResponseField),
                    (AccessTokenHeader: generatedAuthorizationHeader.AccessTokenHeader,
                     AccessTokenPrefix: generatedAuthorizationHeader.AccessTokenPrefix), 
                    AuthorizationRequest.CredentialsLocation.Convert(), 
                    authorizationResponseSettings.UseRefreshTokens));
        }
    }
}
