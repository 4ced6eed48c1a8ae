/*
 * Adds a single URL to the shared endpoint fields and converts them into a DataProviderEndpoint
 * for one request.
 */
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.RestDataProvider;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.RestObjectTypeConnector.Configuration.Endpoints
{
    [DataContract]
    public abstract class EndpointSettings : EndpointSettingsBase
    {
        [DataMember(Order = 1, Name = "Url")]
        [Security(
            ViewBy = SecurityAttribute.UserLevel.Administrators,
            ChangeBy = SecurityAttribute.UserLevel.SupportAndAdministrators)]
        [JsonConfEditor(IsRequired = true, Label = "URL", HelpText = "Endpoint URL.")]
        public virtual string Url { get; set; }

        /// <summary>
        /// Null entries in QueryParameters and Headers are dropped before each entry is converted
        /// with ToKeyValuePair. If either collection is itself null, null is passed on instead of a
        /// list.
        /// </summary>
        public virtual DataProviderEndpoint ToDataProviderEndpoint(Vault vault) =>
            new DataProviderEndpoint(
                HttpMethod,
                null,
                Url,
                QueryParameters?.Where(kvp => kvp != null).Select(kvp => kvp.ToKeyValuePair()).ToList(),
                Headers?.Where(kvp => kvp != null).Select(kvp => kvp.ToKeyValuePair()).ToList(),
                Transformation,
                TransformationExpression);
    }
}
