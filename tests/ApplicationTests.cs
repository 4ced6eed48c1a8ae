/*
 * Tests the connector application end to end through the Connector helper, which starts it the way
 * the host does. The tests cover licence status with no licence and with a refused one, logging to
 * per-level folders and to the event log, and configuration validation. CaptureStandardError
 * temporarily replaces Console.Error, because the tests expect the application's event log lines
 * to appear there. Each test builds its own Connector, so no state carries over between tests.
 */
using System;
using System.IO;
using System.Linq;
using MFiles.Extensibility.Framework.Applications;
using MFiles.Extensibility.Framework.ExternalObjectTypes;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Serilog.Events;
using Xunit;

namespace Fenleno.RestObjectTypeConnector.Tests
{
	public class ApplicationTests
	{
		/// <summary>
		/// The previous writer is restored in finally, so a throwing action cannot leave later
		/// tests writing into this StringWriter. The captured text is returned only when the action
		/// completes; an exception from the action propagates instead.
		/// </summary>
		private static string CaptureStandardError(Action action)
		{
			var error = Console.Error;
			var captured = new StringWriter();
			Console.SetError(captured);
			try
			{
				action();
			}
			finally
			{
				Console.SetError(error);
			}
			return captured.ToString();
		}

		[Fact]
		public void StartsWithoutLicenceAndServesTheDataSource()
		{
			Connector connector = null;
			// Construction runs inside the capture because the licence warning is written while
			// the application starts.
			var log = CaptureStandardError(() => connector = new Connector());

			Assert.Equal(MFApplicationLicenseStatus.MFApplicationLicenseStatusNotInstalled, connector.Application.GetApplicationLicenseStatus());
			Assert.Equal("License is required but not installed." + Environment.NewLine + Environment.NewLine, connector.Application.GetApplicationLicenseDetails());
			// The event log line carries the default event id 9000 and the name of Connector's
			// default vault.
			Assert.Contains("REST Object Type Connector [9000] Warning: Test vault", log);
			Assert.Contains("Application license is not installed.", log);
		}

		[Fact]
		public void LicenceThatTheDecoderRefusesIsAFormatError()
		{
			var connector = new Connector();

			// A JSON licence that the decoder refuses must give a format error, not the
			// not-installed status.
			connector.Application.SetApplicationLicense("{ \"IssuedBy\": \"anyone\" }");

			Assert.Equal(MFApplicationLicenseStatus.MFApplicationLicenseStatusFormatError, connector.Application.GetApplicationLicenseStatus());
			var details = connector.Application.GetApplicationLicenseDetails();
			Assert.Contains("License is incorrect. The file is either not a license or it is corrupt or falsified.", details);
		}

		[Fact]
		public void ConnectionLogsToLevelFoldersAndEventLogAndFollowsTheMinimumLevel()
		{
			// A fresh folder for each run lets each level folder be expected to hold exactly one
			// file, which Single in Read relies on.
			var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			var connector = new Connector();
			DataSourceConnection connection = null;
			var eventLog = CaptureStandardError(() =>
			{
				// The {external-repository} placeholder resolves to the declaration's display
				// name, so files land under folder/Projects/logs/<level>, as Read at the end
				// expects.
				connection = (DataSourceConnection)connector.Open(Connector.Read("http://127.0.0.1:9/items"), $$"""
					"Logging": { "File": { "Enabled": true, "Folder": "{{folder}}/{external-repository}/logs" }, "External dashboard": { "Enabled": true } }
					""");
				connection.Log.Debug("debug event");
				connection.Log.Information("info event");
				connection.Log.ForContext("EventId", 9101).Warning("warning event");
			});
			// With no MinimumLogLevel the logger enables Verbose. After ConfigurationChanged sets
			// Warning, the same logger object rejects Information, so the change applies to an
			// open connection.
			Assert.True(connection.Log.IsEnabled(LogEventLevel.Verbose));
			connector.DataSource.ConfigurationChanged(connector.Context, "1", Connector.Configuration(Connector.Mapping, """ "Logging": { "MinimumLogLevel": "Warning" } """));
			Assert.False(connection.Log.IsEnabled(LogEventLevel.Information));
			// Disposing the logger before the files are read lets the file sinks flush and release
			// them.
			connection.Log.Dispose();

			string Read(string level) => File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Projects", "logs", level)).Single());
			var events = new[] { "debug event", "info event", "warning event" };
			// Each level folder keeps its own level and the levels above it: verbose has all three
			// events, info has two, and warning has only the warning.
			Assert.Equal(new[] { true, true, true }, events.Select(Read("verbose").Contains));
			Assert.Equal(new[] { false, true, true }, events.Select(Read("info").Contains));
			Assert.Equal(new[] { false, false, true }, events.Select(Read("warning").Contains));
			Assert.Contains("debug event", Read("debug"));
			// Information goes to the event log with the default id 9000, the warning uses its
			// EventId property 9101, and debug never reaches it.
			Assert.Contains("[9000] Information: Test vault", eventLog);
			Assert.Contains("[9101] Warning: Test vault", eventLog);
			Assert.DoesNotContain("debug event", eventLog);
			Assert.False(connector.Vault.TryGetValueFromNVS("DashboardUrl", out _, NvsNamespaces.Logging));
			Directory.Delete(folder, true);
		}

		[Fact]
		public void ConfigurationIsValidatedAndDescribed()
		{
			var connector = new Connector();
			// Merging an explicit null removes the read endpoint from the configuration.
			var withoutRead = Connector.Configuration(Connector.Mapping, """ "ReadEndpoint": null """);

			var finding = Assert.Single(connector.DataSource.RunCustomValidation(connector.Context, "1", withoutRead));
			Assert.Equal((ValidationFindingType.Error, "ReadEndpoint", "Must be defined."), (finding.Type, finding.Path, finding.Message));
			// The explicit null fails with one error, while leaving the member out of the merged
			// configuration yields no findings.
			Assert.Empty(connector.DataSource.RunCustomValidation(connector.Context, "1", Connector.Configuration(Connector.Mapping)));
			// The info message reports only the Enabled flag, even for a configuration that fails
			// validation.
			Assert.Equal("Enabled: True", connector.DataSource.GetCustomInfoMessage(
				new ConfiguredInstanceData<ExternalObjectTypeConfiguration> { Configuration = withoutRead }));
			Assert.Throws<FormatException>(() => connector.Open(""" "DataFormat": "Csv" """));
		}
	}
}
