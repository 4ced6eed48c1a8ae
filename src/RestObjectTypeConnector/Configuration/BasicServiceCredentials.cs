/*
 * Holds the user name, password and domain stored for Basic, Digest and NTLM service
 * authorization. It turns them into a network credential for outgoing requests.
 */
namespace Fenleno.RestObjectTypeConnector.Configuration
{
    using MFiles.VAF.Configuration;
    using System.Net;
    using System.Runtime.Serialization;

    [DataContract]
    public class BasicServiceCredentials
    {
        /// <summary>
        /// Returns null when the username is null, empty or whitespace, so a blank username means
        /// no credential at all. Otherwise the password and domain are passed as stored, empty
        /// strings included.
        /// </summary>
        public NetworkCredential ToNetworkCredential()
            => string.IsNullOrWhiteSpace(ServiceUsername) ? null :
                new NetworkCredential(ServiceUsername, ServicePassword, ServiceDomain);

        [DataMember(Order = 1, Name = "Domain")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = false, DefaultValue = "", Label = "Domain")]
        public string ServiceDomain { get; set; } = "";

        [DataMember(Order = 1, Name = "Username")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = false, DefaultValue = "", Label = "Username")]
        public string ServiceUsername { get; set; } = "";

        [DataMember(Order = 2, Name = "Password")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator, IsPassword = true)]
        [JsonConfEditor(IsRequired = false, DefaultValue = "", Label = "Password")]
        public string ServicePassword { get; set; } = "";
    }
}
