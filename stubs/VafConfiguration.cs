// Stand-in for MFiles.VAF.Configuration: the configuration editor attributes as plain attributes, validation findings,
// and the licence types. LicenseDecoder always refuses a licence: no key is made for it here.
using System;
using System.Collections.Generic;
using MFilesAPI;

namespace MFiles.VAF.Configuration
{
	public class JsonConfEditorAttribute : Attribute
	{
		public object DefaultValue { get; set; }
		public string Label { get; set; }
		public string HelpText { get; set; }
		public bool IsRequired { get; set; }
		public bool Hidden { get; set; }
		public string ShowWhen { get; set; }
		public string HideWhen { get; set; }
		public string TypeEditor { get; set; }
		public string Options { get; set; }
		public string ChildName { get; set; }
		public string NameMember { get; set; }
	}

	public class JsonConfIntegerEditorAttribute : JsonConfEditorAttribute
	{
		public int Min { get; set; }
	}

	public class MultilineTextEditorAttribute : JsonConfEditorAttribute
	{
	}

	public class SecurityAttribute : Attribute
	{
		public enum UserLevel
		{
			VaultAdmin,
			Administrators,
			SupportAndAdministrators,
			SystemAdmin,
			ExternalRepositoryAdministrator
		}

		public UserLevel ChangeBy { get; set; }
		public UserLevel ViewBy { get; set; }
		public bool IsPassword { get; set; }
	}

	public class MFObjTypeAttribute : Attribute
	{
		public bool Required { get; set; }
		public bool AllowEmpty { get; set; }
	}

	public class MFPropertyDefAttribute : Attribute
	{
		public bool AllowEmpty { get; set; }
	}

	/// <summary>Reference to a vault structure element by its id.</summary>
	public class MFIdentifier
	{
		public int ID { get; set; } = -1;
	}

	public enum ValidationFindingType
	{
		Error
	}

	public class ValidationFinding
	{
		public ValidationFinding(ValidationFindingType type, string path, string message)
		{
			Type = type;
			Path = path;
			Message = message;
		}

		public ValidationFindingType Type { get; }
		public string Path { get; }
		public string Message { get; }

		public override string ToString() => $"{Type} {Path}: {Message}";
	}

	public interface ILicenseDecoder
	{
		string Decode(string license);
	}

	public class LicenseDecoder : ILicenseDecoder
	{
		public enum EncMode
		{
			AES
		}

		public LicenseDecoder(EncMode mode)
		{
		}

		public string MainKey { get; set; }
		public string AltKey { get; set; }

		public string Decode(string license) =>
			throw new FormatException("The license could not be decoded: its signature does not match the license keys.");
	}

	public interface IApplicationLicenseContent
	{
	}

	/// <summary>Content of a decoded licence. No licence is decoded here, so nothing of it is ever valid.</summary>
	public class LicenseContentBase : IApplicationLicenseContent
	{
		public string MFilesSerialNumber { get; set; }
		public List<string> Vaults { get; set; }
		public bool IsEmpty { get; set; } = true;
		/// <summary>
		/// The VAF class works out its status and checks from the decoded licence content. In this
		/// stub the status is always invalid and both checks always return false, whatever the
		/// arguments.
		/// </summary>
		public MFApplicationLicenseStatus LicenseStatus => MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalid;

		public bool IsFormatCorrect(Guid applicationGuid, ref List<string> errors, ref List<string> infos) => false;

		public bool IsConditionsOK(Vault vault, LicenseStatus serverLicense, DateTime applicationBuildDate, ref List<string> errors, ref List<string> infos) => false;
	}
}
