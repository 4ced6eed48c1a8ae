/*
 * Holds a refresh-token switch and the configurable names of the fields to read from an OAuth
 * token response. DataContract serializes the settings, and the VAF configuration editor shows
 * them for vault admins to change.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.RestObjectTypeConnector.Configuration.OAuth
{
    [DataContract]
    public class AuthorizationResponseSettings
    {
        [DataMember(Order = 4, Name = "UseRefreshTokens")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Has refresh tokens?", DefaultValue = false)]
        public bool UseRefreshTokens { get; set; } = false;


        /// <summary>
        /// Serialized as AccessTokenField rather than under the property name. Renaming the
        /// property keeps stored configuration readable, but changing Name would not.
        /// </summary>
        [DataMember(Order = 1, Name = "AccessTokenField")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Access token field", DefaultValue = "access_token")]
        public string AccessTokenResponseField { get; set; } = "access_token";


        [DataMember(Order = 3, Name = "ExpiresField")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Expires field", DefaultValue = "expires_in")]
        public string ExpiresResponseField { get; set; } = "expires_in";


        /// <summary>
        /// Hidden unless the sibling UseRefreshTokens entry is true. The property keeps its value
        /// either way.
        /// </summary>
        [DataMember(Order = 4, Name = "RefreshTokenField")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Refresh token field", DefaultValue = "refresh_token", Hidden = true, ShowWhen = ".parent{ ._children{.key == 'UseRefreshTokens' && .value == true } }")]
        public string RefreshTokenResponseField { get; set; } = "refresh_token";
    }
}
