/*
 * Adds a list of URLs to the shared endpoint fields and converts them into one
 * DataProviderEndpoints value that also carries pagination settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.RestDataProvider;
using Fenleno.RestObjectTypeConnector.Configuration.Variables;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.RestObjectTypeConnector.Configuration.Endpoints
{
    [DataContract]
    public abstract class EndpointsSettings : EndpointSettingsBase
    {
        [DataMember(Order = 1, Name = "Urls")]
        [Security(
            ViewBy = SecurityAttribute.UserLevel.Administrators,
            ChangeBy = SecurityAttribute.UserLevel.SupportAndAdministrators)]
        [JsonConfEditor(IsRequired = true, Label = "URLs", HelpText = "Endpoint URLs.")]
        public virtual IEnumerable<string> Urls { get; set; }

        /// <summary>
        /// Passes no URL variables, and null where ReadEndpointSettings passes its Body. Pagination
        /// comes from the first non-null query parameter with IsPagination set. With none, the
        /// pagination pair is null, ContinueOnError is true and the maximum pagination value is
        /// 500.
        /// </summary>
        public virtual DataProviderEndpoints ToDataProviderEndpoints(Vault vault) =>
            new DataProviderEndpoints(
                HttpMethod,
                null,
                Urls,
                Enumerable.Empty<Dictionary<string, string>>(),
                QueryParameters?.Where(kvp => kvp != null).Select(kvp => kvp.ToKeyValuePair()).ToList(),
                QueryParameters?.Where(kvp => kvp != null)?.FirstOrDefault(kvp => kvp.IsPagination)?.ToKeyValuePair() ?? null,
                Headers?.Where(kvp => kvp != null).Select(kvp => kvp.ToKeyValuePair()).ToList(),
                Transformation, TransformationExpression,
                QueryParameters?.Where(kvp => kvp != null)?.FirstOrDefault(kvp => kvp.IsPagination)?.ContinueOnError ?? true,
                QueryParameters?.Where(kvp => kvp != null)?.FirstOrDefault(kvp => kvp.IsPagination)?.MaxPaginationValue ?? 500);
    }
}
