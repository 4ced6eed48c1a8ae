/*
 * Defines the root of the connector configuration: data format, authorization, credential blocks,
 * the four endpoints, advanced settings, column definitions and logging. Each part is serialized
 * by data contract name and order and shown in the configuration editor. The editor's ShowWhen
 * expressions reveal only the credential block that matches the chosen ServiceAuthorization value,
 * and the XML block only when the format is Xml. Column entries are turned lazily into
 * ColumnDefinition objects with consecutive ordinals. NameIsPath uses those ordinals to find the
 * source entry again, so both must filter entries the same way.
 */
namespace Fenleno.RestObjectTypeConnector.Configuration
{
    using MFiles.Extensibility.ExternalObjectTypes;
    using MFiles.VAF.Configuration;
    using RestDataProvider;
    using Serilog;
    using Serilog.Events;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using Fenleno.RestObjectTypeConnector.Configuration.Endpoints;
    using Fenleno.RestObjectTypeConnector.Configuration.OAuth;

    [DataContract]
    [JsonConfEditor]
    public class ConfigurationRoot
    {
        [DataMember(Order = 0, Name = "DataFormat")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "Service data format", IsRequired = false, DefaultValue = DataFormat.Csv, HelpText = "Service data format.")]
        public DataFormat DataFormat { get; set; }

        [DataMember(Order = 1, Name = "XmlFormatSettings")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = false, Label = "Xml settings", HelpText = "Optional xml settings.", Hidden = true, ShowWhen = ".parent._children{ .key == 'DataFormat' && .value == 'Xml' }")]
        public XmlFormatSettings XmlFormatSettings { get; set; } = new XmlFormatSettings();

        /// <summary>
        /// Selects the credential scheme; IsBasicAuth and the ShowWhen expressions of the three
        /// credential properties below all key off this value.
        /// </summary>
        [DataMember(Order = 11, Name = "ServiceAuthorization")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = false, Label = "Service authorization", HelpText = "Optional service authorization.")]
        public ServiceAuthorization ServiceAuthorization { get; set; }

        /// <summary>
        /// Shared by Basic, Digest and NTLM, the same three values IsBasicAuth accepts.
        /// </summary>
        [DataMember(Order = 12, Name = "BasicServiceCredentials")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = false, Label = "Service authorization credentials", HelpText = "Optional service credentials.", Hidden = true, ShowWhen = ".parent._children{ .key == 'ServiceAuthorization' && (.value == 'Basic' || .value == 'Digest' || .value == 'NTLM') }")]
        public BasicServiceCredentials BasicServiceCredentials { get; set; } = new BasicServiceCredentials();

        [DataMember(Order = 12, Name = "ApiKeyServiceCredentials")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = false, Label = "Service authorization credentials", HelpText = "Optional service credentials.", Hidden = true, ShowWhen = ".parent._children{ .key == 'ServiceAuthorization' && .value == 'ApiKey' }")]
        public ApiKeyServiceCredentials ApiKeyServiceCredentials { get; set; } = new ApiKeyServiceCredentials();

        [DataMember(Order = 12, Name = "Oauth2ServiceCredentials")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = false, Label = "Service authorization credentials", HelpText = "Optional service credentials.", Hidden = true, ShowWhen = ".parent._children{ .key == 'ServiceAuthorization' && .value == 'OAuth2' }")]
        public OAuth2ServiceCredentials OAuth2ServiceCredentials { get; set; } = new OAuth2ServiceCredentials();

        /// <summary>
        /// The only required endpoint; autoExpand opens it expanded in the editor.
        /// </summary>
        [DataMember(Order = 22, Name = "ReadEndpoint")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = true, Options = "{\"autoExpand\":true}", Label = "Read endpoint", HelpText = "Endpoint for objects retrieval.")]
        public ReadEndpointConfiguration ReadEndpoint { get; set; } = new ReadEndpointConfiguration();

        [DataMember(Order = 23, Name = "InsertEndpoint")]
        [JsonConfEditor(IsRequired = false, Label = "Insert endpoint", HelpText = "Endpoint for objects creation.")]
        public CreateEndpointConfiguration InsertEndpoint { get; set; } = new CreateEndpointConfiguration();

        [DataMember(Order = 24, Name = "UpdateEndpoint")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = false, Label = "Update endpoint", HelpText = "Endpoint for object update.")]
        public UpdateEndpointConfiguration UpdateEndpoint { get; set; } = new UpdateEndpointConfiguration();

        [DataMember(Order = 25, Name = "DeleteEndpoint")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = false, Label = "Delete endpoint", HelpText = "Endpoint for object deletion.")]
        public DeleteEndpointConfiguration DeleteEndpoint { get; set; } = new DeleteEndpointConfiguration();

        [DataMember(Order = 30, Name = "AdvancedSettings")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = false, Label = "Advanced settings", HelpText = "Advanced connector settings.")]
        public AdvancedSettings AdvancedSettings { get; set; } = new AdvancedSettings();

        [DataMember(Order = 31, Name = "ColumnDefinitions")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = true, Label = "Column definitions", HelpText = "Service column definitions.", ChildName = "Column definition")]
		public IEnumerable<ColumnDefinitionConfiguration> ColumnDefinitionsConfiguration { get; set; }

        /// <summary>
        /// Not serialized and recomputed on every enumeration. It yields nothing when the type
        /// mapping table or the configured entries are null. Entries failing IsDefined are skipped
        /// without using up an ordinal, so ordinals stay consecutive from 0: for entries [A, null,
        /// C], A gets 0 and C gets 1.
        /// </summary>
        [IgnoreDataMember]
		public IEnumerable<ColumnDefinition> ColumnDefinitions
		{
			get
			{
				if (TypeMappings.TypeNameToColumnType is not null && ColumnDefinitionsConfiguration is not null)
				{
					// Starts at -1 because it is pre-incremented, which makes the first yielded
					// column ordinal 0.
					var ordinal = -1;
					foreach (var def in ColumnDefinitionsConfiguration)
					{
						if (IsDefined(def))
						{
							// The column type is looked up by the entry's type name in
							// TypeMappings.TypeNameToColumnType.
							yield return new ColumnDefinition
							{
								Name = def.Name,
								Ordinal = ++ordinal,
								Type = TypeMappings.TypeNameToColumnType[def.Type]
							};
						}
					}
				}
			}
		}

		/// <summary>
		/// An entry counts only when it is non-null, passes its own IsValid check and names a type;
		/// ColumnDefinitions and NameIsPath both rely on this same filter.
		/// </summary>
		private static bool IsDefined(ColumnDefinitionConfiguration def) => def is not null && def.IsValid() && def.Type is not null;

		/// <summary>
		/// Maps a column back to its configuration entry by filtering with IsDefined and taking the
		/// element at the column's ordinal. This works because ColumnDefinitions numbered that same
		/// filtered sequence: with entries [A, null, C], ordinal 1 resolves to C. Returns false for
		/// a null column, a null entry list or an ordinal past the filtered list.
		/// </summary>
		public bool NameIsPath(ColumnDefinition columnDefinition)
		{
			if (columnDefinition is not null)
			{
				return ColumnDefinitionsConfiguration?.Where(IsDefined).ElementAtOrDefault(columnDefinition.Ordinal)?.NameIsPath ?? false;
			}

			return false;
		}

		/// <summary>
		/// True for the three schemes that use BasicServiceCredentials; ApiKey, OAuth2 and any
		/// other value return false.
		/// </summary>
		public bool IsBasicAuth() => ServiceAuthorization == ServiceAuthorization.Basic ||
			ServiceAuthorization == ServiceAuthorization.Digest ||
			ServiceAuthorization == ServiceAuthorization.NTLM;

		[DataMember(Order = 32, Name = "Logging")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(IsRequired = false, Label = "Logging", HelpText = "Logging configuration.")]
        public LoggingConfiguration Logging { get; set; } = new LoggingConfiguration();
    }

    /// <summary>
    /// Root node names for XML request bodies; the editor shows them only when DataFormat is Xml.
    /// </summary>
    public class XmlFormatSettings
    {
        /// <summary>
        /// Passes the insert root node name first and the update root node name second to the data
        /// provider settings constructor.
        /// </summary>
        public DataProviderXmlFormatSettings ToDataProviderXmlFormatSettings() => new DataProviderXmlFormatSettings(InsertRootNode, UpdateRootNode);

        [DataMember(Order = 1, Name = "InsertRootNode")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "Insert operation root node name", IsRequired = false, DefaultValue = "object", HelpText = "Root node name in insert request.")]
        public string InsertRootNode { get; set; } = "object";

        [DataMember(Order = 3, Name = "UpdateRootNode")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "Update operation root node name", IsRequired = false, DefaultValue = "object", HelpText = "Root node name in update request.")]
        public string UpdateRootNode { get; set; } = "object";
    }
}
