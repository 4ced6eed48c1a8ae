// Stand-in for MFiles.VAF.Common: ObjVerEx and MFSearchBuilder over the objects of the stand-in vault.
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace MFiles.VAF.Common
{
	public class ObjVerEx
	{
		private readonly Vault vault;

		public ObjVerEx(Vault vault, ObjectVersion info)
		{
			this.vault = vault;
			Info = info;
		}

		public ObjectVersion Info { get; }

		/// <summary>The objects that the given lookup property of this object refers to.</summary>
		public List<ObjVerEx> GetDirectReferences(int propertyDef, bool includeDeleted, bool latestVersion)
		{
			// The latestVersion argument is ignored in this stub, which returns the vault's one
			// stored ObjectVersion per object; the VAF method uses that argument to choose the
			// returned version.
			if (!Info.Lookups.TryGetValue(propertyDef, out var ids))
				return new List<ObjVerEx>();
			return vault.Objects
				.Where(o => ids.Any(id => id.Type == o.ObjectType && id.ID == o.ID) && (includeDeleted || !o.Deleted))
				.Select(o => new ObjVerEx(vault, o))
				.ToList();
		}

		/// <summary>The objects whose given lookup property refers to this object.</summary>
		public List<ObjVerEx> GetIndirectReferences(int propertyDef, bool includeDeleted, bool latestVersion)
		{
			return vault.Objects
				.Where(o => o.Lookups.TryGetValue(propertyDef, out var ids) && ids.Any(id => id.Type == Info.ObjectType && id.ID == Info.ID) && (includeDeleted || !o.Deleted))
				.Select(o => new ObjVerEx(vault, o))
				.ToList();
		}

		public override string ToString() => $"({Info.ObjectType}-{Info.ID})";
	}

	public class MFSearchBuilder
	{
		private readonly Vault vault;
		private int? objType;
		private bool deleted;

		public MFSearchBuilder(Vault vault)
		{
			this.vault = vault;
		}

		public MFSearchBuilder ObjType(int objTypeId)
		{
			objType = objTypeId;
			return this;
		}

		public MFSearchBuilder Deleted(bool deleted)
		{
			this.deleted = deleted;
			return this;
		}

		public List<ObjVerEx> FindEx() => vault.Objects
			.Where(o => (objType == null || o.ObjectType == objType) && o.Deleted == deleted)
			.Select(o => new ObjVerEx(vault, o))
			.ToList();
	}
}
