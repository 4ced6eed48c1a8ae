/*
 * Holds the vault-editable settings for an OAuth token request. DataContract serializes them under
 * the listed member names, and the VAF JSON configuration editor displays them, with admin levels
 * set per field. GrantTypeString turns the grant type into its grant_type body value.
 * CredentialsLocation is mapped to the data provider's enum by
 * CredentialsLocationExtensions.Convert, which throws ArgumentOutOfRangeException for any value
 * other than RequestBody or BasicAuthHeader.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.RestDataProvider.Credentials;

namespace Fenleno.RestObjectTypeConnector.Configuration.OAuth
{
    [DataContract]
    public class AuthorizationRequestSettings
    {
        
        /// <summary>
        /// 'Grant_Type' authorization requeest parameters.
        /// </summary>
        [DataMember(Order = 1, Name = "GrantType")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Grant type", HelpText = "Required. OAuth grant type to use. This value wil be sent as grant_type body parameter in authorization request.")]
        public GrantType GrantType { get; set; }
        /// <summary>
        /// Returns "client_credentials" for ClientCredentials and "password" for Password. Any
        /// other enum value falls to the discard arm and yields null, so a caller can receive null
        /// here.
        /// </summary>
        public string GrantTypeString()
        {
            return GrantType switch
            {
                GrantType.ClientCredentials => "client_credentials",
                GrantType.Password => "password",
                _ => null,
            };
        }


        /// <summary>
        /// Stricter than the other fields: only a system admin may change it, and vault admins may
        /// only view it. The default points at localhost, so it has to be set before real use.
        /// </summary>
        [DataMember(Order = 1, Name = "AuthorizationUrl")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = true, Label = "Authorization url", HelpText = "Endpoint that will be invoked in order to acquire access token.")]
        public string AuthorizationUrl { get; set; } = "https://localhost/auth";


        [DataMember(Order = 2, Name = "ClientId")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, DefaultValue = "", Label = "Client id")]
        public string ClientId { get; set; } = "";


        [DataMember(Order = 3, Name = "ClientSecret")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Client secret", DefaultValue = "")]
        public string ClientSecret { get; set; } = "";


        /// <summary>
        /// Username and Password are hidden in the editor unless the sibling GrantType entry equals
        /// 'Password', which matches the password grant. While hidden, they keep their values, with
        /// empty strings as defaults.
        /// </summary>
        [DataMember(Order = 11, Name = "Username")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Username", DefaultValue = "", Hidden=true, ShowWhen =".parent._children{ .key == 'GrantType' && .value == 'Password' }")]
        public string Username { get; set; } = "";


        [DataMember(Order = 12, Name = "Password")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Password", DefaultValue = "", Hidden = true, ShowWhen = ".parent._children{ .key == 'GrantType' && .value == 'Password' }")]
        public string Password { get; set; } = "";


        [DataMember(Order = 13, Name = "Scope")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Scope", DefaultValue = "", HelpText = "Optional scope of the access request.")]
        public string Scope { get; set; } = "";


        /// <summary>
        /// The editor default and the property initializer both select BasicAuthHeader. The value
        /// reaches the data provider only through the Convert extension.
        /// </summary>
        [DataMember(Order = 14, Name = "CredentialsLocation")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, DefaultValue = OAuth.CredentialsLocation.BasicAuthHeader, Label = "Credentials location", HelpText = "Whether to send credentials used to acquire access token as Basic Auth in HTTP header or as plain text value in request body.")]
        public CredentialsLocation CredentialsLocation { get; set; } = CredentialsLocation.BasicAuthHeader;
    }
}
