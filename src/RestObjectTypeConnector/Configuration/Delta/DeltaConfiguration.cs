/*
 * Builds the optional start and end bounds of a delta read and adds them to a data provider's read
 * endpoint. DeltaConfiguration holds one MinDeltaRange and one MaxDeltaRange, which share their
 * formatting logic through DeltaRangeBase. Each range says whether its value goes into the URL
 * query or a header, under which key and in which date-time format. The two Enrich methods ask
 * each range for a key-value pair and append any pair produced to a copy of the endpoint's query
 * parameters or headers, then write that copy back. A range produces a pair only for the location
 * it is set to, so each bound lands in at most one of the two collections.
 */
using MFiles.Extensibility.ExternalObjectTypes;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.RestDataProvider;
using Fenleno.RestObjectTypeConnector.Configuration.Variables;
using static MFiles.VAF.Configuration.SecurityAttribute;

namespace Fenleno.RestObjectTypeConnector.Configuration.Delta
{
	[DataContract]
	[JsonConfEditor]
	public class DeltaConfiguration
	{
		/// <summary>
		/// Created by default, so the start bound exists even when no stored configuration sets it.
		/// </summary>
		[DataMember(Order = 1, Name = nameof(MinRange))]
		[Security(ChangeBy = UserLevel.VaultAdmin)]
		[JsonConfEditor(Label = "Delta period start", HelpText = "Configuration for start of the delta period")]
		public MinDeltaRange MinRange { get; set; } = new MinDeltaRange();

		/// <summary>
		/// Optional in the editor; the end bound adds anything to a request only while its IsSet
		/// flag is true.
		/// </summary>
		[DataMember(Order = 2, Name = nameof(MaxRange))]
		[Security(ChangeBy = UserLevel.VaultAdmin)]
		[JsonConfEditor(IsRequired = false, Label = "Delta period end", HelpText = "Configuration for end of the delta period")]
		public MaxDeltaRange MaxRange { get; set; } = new MaxDeltaRange();

		public void EnrichDeltaQueryParams(DataProvider dataProvider, DateTime? dateTimeMin, DateTime? dateTimeMax)
		{
			// ToList builds a new list, so the endpoint's existing collection is not changed in
			// place; it is replaced at the end.
			var queryParams = dataProvider.ReadEndpoints?.UrlQueryParameters?.ToList();

			// A missing endpoint or a missing parameter collection leaves the provider unchanged,
			// so no delta parameters are sent.
			if (queryParams == null)
				return;

			// The start bound needs only a non-null MinRange, a Query location and a value; its
			// IsSet flag is not read here.
			if (MinRange != null && MinRange.GetDeltaQueryParam(dateTimeMin, out KeyValuePair<string, string> queryParam))
				queryParams.Add(queryParam);

			if (MaxRange != null && MaxRange.IsSet && MaxRange.GetDeltaQueryParam(dateTimeMax, out KeyValuePair<string, string> queryToParam))
				queryParams.Add(queryToParam);

			// Each call appends to what is already present, so enriching the same provider twice
			// adds each bound twice.
			dataProvider.ReadEndpoints.UrlQueryParameters = queryParams;
		}

		/// <summary>
		/// Mirrors EnrichDeltaQueryParams for headers; a bound is added here only when its range
		/// location is Header.
		/// </summary>
		public void EnrichDeltaHeaders(DataProvider dataProvider, DateTime? dateTimeMin, DateTime? dateTimeMax)
		{
			var headerParams = dataProvider.ReadEndpoints?.Headers?.ToList();

			if (headerParams == null)
				return;

			if (MinRange != null && MinRange.GetDeltaHeader(dateTimeMin, out KeyValuePair<string, string> header))
				headerParams.Add(header);

			if (MaxRange != null && MaxRange.IsSet && MaxRange.GetDeltaHeader(dateTimeMax, out KeyValuePair<string, string> headerTo))
				headerParams.Add(headerTo);

			dataProvider.ReadEndpoints.Headers = headerParams;
		}
	}

	[DataContract]
	[JsonConfEditor]
	public class MaxDeltaRange : DeltaRangeBase
	{
		[DataMember(Order = 0, Name = nameof(IsSet))]
		[Security(ChangeBy = UserLevel.VaultAdmin)]
		[JsonConfEditor(IsRequired = false, Label = "Set end period?", DefaultValue = false)]
		public bool IsSet { get; set; } = false;

		/// <summary>
		/// Serialized under the key HttpDataType rather than the property name, so stored
		/// configurations use that key; with no initializer it defaults to Query, the enum's first
		/// member.
		/// </summary>
		[DataMember(Order = 1, Name = "HttpDataType")]
		[Security(ChangeBy = UserLevel.VaultAdmin)]
		[JsonConfEditor(DefaultValue = HttpDataLocation.Query, Label = "Parameter location", HelpText = "Location of delta parameters in HTTP request.", ShowWhen = ".parent._children{.key == 'IsSet' && .value == true }")]
		public override HttpDataLocation DataType { get; set; }

		/// <summary>
		/// The editor shows this field and the next one only while IsSet is true.
		/// </summary>
		[DataMember(Order = 2, Name = nameof(KeyName))]
		[Security(ChangeBy = UserLevel.VaultAdmin)]
		[JsonConfEditor(Label = "Parameter name", DefaultValue = "", HelpText = "Name of the parameter key.", ShowWhen = ".parent._children{.key == 'IsSet' && .value == true }")]
		public override string KeyName { get; set; } = "";

		[DataMember(Order = 3, Name = nameof(DateTimeFormat))]
		[Security(ChangeBy = UserLevel.VaultAdmin)]
		[JsonConfEditor(DefaultValue = "yyyy-MM-ddTHH:mm:ss", Label = "Datetime format", HelpText = "Datetime format for converting date time to string in HTTP request.", ShowWhen = ".parent._children{.key == 'IsSet' && .value == true }")]
		public override string DateTimeFormat { get; set; } = "yyyy-MM-dd'T'HH:mm:ss";
	}
	[DataContract]
	[JsonConfEditor]
	public class MinDeltaRange : DeltaRangeBase
	{
		/// <summary>
		/// Hidden in the editor and true by default; when false the editor hides the location
		/// field, but the Enrich methods never read this flag.
		/// </summary>
		[DataMember(Order = 0, Name = nameof(IsSet))]
		[Security(ChangeBy = UserLevel.VaultAdmin)]
		[JsonConfEditor(IsRequired = false, Label = "Set end period?", DefaultValue = true, Hidden = true)]
		public bool IsSet { get; set; } = true;

		[DataMember(Order = 1, Name = "HttpDataType")]
		[Security(ChangeBy = UserLevel.VaultAdmin)]
		[JsonConfEditor(DefaultValue = HttpDataLocation.Query, Label = "Parameter location", HelpText = "Location of delta parameters in HTTP request.", HideWhen = ".parent._children{.key == 'IsSet' && .value == false }")]
		public override HttpDataLocation DataType { get; set; }

		[DataMember(Order = 2, Name = nameof(KeyName))]
		[Security(ChangeBy = UserLevel.VaultAdmin)]
		[JsonConfEditor(Label = "Parameter name", DefaultValue = "", HelpText = "Name of the parameter key.")]
		public override string KeyName { get; set; } = "";

		[DataMember(Order = 3, Name = nameof(DateTimeFormat))]
		[Security(ChangeBy = UserLevel.VaultAdmin)]
		[JsonConfEditor(DefaultValue = "yyyy-MM-ddTHH:mm:ss", Label = "Datetime format", HelpText = "Datetime format for converting date time to string in HTTP request.")]
		public override string DateTimeFormat { get; set; } = "yyyy-MM-dd'T'HH:mm:ss";
	}

	/// <summary>
	/// Holds the formatting shared by both bounds; the properties are virtual so each subclass can
	/// redeclare them with its own serialization and editor attributes.
	/// </summary>
	public class DeltaRangeBase
	{
		public virtual HttpDataLocation DataType { get; set; }
		public virtual string KeyName { get; set; }
		public virtual string DateTimeFormat { get; set; }

		public bool GetDeltaQueryParam(DateTime? dateTime, out KeyValuePair<string, string> keyValue)
		{
			// Whenever false is returned, the out value is this default pair with a null key and
			// null value.
			keyValue = new KeyValuePair<string, string>();

			if (DataType != HttpDataLocation.Query || !dateTime.HasValue)
				return false;

			// ToLocalTime converts UTC and unspecified-kind values to local time, and the
			// invariant culture keeps the text independent of the current culture; with the
			// default format the result is year, month, day, a literal T, then 24-hour hours,
			// minutes and seconds.
			string dateTimeStr = dateTime?.ToLocalTime().ToString(DateTimeFormat, CultureInfo.InvariantCulture);
			keyValue = new KeyValuePair<string, string>(KeyName, dateTimeStr);

			return true;
		}

		public bool GetDeltaHeader(DateTime? dateTime, out KeyValuePair<string, string> keyValue)
		{
			// Same steps as GetDeltaQueryParam, but a pair is produced only when the location is
			// Header.
			keyValue = new KeyValuePair<string, string>();

			if (DataType != HttpDataLocation.Header || !dateTime.HasValue)
				return false;

			string dateTimeStr = dateTime?.ToLocalTime().ToString(DateTimeFormat, CultureInfo.InvariantCulture);
			keyValue = new KeyValuePair<string, string>(KeyName, dateTimeStr);

			return true;
		}
	}
}
