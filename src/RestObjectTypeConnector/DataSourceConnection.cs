using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MFilesAPI;
using MFiles.Extensibility.ExternalObjectTypes;
using MFiles.Extensibility.Framework.ExternalObjectTypes;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Core;
using Fenleno.RestDataProvider;
using Fenleno.RestDataProvider.Exceptions;
using Fenleno.RestObjectTypeConnector.Configuration;

// ReSharper disable once CheckNamespace

namespace Fenleno.RestObjectTypeConnector
{
	/// <summary>
	/// One connection to the configured REST service. It builds its data provider from the custom
	/// configuration and turns each response into one or more data items.
	/// </summary>
	public class DataSourceConnection : ExternalObjectTypeConnectionBase
	{
		protected ExternalObjectTypeConfiguration<ConfigurationRoot> Config { get; set; }
		// ReSharper disable once MemberCanBeProtected.Global
		public Logger Log { get; }
		protected DataProvider DataProvider { get; set; }
		protected IColumnParser ColumnParser { get; set; }


		public DataSourceConnection(ExternalObjectTypeConfiguration<ConfigurationRoot> config, Vault vault, Logger logger, System.Threading.CancellationToken stopToken) : base(config, stopToken)
		{
			Log = logger;
			ColumnParser = new ColumnParser();
			Config = config;

			var customConfiguration = Config?.CustomConfiguration;
			// Without a custom configuration, DataProvider stays null. GetItems then throws, and
			// insert, update and delete do nothing.
			if (customConfiguration == null)
			{
				return;
			}

			Log?.Debug("Initializing data source connection for {ReadEndpoint}", Config?.CustomConfiguration?.ReadEndpoint?.Settings?.Urls);
			
			// Only endpoints whose CanExecute is true are passed. Only the credentials that match
			// the selected authorization kind are passed; the others are null.
			DataProvider = DataProviderFactory.CreateDataProvider(
				customConfiguration.DataFormat,
				customConfiguration.XmlFormatSettings.ToDataProviderXmlFormatSettings(),
				logger,
				vault,
				customConfiguration.ReadEndpoint?.Settings?.ToDataProviderEndpoints(vault),
				customConfiguration.InsertEndpoint?.CanExecute == true ? customConfiguration.InsertEndpoint?.Settings?.ToDataProviderEndpoint(vault) : null,
				customConfiguration.UpdateEndpoint?.CanExecute == true ? customConfiguration.UpdateEndpoint?.Settings?.ToDataProviderEndpoint(vault) : null,
				customConfiguration.DeleteEndpoint?.CanExecute == true ? customConfiguration.DeleteEndpoint?.Settings?.ToDataProviderEndpoint(vault) : null,
				customConfiguration.IsBasicAuth() ? customConfiguration.BasicServiceCredentials?.ToNetworkCredential() : null,
				customConfiguration.ServiceAuthorization == ServiceAuthorization.API_KEY ? customConfiguration.ApiKeyServiceCredentials?.ToDataProviderCredentials() : null,
				customConfiguration.ServiceAuthorization == ServiceAuthorization.OAUTH2 ? customConfiguration.OAuth2ServiceCredentials?.ToDataProviderCredentials() : null,
				customConfiguration?.AdvancedSettings?.TrustedHosts,
				customConfiguration?.AdvancedSettings?.UrlRemoveTrailingSlash ?? true
			);
		}

		public override void CloseConnectionImpl()
		{
			// Setting the provider to null after disposal makes a second close a no-op.
			DataProvider?.Dispose();
			DataProvider = null;
		}

		private JObject CreateDynamicObject(List<ColumnValue> values, Func<ColumnMappingData, bool> func = null)
		{
			// Mappings are keyed by source column name. When two mappings share a source column,
			// the later one wins.
			var columnMapping = new Dictionary<string, ColumnMappingData>();

			foreach (var c in Config?.ColumnMappingEx ?? new List<ColumnMappingData>())
			{
				if (!string.IsNullOrEmpty(c?.SourceColumnName))
				{
					columnMapping[c.SourceColumnName] = c;
				}
			}

			var obj = new Dictionary<string, object>();
			foreach (var value in values ?? new List<ColumnValue>())
			{
				// Only values whose column has a mapping are sent, and func then filters on that
				// mapping's Insert or Update flag.
				if (!string.IsNullOrEmpty(value?.Definition?.Name) && columnMapping.ContainsKey(value.Definition.Name))
				{
					var map = columnMapping[value.Definition.Name];
					if (func == null || func(map))
					{
						obj[value.Definition.Name] = value.Value;
					}
				}
			}

			return Helpers.ToObject(obj);
		}

		public override bool CanDelete()
		{
			var canDelete = Config?.CustomConfiguration?.DeleteEndpoint?.CanExecute ?? false;
			return canDelete;
		}

		public override bool ValidateDeleteStatement(ColumnDefinition extidColumn)
		{
			return true;
		}

		public override void DeleteItem(ColumnValue extid)
		{
			// A null id sends nothing.
			if (extid?.Value != null)
			{
				DataProvider?.Delete(extid.Value.ToString());
			}
		}

		private DateTime? DateRangeMinUtc { get; set; }
		private DateTime? DateRangeMaxUtc { get; set; }

		private bool IsPartial => DateRangeMinUtc != null || DateRangeMaxUtc != null;

		public override void SetTimestampRangeToRetrieve(bool rangeMinSpecified, DateTime rangeMinUtc, bool rangeMaxSpecified, DateTime rangeMaxUtc)
		{
			// The base class always sees the range, even when delta refresh is off.
			base.SetTimestampRangeToRetrieve(rangeMinSpecified, rangeMinUtc, rangeMaxSpecified, rangeMaxUtc);

			// With delta switched off, the bounds stay unset, so IsPartialResultSet keeps
			// reporting a complete result.
			if (Config?.CustomConfiguration?.ReadEndpoint?.Settings?.DeltaEnabled == false)
			{
				return;
			}

			// A bound that was not specified is stored as null. Any stored bound marks the result
			// as partial.
			DateRangeMinUtc = rangeMinSpecified ? rangeMinUtc : (DateTime?)null;
			DateRangeMaxUtc = rangeMaxSpecified ? rangeMaxUtc : (DateTime?)null;
			
			// Headers and query parameters are built from the same two bounds.
			Config?.CustomConfiguration?.ReadEndpoint?.Settings?.DeltaRefresh?.EnrichDeltaHeaders(DataProvider, DateRangeMinUtc, DateRangeMaxUtc);
			Config?.CustomConfiguration?.ReadEndpoint?.Settings?.DeltaRefresh?.EnrichDeltaQueryParams(DataProvider, DateRangeMinUtc, DateRangeMaxUtc);
		}

		public override bool IsPartialResultSet()
		{
			return IsPartial;
		}

		public override bool CanReturnIdOnInsert()
		{
			var canReturnIdOnInsert = Config?.CustomConfiguration?.InsertEndpoint?.Settings?.CanReturnIdOnInsert ?? false;
			return canReturnIdOnInsert;
		}

		public override bool CanInsert()
		{
			var canInsert = Config?.CustomConfiguration?.InsertEndpoint?.CanExecute ?? false;
			return canInsert;
		}
		
		public override bool ValidateInsertStatement(List<ColumnDefinition> insertedColumns)
		{
			return true;
		}

		public override string InsertItem(List<ColumnValue> values, string title)
		{
			var dynobj = CreateDynamicObjectForInsert(values);
			// The provider's id is returned, or null when there is no provider.
			var insertedId = DataProvider?.Insert(dynobj);

			return insertedId;
		}

		private JObject CreateDynamicObjectForInsert(List<ColumnValue> values)
		{
			return CreateDynamicObject(values, data => data?.Insert == true);
		}

		public override List<ColumnDefinition> GetAvailableColumns()
		{
			return Config?.CustomConfiguration?.ColumnDefinitions?.ToList();
		}

		public bool NameIsPath(ColumnDefinition columnDefinition)
		{
			var nameIsPath = Config?.CustomConfiguration?.NameIsPath(columnDefinition) ?? false;
			return nameIsPath;
		}

		/// <summary>
		/// Matches the first configuration entry with the same name, including entries that
		/// IsDefined rejects. Without a match, the default source is returned.
		/// </summary>
		public ColumnDataSource GetColumnSource(ColumnDefinition columnDefinition)
		{
			var columnSource = Config?.CustomConfiguration?.ColumnDefinitionsConfiguration
				?.FirstOrDefault(c => c.Name == columnDefinition.Name)
				?.FromSource;

			return columnSource ?? default(ColumnDataSource);
		}

		public override IEnumerable<DataItem> GetItems()
		{
			// A failed fetch or a null list throws instead of yielding nothing, so a failure is
			// never read as an empty source.
			if (DataProvider == null || !DataProvider.TryGetAll(out IEnumerable<ResponseData> items) || items == null) throw new FetchingResourcesException("Error fetching data. Request failed with un-successful HTTP status code. Stopping refresh.");
			
			foreach (var item in items)
			{
				// An item that cannot be converted is logged and skipped, and the remaining items
				// still load.
				if (!TryCreateDataItem(item, out var dataItems))
				{
					continue;
				}

				foreach (var dataItem in dataItems)
				{
					yield return dataItem;
				}
			}
		}

		private bool TryCreateDataItem(ResponseData item, out IEnumerable<DataItem> dataItems)
		{
			try
			{
				// Property reading and id validation run inside this try. The row expansion is
				// lazy and runs later, while the caller enumerates.
				dataItems = CreateDataItem(item);
				return true;
			}
			catch (Exception e)
			{
				dataItems = null;
				Log?.Warning(e, "Error creating data item {CreationError}.", e.Message);
				return false;
			}
		}

		private IEnumerable<DataItem> CreateDataItem(ResponseData @object)
		{
			var properties = GetProperties(@object);
			Log?.Debug("Creating data item {ItemProperties}", properties.Select(p => p.Value));

			ValidateDataItemProperties(properties);

			return CreateDataItemImpl(@object, properties);
		}

		private IEnumerable<DataItem> CreateDataItemImpl(ResponseData item, Dictionary<int, object> properties)
		{
			// Array values expand into one row per index, up to the longest array. Shorter arrays
			// repeat their last element, and an empty one gives null. With A=[1,2,3] and B=[x],
			// the rows are (1,x), (2,x) and (3,x). If every array is empty, no row is produced.
			var arrayProperties = properties
				.Where(p => p.Value is object[])
				.Select(kvp => new KeyValuePair<int, object[]>(kvp.Key, kvp.Value as object[]))
				.ToList();

			if (!arrayProperties.Any())
			{
				yield return new DataItemSimple(properties);
				yield break;
			}

			var maxArrayLen = arrayProperties.Max(p => p.Value.Length);
			for (var i = 0; i < maxArrayLen; i++)
			{
				// TYPE_ARRAY columns are left out here, so each row gets only its single element
				// from the expansion below.
				var currentProperties = GetProperties(item, false);
				foreach (var kvp in arrayProperties)
				{
					currentProperties[kvp.Key] = kvp.Value.Length > i ? kvp.Value[i] : kvp.Value.LastOrDefault();
				}

				yield return new DataItemSimple(currentProperties);
			}
		}

		private Dictionary<int, object> GetProperties(ResponseData item, bool includeArrayProperties = true)
		{
			var properties = new Dictionary<int, object>();
			// Properties are keyed by column ordinal. A source other than body or URL throws, and
			// that item is then skipped.
			foreach (var c in GetAvailableColumns() ?? new List<ColumnDefinition>())
			{
				if (c == null || !includeArrayProperties && c.Type == ColumnType.TYPE_ARRAY)
				{
					continue;
				}

				var source = GetColumnSource(c);
				switch (source)
				{
				case ColumnDataSource.FromBody:
					properties[c.Ordinal] = ColumnParser?.GetColumnValue(item.Body, c, NameIsPath(c));
					break;
				case ColumnDataSource.FromUrl:
					properties[c.Ordinal] = ColumnParser?.GetColumnValue(item.UrlVariables, c);
					break;
				default:
					throw new ArgumentOutOfRangeException($"Column source {source} is unexpected value.");
				}
			}

			return properties;
		}

		private void ValidateDataItemProperties(Dictionary<int, object> properties)
		{
			// Each item needs an ID mapping whose source column is available. The id text may be
			// at most 60 characters.
			var idMapping = Config?.ColumnMapping?.Find(m => m?.MappingType == ColumnMappingType.ID);
			if (idMapping == null)
			{
				throw new MappingException("Id mapping not set.");
			}

			var idColumn = GetAvailableColumns()?.Find(c => c?.Name == idMapping.SourceColumnName);
			if (idColumn == null)
			{
				throw new MappingException("Id column not set.");
			}

			// A null id becomes an empty string and passes the length check.
			var id = properties?[idColumn.Ordinal]?.ToString() ?? string.Empty;
			if (id.Length > 60)
			{
				throw new MappingException("The maximum length of the external id is 60 characters, but column " + idColumn.Name + " has value of " + id + ", " + $"which is {id.Length} characters long.");
			}
		}
		
		public override bool CanUpdate()
		{
			var canUpdate = Config?.CustomConfiguration?.UpdateEndpoint?.CanExecute ?? false;
			return canUpdate;
		}

		public override bool ValidateUpdateStatement(List<ColumnDefinition> updatedColumns)
		{
			return true;
		}
		
		public override void UpdateItem(string extid, List<ColumnValue> values, List<ColumnValue> previousValues)
		{
			// Only columns whose mapping has the Update flag are sent.
			var dynobj = CreateDynamicObjectForUpdate(values);
			DataProvider?.Update(extid, dynobj);
		}

		private JObject CreateDynamicObjectForUpdate(List<ColumnValue> values)
		{
			return CreateDynamicObject(values, data => data?.Update == true);
		}
	}
}
