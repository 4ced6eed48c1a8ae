/*
 * Describes where and how the connector writes logs: a minimum level plus three sinks for files,
 * the Windows event log and an external dashboard. Each sink derives from Sink, which supplies the
 * Enabled flag and an equality based solely on it. EventLogSink and DashboardSink override Enabled
 * to redeclare its default, true and false respectively. FileLogSink expands a per-repository
 * folder template and carries size and retention limits. DashboardSink resolves its address by
 * reading a single HTTP redirect and mirrors the result into the vault's Named Value Storage.
 */
namespace Fenleno.RestObjectTypeConnector.Configuration
{
    using MFiles.VAF.Configuration;
    using MFilesAPI;
    using Newtonsoft.Json.Linq;
    using RestDataProvider;
    using Serilog;
    using Serilog.Events;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization;

    [DataContract]
    [JsonConfEditor]
    public class LoggingConfiguration
    {
        [DataMember(Order = 1, Name = "MinimumLogLevel")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "Minimum log level", DefaultValue = LogEventLevel.Verbose, HelpText = "Minimum log event level.")]
        public LogEventLevel MinimumLogLevel { get; set; }

        [DataMember(Order = 2, Name = "File")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "File", HelpText = "File log settings. Application restart is required for changes to this setting to take effect.")]
        public FileLogSink File { get; set; } = new FileLogSink();

        [DataMember(Order = 3, Name = "EventLog")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "Event log", HelpText = "Event log settings. Application restart is required for changes to this setting to take effect.")]
        public EventLogSink EventLog { get; set; } = new EventLogSink();

        /// <summary>
        /// The serialized member name contains a space, so stored configurations must use that
        /// exact key.
        /// </summary>
        [DataMember(Order = 4, Name = "External dashboard")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "External dashboard", HelpText = "External logs dashboard settings. Application restart is required for changes to this setting to take effect.")]
        public DashboardSink Dashboard { get; set; } = new DashboardSink();
    }

    /// <summary>
    /// Per-level counts of log files to keep: Verbose and Debug default to 7, Information and Error
    /// to 30, and the editor allows nothing below 0.
    /// </summary>
    [DataContract]
    public class RetentionPolicy
    {
        [DataMember(Order = 0, Name = "Verbose")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfIntegerEditor(Label = "Verbose logs retention", DefaultValue = 7, Min = 0, HelpText = "Number of verbose log files to keep. Set to 0 to retain all files.")]
        public int Verbose { get; set; } = 7;

        [DataMember(Order = 1, Name = "Debug")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfIntegerEditor(Label = "Debug logs retention", DefaultValue = 7, Min = 0, HelpText = "Number of debug log files to keep. Set to 0 to retain all files.")]
        public int Debug { get; set; } = 7;

        [DataMember(Order = 2, Name = "Information")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfIntegerEditor(Label = "Information logs retention", DefaultValue = 30, Min = 0, HelpText = "Number of information log files to keep. Set to 0 to retain all files.")]
        public int Information { get; set; } = 30;

        [DataMember(Order = 3, Name = "Error")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfIntegerEditor(Label = "Error logs retention", DefaultValue = 30, Min = 0, HelpText = "Number of error log files to keep. Set to 0 to retain all files.")]
        public int Error { get; set; } = 30;
    }

    [DataContract]
    [JsonConfEditor(NameMember = "Folder")]
    public class FileLogSink : Sink
    {
        /// <summary>
        /// Replaces every {external-repository} placeholder in the template with the repository
        /// name, or with "undefined" when the name is null; a null template gives null. Example:
        /// template "logs/{external-repository}/" with name "Sales" gives "logs/Sales/".
        /// </summary>
        public string Folder(string repositoryName) => FolderTemplate?.Replace("{external-repository}", repositoryName ?? "undefined");
        
        [DataMember(Order = 100, Name = "Folder")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "Folder", DefaultValue = @"C:/Fenleno/RestObjectTypeConnector/{external-repository}/logs/", HelpText = "Folder where log files will be generated. Here, {connection-id} placeholder can be used to insert object type id of each specific external repository connection.")]
        public string FolderTemplate { get; set; } = @"C:/Fenleno/RestObjectTypeConnector/{external-repository}/logs/";

        [DataMember(Order = 101, Name = "LogFileSizeLimitMegaBytes")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfIntegerEditor(Label = "Logs file size limit (MB)", IsRequired = false, DefaultValue = 400, HelpText = "The approximate maximum size, in bytes, to which a single log file will be allowed to grow. When the file size limit is reached, a new file will be created. Filenames will have a number appended in the format <code>_NNN</code>, with the first filename given no number. Requires vault restart for changes to take effect.")]
        public int LogFileSizeLimitMegaBytes { get; set; } = 400;

        [DataMember(Order = 102, Name = "RetentionPolicy")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "Retention policy", HelpText = "Retention policy for log files. Requires vault restart for changes to take effect.")]
        public RetentionPolicy RetentionPolicy { get; set; } = new RetentionPolicy();
    }

    [DataContract]
    public class DashboardSink : Sink
    {
        /// <summary>
        /// Key and namespace under which the resolved dashboard URL is kept in Named Value Storage.
        /// </summary>
        private const string NvsNamespace = NvsNamespaces.Logging;
        private const string NvsKey = "DashboardUrl";
        /// <summary>
        /// Starting address whose redirect target becomes the dashboard URL; also the fallback when
        /// no target is found.
        /// </summary>
        private const string RedirectUrl = "https://go.vendor.example/seq";

        [DataMember(Order = 0, Name = "Enabled")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(DefaultValue = false, Label = "Enabled", HelpText = "Specifies whether application logs are sent to dashboard.")]
        public override bool Enabled { get; set; } = false;

        /// <summary>
        /// Resolves the dashboard URL over the network on every call and falls back to RedirectUrl
        /// when resolution yields null, for example a 3xx response without Location. It then
        /// compares the result with the value read from Named Value Storage and writes only when
        /// they differ, so an unchanged URL causes no write.
        /// </summary>
        public string GetUrl(Vault vault)
        {
            var url = GetRedirectUrl(RedirectUrl) ?? RedirectUrl;
            vault.TryGetValueFromNVS(NvsKey, out var nvsUrl, NvsNamespace);
            if (nvsUrl != url)
            {
                vault.TrySetValueToNVS(NvsKey, url, NvsNamespace);
                Log.Verbose("Set dashboard url {Url} in Named Value Storage.", url);
            }

            return url;
        }

        /// <summary>
        /// Sends one request with automatic redirects off and a 10 second timeout, so a 3xx
        /// response is returned rather than followed and its Location header becomes the result.
        /// Any other status returns the input unchanged. Any exception also returns the input,
        /// after being logged at Verbose level. Null, empty or whitespace input is returned as
        /// given, without a request.
        /// </summary>
        public static string GetRedirectUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return url;
            }

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                // Without this the request would follow the redirect, and the 3xx status would
                // never be seen.
                request.AllowAutoRedirect = false;
                request.Timeout = 10000;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    var responseCode = (int)response.StatusCode;
                    // Covers the whole 3xx range, so a 302 yields its Location; a missing header
                    // yields null.
                    if (responseCode >= 300 && responseCode <= 399)
                    {
                        return response.Headers?["Location"];
                    }
                }

                return url;
            }
            catch (System.Exception e)
            {
                Log.Verbose(e, "Unable to get redirect from url {Url}.", url);
                return url;
            }
        }
    }

    [DataContract]
    public class EventLogSink : Sink
    {
        [DataMember(Order = 0, Name = "Enabled")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether logs are sent to Windows event log.")]
        public override bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// Base sink with the Enabled flag. Equality compares only Enabled, so sinks of different types
    /// or with different folders are equal when both are enabled or both disabled.
    /// </summary>
    [DataContract]
    public class Sink : IEquatable<Sink>
    {
        [DataMember(Order = 0, Name = "Enabled")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether logs are sent to specified destination.")]
        public virtual bool Enabled { get; set; } = true;

		public override bool Equals(object obj)
		{
			// A null or non-Sink argument becomes null and therefore compares unequal.
			return Equals(obj as Sink);
		}

		public bool Equals(Sink other)
		{
			return other != null &&
				   Enabled == other.Enabled;
		}

		public override int GetHashCode()
		{
			// The hash depends only on Enabled, which keeps it consistent with Equals.
			return -1711725586 + Enabled.GetHashCode();
		}

		/// <summary>
		/// EqualityComparer handles nulls: two null sinks are equal, a single null is not, and
		/// otherwise Equals(Sink) decides.
		/// </summary>
		public static bool operator ==(Sink left, Sink right)
		{
			return EqualityComparer<Sink>.Default.Equals(left, right);
		}

		public static bool operator !=(Sink left, Sink right)
		{
			return !(left == right);
		}
	}
}
