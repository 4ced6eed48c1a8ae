/*
 * Hosts an external object type application whose single service is a DataSource. The constructor
 * enables TLS 1.2/1.3 and sends Serilog output to the Windows event log. CreateServices builds the
 * DataSource that Services exposes. Initialize tags later log entries with the vault name and
 * GUID, builds and loads the license manager, and only then calls the base initialization. The
 * license methods share LicenseContent, which stays null until Initialize runs, so status queries
 * made before then report a trial license.
 */
using MFiles.Extensibility.Applications;
using MFiles.Extensibility.Framework.ExternalObjectTypes;
using Serilog;
using Serilog.Context;
using Serilog.Sinks.EventLog;
using System;
using System.Net;

namespace Fenleno.RestObjectTypeConnector
{
    public class Application : ExternalObjectTypeApplication, ILicensedApplication
    {
        public static ushort EventLogId { get => 9000; }

        public static string EventLogSource { get => "REST Object Type Connector"; }

        public Application()
        {
            // The flags are ORed in so that protocols already enabled stay enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            // The output template prints VaultName and VaultGuid, which only appear because
            // FromGlobalLogContext picks up the properties pushed in Initialize. The sink is told
            // not to manage the event source itself.
            Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose()
                .WriteTo.EventLog(EventLogSource,
                    manageEventSource: false,
                    outputTemplate: "{VaultName} {VaultGuid}{NewLine}{Message}{NewLine}{Exception}",
                    eventIdProvider: new EventIdProvider(EventLogId))
                .Enrich.WithProperty("Source", EventLogSource)
                .Enrich.FromLogContext()
                .Enrich.FromGlobalLogContext()
                .CreateLogger();
        }

        /// <summary>
        /// Assigned in CreateServices. Services puts this field in its list as-is, so the list
        /// holds null if it is read earlier.
        /// </summary>
        private DataSource _dataSourceFactory;

        public override System.Collections.Generic.IEnumerable<IService> Services =>
            new System.Collections.Generic.List<IService>
            {
                _dataSourceFactory
            };

        protected override void CreateServices(IOperationContext operationContext)
        {
            _dataSourceFactory = new DataSource(operationContext, this);
        }

        public LicenseManagerBase<License> LicenseContent
        {
            get; private set;
        }

        /// <summary>
        /// Returns explanatory text instead of throwing when initialization or the license manager
        /// is missing. A supplied license is reloaded only when it differs from the raw license
        /// already loaded.
        /// </summary>
        public string GetApplicationLicenseDetails(string license = null)
        {
            if (ApplicationContext == null)
                return "Application not initialized.";

            if (LicenseContent == null)
                return "License is required but not installed.";

            if (license != null && LicenseContent.RawLicense != license)
                LicenseContent.Load(license, ApplicationContext.PermanentVault, ApplicationContext.Guid);

            return LicenseContent.ToString();
        }

        /// <summary>
        /// Does nothing before initialization. If no license manager exists, the load is skipped
        /// but the status is still logged.
        /// </summary>
        public void SetApplicationLicense(string license)
        {
            if (ApplicationContext == null)
                return;

            LicenseContent?.Load(license, ApplicationContext.PermanentVault, ApplicationContext.Guid);

            LogLicenseStatus();
        }

        public MFilesAPI.MFApplicationLicenseStatus GetApplicationLicenseStatus(string license = null)
        {
            // Any exception while reading the status is reported as an invalid license rather than
            // propagated.
            try
            {
                if (LicenseContent == null)
                    return MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusTrial;
                return LicenseContent.LicenseStatus;
            }
            catch (Exception)
            {
                return MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusInvalid;
            }
        }

        public override void Initialize(IOperationContext operationContext, IApplicationContext applicationContext)
        {
            GlobalLogContext.PushProperty("VaultGuid", applicationContext?.PermanentVault?.GetGUID());
            GlobalLogContext.PushProperty("VaultName", applicationContext?.PermanentVault?.Name);

            // The manager is built only once; later Initialize calls reuse it and just reload the
            // license code.
            if (LicenseContent == null)
            {
                var mutl = new MFiles.VAF.Configuration.LicenseDecoder(MFiles.VAF.Configuration.LicenseDecoder.EncMode.AES)
                {
                    MainKey = Properties.Resources.MainLicensePublic,
                    AltKey = Properties.Resources.SecondLicensePrivate
                };
                // Null-conditional access means the manager may receive a null server status when
                // no transaction vault is available.
                var sts = operationContext?.TransactionVault?.GetServerLicenseStatus();
                LicenseContent = new LicenseManagerBase<License>(mutl, sts, DateTime.Today);
            }

            // The license is loaded before base.Initialize so the status is settled and logged
            // before the base class sets up the application.
            if (LicenseContent != null && applicationContext != null)
                LicenseContent.Load(applicationContext.LicenseCode, applicationContext.PermanentVault, applicationContext.Guid);

            LogLicenseStatus();

            base.Initialize(operationContext, applicationContext);
        }

        private void LogLicenseStatus()
        {
            try
            {
                var state = LicenseStatusPretty();
                var msg = $"Application license is {state}.";
                // Only a valid license logs at Information level; grace period, any other status,
                // and a missing manager (null) all log as warnings.
                switch (LicenseContent?.LicenseStatus)
                {
                    case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusValid:
                        Log.Information(msg);
                        break;
                    case MFilesAPI.MFApplicationLicenseStatus.MFApplicationLicenseStatusGracePeriod:
                        Log.Warning(msg);
                        break;
                    default:
                        Log.Warning(msg);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error getting license status.");
            }
        }

        private string LicenseStatusPretty()
        {
            const string prefix = nameof(MFilesAPI.MFApplicationLicenseStatus);

            // Strips the enum type name from the value's name and splits it into words. For
            // example, MFApplicationLicenseStatusGracePeriod becomes "GracePeriod", then " Grace
            // Period" after the regex, then "grace period" after trimming and lowering.
            var str = GetApplicationLicenseStatus().ToString().Substring(prefix.Length);
            if (!string.IsNullOrWhiteSpace(str))
            {
                var pretty = System.Text.RegularExpressions.Regex.Replace(str, "([A-Z])", " $1",
                    System.Text.RegularExpressions.RegexOptions.Compiled, TimeSpan.FromSeconds(30.0)).Trim().ToLower();
                if (!string.IsNullOrWhiteSpace(pretty))
                {
                    str = pretty;
                }
            }
            else
            {
                // Falls back to the manager's raw status name when nothing is left after the
                // prefix is removed.
                str = LicenseContent?.LicenseStatus.ToString();
            }
            return str;
        }
    }
}
