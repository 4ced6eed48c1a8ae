using System;
using System.Linq;
using System.Threading;
using Fenleno.RestObjectTypeConnector.Configuration;
using MFiles.Extensibility.Applications;
using MFiles.Extensibility.ExternalObjectTypes;
using MFiles.Extensibility.Framework.ExternalObjectTypes;
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Fenleno.RestObjectTypeConnector.Tests
{
	/// <summary>
	/// Starts the application as the host does and opens connections with configurations read from JSON.
	/// </summary>
	public class Connector
	{
		/// <summary>
		/// File logging is off. The id and name columns are the ones Mapping names, and a test's
		/// ColumnDefinitions replace this list whole.
		/// </summary>
		public const string BaseConfiguration = """
			{
			  "DataFormat": "Json",
			  "Logging": { "File": { "Enabled": false } },
			  "ColumnDefinitions": [ { "Name": "id", "Type": "string" }, { "Name": "name", "Type": "string" } ]
			}
			""";

		public Connector(Vault vault = null)
		{
			Vault = vault ?? new Vault { Name = "Test vault", Guid = "{6A2D5C36-0F1B-4D7B-9F39-2B1C8A1E0E11}" };
			Context = new HostOperationContext { TransactionVault = Vault };
			Application = new Application();
			Application.Initialize(Context, new HostApplicationContext { PermanentVault = Vault, Name = "REST", Guid = Guid.NewGuid() });
			// Single throws unless the initialized application registers exactly one DataSource.
			DataSource = Application.Services.OfType<DataSource>().Single();
		}

		public Vault Vault { get; }

		public HostOperationContext Context { get; }

		public Application Application { get; }

		public DataSource DataSource { get; }

		/// <summary>
		/// Only name is written on insert and update. Other columns, such as note in the write
		/// tests, are left out of the body.
		/// </summary>
		public const string Mapping = """[ { "SourceColumnName": "id", "MappingType": "ID" }, { "SourceColumnName": "name", "Insert": true, "Update": true } ]""";

		/// <summary>
		/// A configuration as the host reads it: the custom part is the base one with each group of members merged over it in turn.
		/// </summary>
		public static ExternalObjectTypeConfiguration<ConfigurationRoot> Configuration(string mapping, params string[] members)
		{
			var root = JObject.Parse(BaseConfiguration);
			// Each member group is wrapped in braces and merged in order. Objects merge key by
			// key, so a later group overrides only the keys it names, while arrays are replaced
			// whole.
			foreach (var part in members)
				root.Merge(JObject.Parse("{" + part + "}"), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
			var configuration = new JObject
			{
				["Enabled"] = true,
				["Declaration"] = new JObject { ["DisplayName"] = "Projects" },
				["ColumnMapping"] = JArray.Parse(mapping),
				["CustomConfiguration"] = root
			};
			return JsonConvert.DeserializeObject<ExternalObjectTypeConfiguration<ConfigurationRoot>>(configuration.ToString());
		}

		public IExternalObjectTypeConnection Open(params string[] members) => DataSource.OpenConnection(Configuration(Mapping, members), CancellationToken.None);

		/// <summary>
		/// The read endpoint member with the URL and the given settings members.
		/// </summary>
		public static string Read(string url, string settings = "") => $$"""
			"ReadEndpoint": { "Settings": { "Urls": [ "{{url}}" ] {{(settings == "" ? "" : ", " + settings)}} } }
			""";
	}
}
