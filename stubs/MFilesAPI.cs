// Stand-in for the M-Files COM API (MFilesAPI): a vault held in memory, with the members the connector calls.
using System.Collections.Generic;

namespace MFilesAPI
{
	public enum MFApplicationLicenseStatus
	{
		MFApplicationLicenseStatusValid,
		MFApplicationLicenseStatusGracePeriod,
		MFApplicationLicenseStatusTrial,
		MFApplicationLicenseStatusInvalid,
		MFApplicationLicenseStatusFormatError,
		MFApplicationLicenseStatusNotInstalled,
		MFApplicationLicenseStatusUnknown
	}

	public enum MFNamedValueType
	{
		MFConfigurationValue
	}

	public class LicenseStatus
	{
		public string SerialNumber { get; set; }
	}

	/// <summary>Type and id of a vault object.</summary>
	public class ObjID
	{
		public int Type { get; set; }
		public int ID { get; set; }
	}

	/// <summary>An object of the vault with its lookup properties (property definition id to the objects it refers to).</summary>
	public class ObjectVersion
	{
		public int ObjectType { get; set; }
		public int ID { get; set; }
		public string DisplayID { get; set; }
		public bool Deleted { get; set; }
		/// <summary>
		/// The real MFilesAPI ObjectVersion has no Lookups member. In this stub, this map is the
		/// only place lookup property values are read from.
		/// </summary>
		public Dictionary<int, List<ObjID>> Lookups { get; set; } = new Dictionary<int, List<ObjID>>();
	}

	public class NamedValues
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public IEnumerable<string> Names => values.Keys;

		public object this[string name]
		{
			get => values.TryGetValue(name, out var value) ? value : null;
			set => values[name] = value;
		}
	}

	public class NamedValueStorageOperations
	{
		private readonly Dictionary<string, NamedValues> storage = new Dictionary<string, NamedValues>();

		public NamedValues GetNamedValues(Vault vault, MFNamedValueType type, string ns)
		{
			var result = new NamedValues();
			if (storage.TryGetValue(type + "/" + ns, out var stored))
				foreach (var name in stored.Names)
					result[name] = stored[name];
			return result;
		}

		public void SetNamedValues(Vault vault, MFNamedValueType type, string ns, NamedValues values)
		{
			if (!storage.TryGetValue(type + "/" + ns, out var stored))
				storage[type + "/" + ns] = stored = new NamedValues();
			foreach (var name in values.Names)
				stored[name] = values[name];
		}
	}

	public class Vault
	{
		public string Name { get; set; }
		public string Guid { get; set; }
		public LicenseStatus ServerLicenseStatus { get; set; } = new LicenseStatus();
		public List<ObjectVersion> Objects { get; set; } = new List<ObjectVersion>();
		public NamedValueStorageOperations NamedValueStorageOperations { get; } = new NamedValueStorageOperations();

		public string GetGUID() => Guid;

		public LicenseStatus GetServerLicenseStatus() => ServerLicenseStatus;
	}
}
