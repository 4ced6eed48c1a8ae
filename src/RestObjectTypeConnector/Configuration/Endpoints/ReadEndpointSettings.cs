/*
 * Configures how objects are read: one or more URLs, an optional body for POST or PUT, a delta
 * refresh section and a response transformation that extracts an array of objects. It overrides
 * the URL, method and transformation fields only to change editor labels, defaults and visibility.
 * It overrides ToDataProviderEndpoints so that the body and resolved URL variables reach the data
 * provider. The vault passed in is used only when ChildrenSupport is on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.RestDataProvider;
using Fenleno.RestObjectTypeConnector.Configuration.Delta;
using Fenleno.RestObjectTypeConnector.Configuration.Variables;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.RestObjectTypeConnector.Configuration.Endpoints
{
    [DataContract]
    public class ReadEndpointSettings : EndpointsSettings
    {
        [DataMember(Order = 1, Name = "Urls")]
        [Security(
            ViewBy = SecurityAttribute.UserLevel.Administrators,
            ChangeBy = SecurityAttribute.UserLevel.SupportAndAdministrators)]
        [JsonConfEditor(IsRequired = true, Label = "URLs", ChildName = "URL", HelpText = "Read endpoint URLs.")]
        public override IEnumerable<string> Urls { get; set; }

        /// <summary>
        /// Controls whether DeltaRefresh appears in the editor, through its DataMember name
        /// DeltaEnabled.
        /// </summary>
        [DataMember(Order = 7, Name = "DeltaEnabled")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(Label = "Delta refresh enabled", DefaultValue = false, HelpText = "Enable date refresh.")]
        public bool DeltaEnabled { get; set; } = false;

        [DataMember(Order = 4, Name = "HttpMethod")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(IsRequired = false, DefaultValue = "GET", Label = "Http method", HelpText = "Http method.", TypeEditor = "options", Options = "{selectOptions:[\"GET\",\"POST\",\"PUT\",\"DELETE\"]}")]
        public override string HttpMethod { get; set; } = "GET";

        /// <summary>
        /// Shown only when the sibling HttpMethod is POST or PUT. The value is still stored and
        /// passed to the data provider whatever the method.
        /// </summary>
        [DataMember(Order = 5, Name = "Body")]
        [Security(
            ViewBy = SecurityAttribute.UserLevel.Administrators,
            ChangeBy = SecurityAttribute.UserLevel.SupportAndAdministrators)]
        [MultilineTextEditor(IsRequired = false, DefaultValue = "", Label = "HTTP Body", HelpText = "Optional HTTP body.", ShowWhen = ".parent._children{ .key == 'HttpMethod' && (.value == 'POST' || .value == 'PUT') }")]
        public string Body { get; set; } = "";

        /// <summary>
        /// Overridden to make the flag visible in the editor, where the base hides it.
        /// </summary>
        [DataMember(Order = 10, Name = "DataTransformation")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(Label = "Data transformation", DefaultValue = false, Hidden = false, HelpText = "Optional JsonPath / Xpath transformation that will extract array of objects from HTTP response.")]
        public override bool Transformation { get; set; } = false;

        [DataMember(Order = 8, Name = "DeltaRefresh")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(Label = "Delta refresh", Hidden = true, ShowWhen = ".parent._children{.key == 'DeltaEnabled' && .value == true }", HelpText = "Delta refresh configuration.")]
        public DeltaConfiguration DeltaRefresh { get; set; } = new DeltaConfiguration();

        [DataMember(Order = 11, Name = "DataTransformationExpression")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(Label = "Transformation expression", IsRequired = false, DefaultValue = "", Hidden = true, ShowWhen = ".parent._children{.key == 'DataTransformation' && .value == true }", HelpText = "JsonPath / Xpath expression returning array of objects.")]
        public override string TransformationExpression { get; set; } = "";

        /// <summary>
        /// With ChildrenSupport on, URL variables are resolved against the vault into a sequence of
        /// dictionaries. Otherwise an empty sequence is passed and the vault is not used.
        /// Pagination is chosen as in the base. For query parameters [null, page with IsPagination,
        /// size], null is dropped, page becomes the pagination pair, and its ContinueOnError and
        /// MaxPaginationValue are used. With no pagination parameter the defaults are true and 500.
        /// </summary>
        public override DataProviderEndpoints ToDataProviderEndpoints(Vault vault) =>
            new DataProviderEndpoints(
                HttpMethod,
                Body,
                Urls,
                ChildrenSupport ? ResolveHelpers.ResolveUrlVariables(vault, UrlVariables) : Enumerable.Empty<Dictionary<string, string>>(),
                QueryParameters?.Where(kvp => kvp != null).Select(kvp => kvp.ToKeyValuePair()).ToList(),
                QueryParameters?.Where(kvp => kvp != null)?.FirstOrDefault(kvp => kvp.IsPagination)?.ToKeyValuePair() ?? null,
                Headers?.Where(kvp => kvp != null).Select(kvp => kvp.ToKeyValuePair()).ToList(),
                Transformation, TransformationExpression,
                QueryParameters?.Where(kvp => kvp != null)?.FirstOrDefault(kvp => kvp.IsPagination)?.ContinueOnError ?? true,
                QueryParameters?.Where(kvp => kvp != null)?.FirstOrDefault(kvp => kvp.IsPagination)?.MaxPaginationValue ?? 500);
    }
}
