/*
 * Configures the request that updates an object: a single URL, which defaults to empty, and an
 * HTTP method, which defaults to PUT. Children support and URL variables are hidden from the
 * editor. It adds no conversion of its own, so EndpointSettings.ToDataProviderEndpoint builds the
 * request from these values.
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
    public class UpdateEndpointSettings : EndpointSettings
    {
        [DataMember(Order = 2, Name = "ChildrenSupport")]
        [Security(
            ViewBy = SecurityAttribute.UserLevel.Administrators,
            ChangeBy = SecurityAttribute.UserLevel.SupportAndAdministrators)]
        [JsonConfEditor(DefaultValue = false, Hidden = true, Label = "Children support", HelpText = "When enabled you will be able to fetch entities that are depended on their parent entities in M-Files vault. Eg. url.com/parentResources/<parentResourceId>/childResources/.")]
        public override bool ChildrenSupport { get; set; } = false;

        /// <summary>
        /// Not required here, unlike the base Url, so an update endpoint can be left blank in
        /// configuration.
        /// </summary>
        [DataMember(Order = 1, Name = "Url")]
        [Security(
            ViewBy = SecurityAttribute.UserLevel.Administrators,
            ChangeBy = SecurityAttribute.UserLevel.SupportAndAdministrators)]
        [JsonConfEditor(IsRequired = false, DefaultValue = "", Label = "URL", HelpText = "Update endpoint URL. Item id will be appended at the end of this url automatically.")]
        public override string Url { get; set; } = "";

        /// <summary>
        /// Hidden and without the base ShowWhen, so the list is not offered in the editor even when
        /// ChildrenSupport is set.
        /// </summary>
        [DataMember(Order = 3, Name = "UrlVariables")]
        [Security(
            ViewBy = SecurityAttribute.UserLevel.Administrators,
            ChangeBy = SecurityAttribute.UserLevel.SupportAndAdministrators)]
        [JsonConfEditor(Label = "URL Variables", Hidden = true, ChildName = "URL Variable", HelpText = "Dynamic URL variables that are used for fetching children of the resource(s) already existing in the Vault using their IDs.")]
        public override IEnumerable<UrlVariable> UrlVariables { get; set; } = new List<UrlVariable>();

        /// <summary>
        /// Overrides the base default of GET so that a new update endpoint sends PUT.
        /// </summary>
        [DataMember(Order = 4, Name = "HttpMethod")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(IsRequired = false, DefaultValue = "PUT", Label = "Http method", HelpText = "Http method.", TypeEditor = "options", Options = "{selectOptions:[\"GET\",\"POST\",\"PUT\",\"DELETE\"]}")]
        public override string HttpMethod { get; set; } = "PUT";
    } // class
} // namespace
