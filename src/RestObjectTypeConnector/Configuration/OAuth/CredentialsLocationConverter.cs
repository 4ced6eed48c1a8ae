using System;
using Fenleno.RestDataProvider.Credentials;

namespace Fenleno.RestObjectTypeConnector.Configuration.OAuth
{
    /// <summary>
    /// Conversion to and from Fenleno.RestDataProvider.Credentials.OAuth2Credentials.CredentialsLocation bound to json editor settings
    /// </summary>
    public static class CredentialsLocationExtensions
    {
        /// <summary>
        /// Convert json editor bound credentials locations to and from Fenleno.RestDataProvider.Credentials.OAuth2Credentials.CredentialsLocation
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static OAuth2Credentials.CredentialsLocation Convert(this CredentialsLocation location)
        {
            return location switch
            {
                OAuth.CredentialsLocation.RequestBody => OAuth2Credentials.CredentialsLocation.RequestBody,
                OAuth.CredentialsLocation.BasicAuthHeader => OAuth2Credentials.CredentialsLocation.BasicAuthHeader,
                _ => throw new ArgumentOutOfRangeException(nameof(location), location, $"Invalid credentials location: {location}")
            };
        }
    }
}
