// Stand-in for the M-Files extensibility framework (MFiles.Extensibility.*): the vault application, the external object
// type service and connection, and their data types. The host program that loads the application is not rebuilt: a
// host (such as examples/Host) makes the contexts, calls Initialize, takes the services and drives the connections.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MFiles.Extensibility.Applications;
using MFiles.Extensibility.ExternalObjectTypes;
using MFiles.Extensibility.Framework.Applications;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace MFiles.Extensibility.Applications
{
	public enum UserLevel
	{
		Administrator
	}

	public interface IService
	{
	}

	public interface IOperationContext
	{
		Vault TransactionVault { get; }
	}

	public interface IApplicationContext
	{
		Vault PermanentVault { get; }
		Guid Guid { get; }
		string Name { get; }
		string LicenseCode { get; }
	}

	public interface ILicensedApplication
	{
		string GetApplicationLicenseDetails(string license = null);
		void SetApplicationLicense(string license);
		MFApplicationLicenseStatus GetApplicationLicenseStatus(string license = null);
	}

	/// <summary>The operation context that the host hands to a call.</summary>
	public class HostOperationContext : IOperationContext
	{
		public Vault TransactionVault { get; set; }
	}

	/// <summary>The application context that the host hands to Initialize.</summary>
	public class HostApplicationContext : IApplicationContext
	{
		public Vault PermanentVault { get; set; }
		public Guid Guid { get; set; }
		public string Name { get; set; }
		public string LicenseCode { get; set; }
	}
}

namespace MFiles.Extensibility.Framework.Applications
{
	public abstract class VaultApplication
	{
		public IApplicationContext ApplicationContext { get; protected set; }
	}

	public class ConfiguredInstanceData<T>
	{
		public T Configuration { get; set; }
	}
}

namespace MFiles.Extensibility.Framework.ExternalObjectTypes
{
	public abstract class ExternalObjectTypeApplication : VaultApplication
	{
		public abstract IEnumerable<IService> Services { get; }

		protected abstract void CreateServices(IOperationContext operationContext);

		public virtual void Initialize(IOperationContext operationContext, IApplicationContext applicationContext)
		{
			ApplicationContext = applicationContext;
			CreateServices(operationContext);
		}
	}

	public class ExternalObjectTypeConfiguration
	{
		public bool Enabled { get; set; }
		public ExternalObjectTypeDeclaration Declaration { get; set; }
		public List<ColumnMappingData> ColumnMapping { get; set; } = new List<ColumnMappingData>();
		public List<ColumnMappingData> ColumnMappingEx => ColumnMapping;
	}

	public class ExternalObjectTypeConfiguration<T> : ExternalObjectTypeConfiguration
	{
		public T CustomConfiguration { get; set; }
	}

	public abstract class ExternalObjectTypeService<TConfiguration> : IService where TConfiguration : ExternalObjectTypeConfiguration
	{
		protected ExternalObjectTypeService(IOperationContext operationContext, VaultApplication vaultApplication)
		{
			VaultApplication = vaultApplication;
		}

		public VaultApplication VaultApplication { get; }
		public IApplicationContext ApplicationContext => VaultApplication?.ApplicationContext;
		public abstract string Name { get; }
		public abstract Guid Guid { get; }
		public abstract UserLevel SetupUserLevel { get; }

		public abstract IExternalObjectTypeConnection OpenConnection(TConfiguration config, CancellationToken stopToken);

		/// <summary>The host's call when an instance's configuration is saved.</summary>
		public void ConfigurationChanged(IOperationContext operationContext, string instanceId, TConfiguration configuration) =>
			OnConfigurationChange(operationContext, instanceId, configuration);

		protected virtual void OnConfigurationChange(IOperationContext operationContext, string instanceId, TConfiguration configuration)
		{
		}

		public virtual IEnumerable<ValidationFinding> RunCustomValidation(IOperationContext operationContext, string instance, TConfiguration newConfiguration) =>
			Enumerable.Empty<ValidationFinding>();

		public virtual string GetCustomInfoMessage(ConfiguredInstanceData<ExternalObjectTypeConfiguration> connection) => null;
	}

	public abstract class ExternalObjectTypeConnectionBase : IExternalObjectTypeConnection
	{
		protected ExternalObjectTypeConnectionBase(ExternalObjectTypeConfiguration config, CancellationToken stopToken)
		{
		}

		public void CloseConnection() => CloseConnectionImpl();

		public abstract void CloseConnectionImpl();
		public abstract List<ColumnDefinition> GetAvailableColumns();
		public abstract IEnumerable<DataItem> GetItems();
		public abstract bool IsPartialResultSet();
		public abstract bool CanInsert();
		public abstract bool CanReturnIdOnInsert();
		public abstract bool ValidateInsertStatement(List<ColumnDefinition> insertedColumns);
		public abstract string InsertItem(List<ColumnValue> values, string title);
		public abstract bool CanUpdate();
		public abstract bool ValidateUpdateStatement(List<ColumnDefinition> updatedColumns);
		public abstract void UpdateItem(string extid, List<ColumnValue> values, List<ColumnValue> previousValues);
		public abstract bool CanDelete();
		public abstract bool ValidateDeleteStatement(ColumnDefinition extidColumn);
		public abstract void DeleteItem(ColumnValue extid);

		public virtual void SetTimestampRangeToRetrieve(bool rangeMinSpecified, DateTime rangeMinUtc, bool rangeMaxSpecified, DateTime rangeMaxUtc)
		{
		}
	}
}

namespace MFiles.Extensibility.ExternalObjectTypes
{
	public interface IExternalObjectTypeConnection
	{
		void CloseConnection();
		List<ColumnDefinition> GetAvailableColumns();
		IEnumerable<DataItem> GetItems();
		void SetTimestampRangeToRetrieve(bool rangeMinSpecified, DateTime rangeMinUtc, bool rangeMaxSpecified, DateTime rangeMaxUtc);
		bool IsPartialResultSet();
		bool CanInsert();
		bool CanReturnIdOnInsert();
		bool ValidateInsertStatement(List<ColumnDefinition> insertedColumns);
		string InsertItem(List<ColumnValue> values, string title);
		bool CanUpdate();
		bool ValidateUpdateStatement(List<ColumnDefinition> updatedColumns);
		void UpdateItem(string extid, List<ColumnValue> values, List<ColumnValue> previousValues);
		bool CanDelete();
		bool ValidateDeleteStatement(ColumnDefinition extidColumn);
		void DeleteItem(ColumnValue extid);
	}

	public class ExternalObjectTypeDeclaration
	{
		public string DisplayName { get; set; }
	}

	public enum ColumnMappingType
	{
		Property,
		ID
	}

	/// <summary>Maps a column of the external source to the object type; Insert and Update say whether it is written.</summary>
	public class ColumnMappingData
	{
		public string SourceColumnName { get; set; }
		public ColumnMappingType MappingType { get; set; }
		public bool Insert { get; set; }
		public bool Update { get; set; }
	}

	public enum ColumnType
	{
		TYPE_SINGLE_LINE_TEXT,
		TYPE_INTEGER,
		TYPE_BOOLEAN,
		TYPE_FLOAT,
		TYPE_DATETIME,
		TYPE_ARRAY
	}

	public class ColumnDefinition
	{
		public string Name { get; set; }
		public int Ordinal { get; set; }
		public ColumnType Type { get; set; }
	}

	public class ColumnValue
	{
		public ColumnDefinition Definition { get; set; }
		public object Value { get; set; }
	}

	/// <summary>One record of the external source: column values by column ordinal.</summary>
	public class DataItem
	{
		public DataItem(Dictionary<int, object> values)
		{
			Values = values;
		}

		public Dictionary<int, object> Values { get; }
	}

	public class DataItemSimple : DataItem
	{
		public DataItemSimple(Dictionary<int, object> values) : base(values)
		{
		}
	}
}
