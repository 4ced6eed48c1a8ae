/*
 * Defines the editor-bound configuration for the create and delete endpoints. Each configuration
 * pairs a CanExecute switch, stored as CanCreate or CanDelete, with a Settings object that the
 * editor shows only while that switch is true. CreateEndpointSettings adds the create URL, hidden
 * children and URL-variable fields, an HTTP method defaulting to POST, and an optional chain for
 * extracting the created object's id from the response. The DataMember Name values are the keys in
 * the stored configuration JSON, and several ShowWhen expressions refer to them by those names.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.RestObjectTypeConnector.Configuration.Variables;

namespace Fenleno.RestObjectTypeConnector.Configuration.Endpoints
{
    [DataContract]
    public class CreateEndpointConfiguration : Endpoint<CreateEndpointSettings>
    {
        /// <summary>
        /// Serialized as CanCreate although the property is CanExecute; the ShowWhen on Settings
        /// matches on the key 'CanCreate', so changing this Name requires changing that expression
        /// too.
        /// </summary>
        [DataMember(Order = 0, Name = "CanCreate")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Is supported?", HelpText = "Controls whether objects can be created using this connection.")]
        public override bool CanExecute { get; set; }

        /// <summary>
        /// Hidden by default and revealed only when the sibling CanCreate value is true; the
        /// initializer gives a freshly constructed configuration a non-null settings object.
        /// </summary>
        [DataMember(Order = 1, Name = "Settings")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(Label = "Settings", IsRequired = false, Options = "{\"autoExpand\":true}", Hidden = true, ShowWhen =".parent._children{.key == 'CanCreate' && .value == true }")]
        public override CreateEndpointSettings Settings { get; set; } = new CreateEndpointSettings();
    }
    
    [DataContract]
    public class CreateEndpointSettings : EndpointSettings
    {
        /// <summary>
        /// Only system administrators may change the URL, while vault administrators may only view
        /// it; the same split applies to ChildrenSupport and UrlVariables.
        /// </summary>
        [DataMember(Order = 1, Name = "Url")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, DefaultValue ="", Label = "URL", HelpText = "Create endpoint URL.")]
        public override string Url { get; set; } = "";
        
        /// <summary>
        /// Marked Hidden with no ShowWhen condition, unlike the other hidden fields here, and
        /// defaults to false.
        /// </summary>
        [DataMember(Order = 2, Name = "ChildrenSupport")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(DefaultValue = false, Hidden = true, Label = "Children support", HelpText = "When enabled you will be able to fetch entities that are depended on their parent entities in M-Files vault. Eg. url.com/parentResources/<parentResourceId>/childResources/.")]
        public override bool ChildrenSupport { get; set; }

        /// <summary>
        /// Defaults to an empty list; ResolveHelpers.ResolveUrlVariables returns no variable
        /// combinations when the list is empty.
        /// </summary>
        [DataMember(Order = 3, Name = "UrlVariables")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(Label = "URL Variables", Hidden = true,
            ChildName = "URL Variable", HelpText = "Dynamic URL variables that are used for fetching children of the resource(s) already existing in the Vault using their IDs.")]
        public override IEnumerable<UrlVariable> UrlVariables { get; set; } = new List<UrlVariable>();

        /// <summary>
        /// The editor offers only GET, POST, PUT and DELETE; POST is the default both in the editor
        /// and in the property initializer.
        /// </summary>
        [DataMember(Order = 4, Name = "HttpMethod")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, DefaultValue = "POST", Label = "Http method", HelpText = "Http method.", 
            TypeEditor = "options", Options = "{selectOptions:[\"GET\",\"POST\",\"PUT\",\"DELETE\"]}")]
        public override string HttpMethod { get; set; } = "POST";

        /// <summary>
        /// Specific to create, so it is not an override; its key CanReturnIdOnInsert is what the
        /// DataTransformation field's ShowWhen tests.
        /// </summary>
        [DataMember(Order = 9, Name = "CanReturnIdOnInsert")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Can return id on insert?", HelpText = "Controls whether this connection returns created object id on insert.")]
        public bool CanReturnIdOnInsert { get; set; } = false;

        /// <summary>
        /// Shown only when CanReturnIdOnInsert is true; stored under the key DataTransformation,
        /// which the expression field below tests in turn.
        /// </summary>
        [DataMember(Order = 10, Name = "DataTransformation")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(Label = "Data transformation", DefaultValue = false, Hidden = true, ShowWhen = ".parent{ ._children{.key == 'CanReturnIdOnInsert' && .value == true } }",
            HelpText = "Optional JsonPath / Xpath transformation that will extract created object id from HTTP response.")]
        public override bool Transformation { get; set; } = false;

        /// <summary>
        /// Last link of the chain: visible only when DataTransformation is true, which itself needs
        /// CanReturnIdOnInsert to be true.
        /// </summary>
        [DataMember(Order = 11, Name = "DataTransformationExpression")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(Label = "Transformation expression", IsRequired = false, DefaultValue = "", Hidden = true, ShowWhen = ".parent._children{.key == 'DataTransformation' && .value == true }",
            HelpText = "JsonPath / Xpath expression returning object id.")]
        public override string TransformationExpression { get; set; } = "";
    }

    /// <summary>
    /// Mirrors the create configuration but uses DeleteEndpointSettings and the CanDelete key.
    /// </summary>
    [DataContract]
    public class DeleteEndpointConfiguration : Endpoint<DeleteEndpointSettings>
    {
        [DataMember(Order = 0, Name = "CanDelete")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Is supported?", HelpText = "Controls whether objects can be deleted using this connection.")]
        public override bool CanExecute { get; set; }

        /// <summary>
        /// The ShowWhen matches the key 'CanDelete', which is the serialized name of CanExecute
        /// above.
        /// </summary>
        [DataMember(Order = 1, Name = "Settings")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(Label = "Settings", IsRequired = false, Options = "{\"autoExpand\":true}", Hidden = true, ShowWhen = ".parent._children{.key == 'CanDelete' && .value == true }")]
        public override DeleteEndpointSettings Settings { get; set; } = new DeleteEndpointSettings();
    }
}
