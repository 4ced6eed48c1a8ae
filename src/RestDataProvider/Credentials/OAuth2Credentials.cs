/*
 * Gets an OAuth2 access token from the authorization URL, keeps it until it expires and turns it
 * into a request header. GetAuthorizationHeader holds a lock and calls RequestToken only when
 * there is no token yet or the expiry has passed, so concurrent requests share one token.
 * RequestToken posts form fields for either a refresh or the configured grant type, puts the
 * client id and secret in the body or in a Basic header, and reads the token, expiry and refresh
 * token from the JSON fields named in the settings. OAuth2CredentialsSettings only holds the
 * constructor values.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Fenleno.RestDataProvider.Exceptions;
using Newtonsoft.Json.Linq;

namespace Fenleno.RestDataProvider.Credentials
{
    /// <summary>
    /// OAuth2 access to the service: a token from the authorization endpoint is sent with every request.
    /// </summary>
    public class OAuth2Credentials
    {
        /// <summary>
        /// Where the client id and secret go: into the form fields or into a Basic Authorization
        /// header on the token request.
        /// </summary>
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

        /// <summary>
        /// Guards accessToken, refreshToken and expiresUtc; RequestToken runs only inside this
        /// lock, either from GetAuthorizationHeader or from its own retry.
        /// </summary>
        private readonly object tokenLock = new object();
        private string accessToken;
        private string refreshToken;
        /// <summary>
        /// Set to DateTime.MaxValue when the response has no expiry field, so such a token is
        /// reused for as long as this object lives.
        /// </summary>
        private DateTime expiresUtc;

        /// <summary>
        /// The header that carries the access token. The token is reused until it expires, then renewed
        /// with the refresh token when refresh tokens are used and one came, else requested anew; a refused refresh token is dropped.
        /// </summary>
        public KeyValuePair<string, string> GetAuthorizationHeader(HttpClient client)
        {
            lock (tokenLock)
            {
                if (accessToken == null || DateTime.UtcNow >= expiresUtc)
                {
                    RequestToken(client);
                }

                // With AccessTokenHeader "Authorization" and prefix "Bearer", token "abc" gives
                // ("Authorization", "Bearer abc"); an empty prefix gives " abc", which Trim turns
                // into "abc".
                return new KeyValuePair<string, string>(Settings.TokenHeader.AccessTokenHeader, $"{Settings.TokenHeader.AccessTokenPrefix} {accessToken}".Trim());
            }
        }

        private void RequestToken(HttpClient client)
        {
            // The first request always uses GrantType, because no refresh token has arrived yet.
            var refresh = Settings.UseRefreshTokens && !string.IsNullOrEmpty(refreshToken);
            var fields = new Dictionary<string, string> { ["grant_type"] = refresh ? "refresh_token" : Settings.GrantType };
            if (refresh)
            {
                fields["refresh_token"] = refreshToken;
            }
            else
            {
                // Scope and user credentials go only with a full grant, never with a refresh.
                if (!string.IsNullOrEmpty(Settings.Scope))
                {
                    fields["scope"] = Settings.Scope;
                }

                // Only the grant type "password" carries the user name and password; any other
                // grant type sends just the client fields.
                if (Settings.GrantType == "password")
                {
                    fields["username"] = Settings.User.Username;
                    fields["password"] = Settings.User.Password;
                }
            }

            var request = new HttpRequestMessage(HttpMethod.Post, Settings.AuthorizationUrl);
            // The Basic value is Base64 of UTF-8 "id:secret"; for example, client "app" with
            // secret "s3" gives "YXBwOnMz".
            if (Settings.CredentialsLocation == CredentialsLocation.BasicAuthHeader)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Settings.Client.ClientId}:{Settings.Client.ClientSecret}")));
            }
            else
            {
                fields["client_id"] = Settings.Client.ClientId;
                fields["client_secret"] = Settings.Client.ClientSecret;
            }

            request.Content = new FormUrlEncodedContent(fields);
            // Sent synchronously on the client that is passed in, which is the same client that
            // carries the data requests.
            using (var response = client.Send(request))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // A refused refresh clears the refresh token and tries the full grant. Because
                    // refreshToken is then null, that second call cannot refresh again; it throws
                    // if it fails too.
                    if (refresh)
                    {
                        refreshToken = null;
                        RequestToken(client);
                        return;
                    }

                    throw new FetchingResourcesException($"Access token request to {Settings.AuthorizationUrl} failed with HTTP status {(int)response.StatusCode} {response.ReasonPhrase}.");
                }

                var token = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                // Read as seconds: 3600 makes the token expire one hour from now. A missing field
                // gives null, which means no expiry.
                var expiresIn = token[Settings.ResponseFields.ExpiresField]?.ToObject<double?>();
                // A missing access token field leaves accessToken null, so the header carries only
                // the prefix and the next call requests a token again.
                accessToken = token[Settings.ResponseFields.AccessTokenResponseField]?.ToString();
                expiresUtc = expiresIn.HasValue ? DateTime.UtcNow.AddSeconds(expiresIn.Value) : DateTime.MaxValue;
                // The previous refresh token is kept when the response does not send a new one.
                refreshToken = token[Settings.ResponseFields.RefreshTokenField]?.ToString() ?? refreshToken;
            }
        }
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
