/*
 * Provides the external object type service for a REST source. On each OpenConnection call it
 * fills in missing configuration sections, builds a new Serilog logger enriched with vault and
 * display-name properties, and hands that logger to a DataSourceConnection. The logger's minimum
 * level comes from a LoggingLevelSwitch shared by every logger this instance builds. A
 * configuration change therefore updates the verbosity of existing loggers without reopening
 * connections. Validation reports a missing read endpoint ahead of the base findings.
 */
using MFiles.Extensibility.Applications;
using MFiles.Extensibility.ExternalObjectTypes;
using MFiles.Extensibility.Framework.Applications;
using MFiles.Extensibility.Framework.ExternalObjectTypes;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Threading;
using Fenleno.RestObjectTypeConnector.Configuration;

namespace Fenleno.RestObjectTypeConnector
{
    public class DataSource : ExternalObjectTypeService<ExternalObjectTypeConfiguration<ConfigurationRoot>>
    {
        public DataSource(IOperationContext operationContext, MFiles.Extensibility.Framework.Applications.VaultApplication vaultApplication)
            : base(operationContext, vaultApplication)
        {
            // License is null when the application is not an Application or carries no license
            // content.
            License = (vaultApplication as Application)?.LicenseContent?.License;
            EventLogSource = Application.EventLogSource;
            EventLogId = Application.EventLogId;
        }

        /// <summary>
        /// Replaced on every OpenConnection; loggers built earlier stay with the connections that
        /// received them.
        /// </summary>
        public Logger Log { get; private set; }

        public License License { get; }

        public ushort EventLogId { get; }

        public string EventLogSource { get; }

        public override string Name => ApplicationContext?.Name;

        public override System.Guid Guid => ApplicationContext?.Guid ?? Guid.Empty;

        /// <summary>
        /// The initializer overrides the constructor argument, so the switch starts at Verbose
        /// until a configuration change sets the configured level.
        /// </summary>
        private LoggingLevelSwitch MinimumLevelSwitch { get; } = new LoggingLevelSwitch(LogEventLevel.Information) { MinimumLevel = LogEventLevel.Verbose };

        public override IExternalObjectTypeConnection OpenConnection(ExternalObjectTypeConfiguration<ConfigurationRoot> config, CancellationToken stopToken)
        {
            // Missing configuration, custom section or logging section are replaced with defaults
            // so the logging members read below are never null.
            config = config ?? new ExternalObjectTypeConfiguration<ConfigurationRoot>();
            config.CustomConfiguration = config.CustomConfiguration ?? new ConfigurationRoot();
            config.CustomConfiguration.Logging = config.CustomConfiguration.Logging ?? new LoggingConfiguration();
            // The vault may be null, and then the vault enrichment properties are blank or null.
            var vault = VaultApplication?.ApplicationContext?.PermanentVault;

            // Every logger shares MinimumLevelSwitch, and the file, dashboard and event log
            // settings are passed to their sink helpers.
            Log = new LoggerConfiguration().MinimumLevel
                .ControlledBy(MinimumLevelSwitch)
                .Enrich.WithProperty("Source", EventLogSource)
                .Enrich.WithProperty("DisplayName", config.Declaration?.DisplayName)
                .Enrich.WithProperty("Vault", $"{vault?.Name} {vault?.GetGUID()}")
                .Enrich.WithProperty("VaultName", vault?.Name)
                .Enrich.WithProperty("VaultGuid", vault?.GetGUID())
                .TryWriteToFiles(config.CustomConfiguration.Logging.File, config.Declaration)
                .TryWriteToSeq(EventLogSource, config.CustomConfiguration.Logging.Dashboard, VaultApplication?.ApplicationContext?.PermanentVault, License)
                .TryWriteToEventLog(EventLogSource, EventLogId, config.CustomConfiguration.Logging.EventLog,
                outputTemplate: "{Vault}{NewLine}{DisplayName}{NewLine}----{NewLine}{Message}{NewLine}{Exception}")
                .Enrich.FromLogContext()
                .Enrich.FromGlobalLogContext()
                .CreateLogger();

            // The connection receives the same logger and stop token, so its logging follows later
            // level changes.
            return new DataSourceConnection(config, vault, Log, stopToken);
        }

        protected override void OnConfigurationChange(IOperationContext operationContext, string instanceId, ExternalObjectTypeConfiguration<ConfigurationRoot> configuration)
        {
            base.OnConfigurationChange(operationContext, instanceId, configuration);

            // Passing null as the old configuration makes the comparison differ for any non-null
            // logging section, so each change reapplies the configured level.
            OnMinimumLevelSwitchUpdated(null, configuration?.CustomConfiguration?.Logging);
        }

        private void OnMinimumLevelSwitchUpdated(LoggingConfiguration oldConfig, LoggingConfiguration newConfig)
        {
            // A null logging section leaves the current level untouched.
            if (oldConfig?.MinimumLogLevel != newConfig?.MinimumLogLevel && newConfig is LoggingConfiguration)
            {
                if (MinimumLevelSwitch is LoggingLevelSwitch)
                {
                    MinimumLevelSwitch.MinimumLevel = newConfig.MinimumLogLevel;
                }
            }
        }

        public override System.Collections.Generic.IEnumerable<ValidationFinding> RunCustomValidation(IOperationContext operationContext, string instance, ExternalObjectTypeConfiguration<ConfigurationRoot> newConfiguration)
        {
            // The error is yielded but validation continues, so base findings are still reported
            // after it.
            if (newConfiguration?.CustomConfiguration?.ReadEndpoint == null)
            {
                yield return new ValidationFinding(ValidationFindingType.Error, nameof(ConfigurationRoot.ReadEndpoint), "Must be defined.");
            }

            var finds = base.RunCustomValidation(operationContext, instance, newConfiguration);
            // A null result from the base is treated as no findings.
            foreach (var find in finds ?? new List<MFiles.VAF.Configuration.ValidationFinding>())
                yield return find;
        }

        public override UserLevel SetupUserLevel => UserLevel.Administrator;

        public override string GetCustomInfoMessage(ConfiguredInstanceData<ExternalObjectTypeConfiguration> connection)
        {
            // A connection that is null, or whose configuration is another type, gives a null
            // config and the message "Enabled: " with an empty value.
            var config = connection?.Configuration as ExternalObjectTypeConfiguration<ConfigurationRoot>;
            return string.Format("Enabled: {0}", config?.Enabled);
        }
    }
}
