/*
 * Holds the request fields shared by every endpoint kind: HTTP method, query parameters, headers,
 * URL variables for child entities, and an optional JSONPath or XPath transformation of the
 * response. Subclasses override the virtual members to change defaults and editor attributes, then
 * convert the values into the data provider's endpoint types. The Security attributes limit who
 * may view or change each field. ShowWhen expressions make some fields appear only when a sibling
 * flag is on.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.RestDataProvider;
using Fenleno.RestObjectTypeConnector.Configuration.Variables;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.RestObjectTypeConnector.Configuration.Endpoints
{
    [DataContract]
    public abstract class EndpointSettingsBase
    {
        [DataMember(Order = 2, Name = "ChildrenSupport")]
        [Security(
            ViewBy = SecurityAttribute.UserLevel.Administrators,
            ChangeBy = SecurityAttribute.UserLevel.SupportAndAdministrators)]
        [JsonConfEditor(DefaultValue = false, Label = "Support child entities", HelpText = "When enabled you will be able to fetch entities that are depended on their parent entities in M-Files vault. Eg. url.com/parentResources/<parentResourceId>/childResources/.")]
        public virtual bool ChildrenSupport { get; set; } = false;

        [DataMember(Order = 10, Name = "DataTransformation")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(Label = "Data transformation", DefaultValue = false, Hidden = true, HelpText = "Optional JsonPath / Xpath HTTP response transformation. JSONPath when Data format is Json and XPath when Data format is Xml.")]
        public virtual bool Transformation { get; set; } = false;

        /// <summary>
        /// Shown only when the sibling with key ChildrenSupport is true, so that key must match the
        /// DataMember name of ChildrenSupport. The list starts empty rather than null.
        /// </summary>
        [DataMember(Order = 3, Name = "UrlVariables")]
        [Security(
            ViewBy = SecurityAttribute.UserLevel.Administrators,
            ChangeBy = SecurityAttribute.UserLevel.SupportAndAdministrators)]
        [JsonConfEditor(Label = "URL Variables", ShowWhen = ".parent._children{ .key == 'ChildrenSupport' && .value == true }", Hidden = true, ChildName = "URL Variable", HelpText = "URL Variables.")]
        public virtual IEnumerable<UrlVariable> UrlVariables { get; set; } = new List<UrlVariable>();

        [DataMember(Order = 4, Name = "HttpMethod")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(IsRequired = false, DefaultValue = "GET", Label = "Http method", HelpText = "Http method.", TypeEditor = "options", Options = "{selectOptions:[\"GET\",\"POST\",\"PUT\",\"DELETE\"]}")]
        public virtual string HttpMethod { get; set; } = "GET";

        /// <summary>
        /// Not virtual, so every endpoint kind stores query parameters the same way. An entry can
        /// be marked IsPagination, and the conversions in EndpointsSettings and
        /// ReadEndpointSettings pick the first such entry.
        /// </summary>
        [DataMember(Order = 5, Name = "QueryParameters")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(Label = "Query parameters", ChildName = "Query parameter", HelpText = "Query string parameters.")]
        public IEnumerable<KeyValuePairWithPagination> QueryParameters { get; set; } = new List<KeyValuePairWithPagination>();

        [DataMember(Order = 6, Name = "Headers")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(Label = "Headers", ChildName = "HTTP header", HelpText = "HTTP headers to send with the request.")]
        public IEnumerable<KeyValuePair> Headers { get; set; } = new List<KeyValuePair>();

        /// <summary>
        /// Its ShowWhen refers to the key DataTransformation, which is the DataMember name of
        /// Transformation rather than the property name. Renaming either side breaks the link.
        /// </summary>
        [DataMember(Order = 11, Name = "DataTransformationExpression")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(Label = "Transformation expression", IsRequired = false, DefaultValue = "", Hidden = true, ShowWhen = ".parent._children{.key == 'DataTransformation' && .value == true }", HelpText = "Transformation expression. JSONPath when Data format is Json and XPath when Data format is Xml.")]
        public virtual string TransformationExpression { get; set; } = "";
    }
}
