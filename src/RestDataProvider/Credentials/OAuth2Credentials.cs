namespace Fenleno.RestDataProvider.Credentials
{
    /// <summary>
    /// OAuth2 access to the service: a token from the authorization endpoint is sent with every request.
    /// </summary>
    public class OAuth2Credentials
    {
        public enum CredentialsLocation
        {
            RequestBody,
            BasicAuthHeader
        }

        public OAuth2Credentials(OAuth2CredentialsSettings settings)
        {
            Settings = settings;
        }

        public OAuth2CredentialsSettings Settings { get; }
    }

    public class OAuth2CredentialsSettings
    {
        public OAuth2CredentialsSettings(string authorizationUrl, string grantType, string scope,
            (string ClientId, string ClientSecret) client,
            (string Username, string Password) user,
            (string AccessTokenResponseField, string ExpiresField, string RefreshTokenField) responseFields,
            (string AccessTokenHeader, string AccessTokenPrefix) tokenHeader,
            OAuth2Credentials.CredentialsLocation credentialsLocation, bool useRefreshTokens)
        {
            AuthorizationUrl = authorizationUrl;
            GrantType = grantType;
            Scope = scope;
            Client = client;
            User = user;
            ResponseFields = responseFields;
            TokenHeader = tokenHeader;
            CredentialsLocation = credentialsLocation;
            UseRefreshTokens = useRefreshTokens;
        }

        public string AuthorizationUrl { get; }

        public string GrantType { get; }

        public string Scope { get; }

        public (string ClientId, string ClientSecret) Client { get; }

        public (string Username, string Password) User { get; }

        public (string AccessTokenResponseField, string ExpiresField, string RefreshTokenField) ResponseFields { get; }

        public (string AccessTokenHeader, string AccessTokenPrefix) TokenHeader { get; }

        public OAuth2Credentials.CredentialsLocation CredentialsLocation { get; }

        public bool UseRefreshTokens { get; }
    }
}
