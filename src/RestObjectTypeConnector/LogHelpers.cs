/*
 * Extension methods that attach Serilog sinks (Seq, daily rolling files and the Windows event log)
 * to a LoggerConfiguration, each driven by its own settings object. Each public method hands back
 * the configuration it was given, with no sink added, when that sink is disabled, an input is
 * missing or setup throws, writing a warning through the static Log instead. Because of this the
 * calls can be chained, and one failing sink does not stop the others. TryWriteToFiles goes
 * through the private WriteToFile helper once for each level folder.
 */
using Serilog;
using Serilog.Events;
using System;
using MFiles.Extensibility.ExternalObjectTypes;
using System.IO;
using Fenleno.RestObjectTypeConnector.Configuration;
using Fenleno.RestDataProvider.Exceptions;

namespace Fenleno.RestObjectTypeConnector
{
    public static class LogHelpers
    {
        /// <summary>
        /// Seq is configured only when settings are enabled and the license status is Valid or
        /// GracePeriod; any other status logs a warning and skips it.
        /// </summary>
        public static LoggerConfiguration TryWriteToSeq(this LoggerConfiguration config, string eventLogSource, DashboardSink settings, MFilesAPI.Vault vault, Fenleno.RestObjectTypeConnector.License license)
        {
            try
            {
                if (config == null || settings == null || !settings.Enabled || license == null)
                {
                    return config;
                }

                if (license.LicenseStatus != MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusValid &&
                    license.LicenseStatus != MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusGracePeriod)
                {
                    Log.Warning("Seq dashboard logging could not be configured because valid license is not installed.");
                    return config;
                }

                // The thrown exception is caught below, so an unparsable GUID only logs a warning
                // and leaves Seq out.
                if (string.IsNullOrWhiteSpace(license.Guid) || !Guid.TryParse(license.Guid, out Guid _))
                {
                    throw new ApplicationLicenseException($"String '{license.Guid}' is not a valid GUID.");
                }

                return config.WriteTo
                    .Seq(
                        settings.GetUrl(vault) ?? string.Empty,
                        restrictedToMinimumLevel: LogEventLevel.Verbose,
                        batchPostingLimit: 1000,
                        apiKey: Guid.Parse(license.Guid).ToString("N"),
                        queueSizeLimit: 100000
                    );
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error configuring logging to Seq dashboard.");
                return config;
            }
        }
        public static LoggerConfiguration TryWriteToFiles(this LoggerConfiguration config, FileLogSink settings, ExternalObjectTypeDeclaration objTypeDeclaration)
        {
            // Null settings fall back to defaults, so Enabled and FolderTemplate alone decide
            // whether files are written.
            settings = settings ?? new FileLogSink();

            if (config == null || !settings.Enabled || string.IsNullOrWhiteSpace(settings.FolderTemplate))
            {
                return config;
            }
            // A retention count below 1 becomes null, which the Serilog file sink treats as no
            // limit on kept files.
            var retentionPolicy = (settings.RetentionPolicy) ?? new RetentionPolicy();

            try
            {
                // Four sinks write to verbose, debug, info and warning subfolders, each taking its
                // level and above, so an Information event lands in verbose, debug and info but
                // not warning. Only the warning template includes {Exception}, and it uses the
                // Error retention count. A null folder falls back to ".".
                return config
                    .WriteToFile(Path.Combine(settings.Folder(objTypeDeclaration?.DisplayName) ?? ".", "verbose"), "log.txt",
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Vault} {DisplayName} {Message:lj}{NewLine}",
                        restrictedToMinimumLevel: LogEventLevel.Verbose, maxSizeMb: settings.LogFileSizeLimitMegaBytes,
                        retainedFileCount: retentionPolicy.Verbose >= 1 ? retentionPolicy.Verbose : (int?)null)
                    .WriteToFile(Path.Combine(settings.Folder(objTypeDeclaration?.DisplayName) ?? ".", "debug"), "log.txt",
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Vault} {DisplayName} {Message:lj}{NewLine}",
                        restrictedToMinimumLevel: LogEventLevel.Debug, maxSizeMb: settings.LogFileSizeLimitMegaBytes,
                        retainedFileCount: retentionPolicy.Debug >= 1 ? retentionPolicy.Debug : (int?)null)
                    .WriteToFile(Path.Combine(settings.Folder(objTypeDeclaration?.DisplayName) ?? ".", "info"), "log.txt",
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Vault} {DisplayName} {Message:lj}{NewLine}",
                        restrictedToMinimumLevel: LogEventLevel.Information, maxSizeMb: settings.LogFileSizeLimitMegaBytes,
                        retainedFileCount: retentionPolicy.Information >= 1 ? retentionPolicy.Information : (int?)null)
                    .WriteToFile(Path.Combine(settings.Folder(objTypeDeclaration?.DisplayName) ?? ".", "warning"), "log.txt",
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Vault} {DisplayName} {Message:lj}{NewLine}{Exception}",
                        restrictedToMinimumLevel: LogEventLevel.Warning, maxSizeMb: settings.LogFileSizeLimitMegaBytes,
                        retainedFileCount: retentionPolicy.Error >= 1 ? retentionPolicy.Error : (int?)null);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"Error configuring application logging to folder {settings.Folder(objTypeDeclaration?.DisplayName)}. Try configuring logging in another location and restarting the application.");
                return config;
            }
        }
        public static LoggerConfiguration TryWriteToEventLog(this LoggerConfiguration c, string source, ushort rootEventId, EventLogSink settings, string outputTemplate = "{Vault}{NewLine}{DisplayName}{NewLine}----{NewLine}{Message}{NewLine}{Exception}", LogEventLevel restrictedToMinimumLevel = LogEventLevel.Information)
        {
            // Null settings become defaults, so Enabled then decides whether the event log sink is
            // added.
            settings = settings ?? new EventLogSink();

            if (c == null || String.IsNullOrWhiteSpace(source) || !settings.Enabled)
            {
                return c;
            }
            try
            {
                // Event ids are derived through an EventIdProvider seeded with rootEventId.
                return c.WriteTo
                    .EventLog(source, restrictedToMinimumLevel: restrictedToMinimumLevel,
                        outputTemplate: outputTemplate, eventIdProvider: new EventIdProvider(rootEventId));
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "Error configuring application event log. Application will not write messages into Windows event Log?.");
                return c;
            }
        }
        private static LoggerConfiguration WriteToFile(
            this LoggerConfiguration c, string folder, string file, string outputTemplate,
            LogEventLevel restrictedToMinimumLevel, int maxSizeMb, int? retainedFileCount = null)
        {
            if (c == null || string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(file))
            {
                return c;
            }

            // The folder is created before the sink is attached. A failure here throws out to the
            // caller's catch, which logs a warning and returns the configuration.
            System.IO.Directory.CreateDirectory(folder);
            var logPath = System.IO.Path.Combine(folder, file);
            // Size is converted from megabytes, e.g. 10 becomes 10 * 1024 * 1024 = 10485760 bytes.
            // Files roll daily and on reaching that size, and writes are unbuffered and shared so
            // other processes may write the same file.
            return c.WriteTo.File(
                    path: logPath,
                    restrictedToMinimumLevel: restrictedToMinimumLevel,
                    outputTemplate: outputTemplate,
                    fileSizeLimitBytes: maxSizeMb * 1024 * 1024,
                    buffered: false,
                    shared: true,
                    rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: retainedFileCount);
        }
    }
}
