/*
 * EnumMember names API_KEY and OAUTH2 "ApiKey" and "OAuth2" for serializers that honour it.
 */
using System.Runtime.Serialization;

namespace Fenleno.RestDataProvider
{
    public enum ServiceAuthorization
    {
        None,
        Basic,
        Digest,
        NTLM,
        [EnumMember(Value = "ApiKey")]
        API_KEY,
        [EnumMember(Value = "OAuth2")]
        OAUTH2
    }
}
