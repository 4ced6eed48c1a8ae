// The host's part: M-Files Server can't be had here, so this program makes the stand-in vault and contexts, starts the
// application as the server does, and drives one connection with the configuration file it is given.
//
// Usage: Host --config FILE [--vault FILE] [--licence FILE] COMMAND
//   read [--since DATE] [--until DATE]    insert NAME=VALUE...    update ID NAME=VALUE...    delete ID
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Fenleno.RestObjectTypeConnector;
using Fenleno.RestObjectTypeConnector.Configuration;
using MFiles.Extensibility.Applications;
using MFiles.Extensibility.ExternalObjectTypes;
using MFiles.Extensibility.Framework.Applications;
using MFiles.Extensibility.Framework.ExternalObjectTypes;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;

// Each argument that starts with "--" takes the next argument as its value, and every other
// argument becomes a command word in order. For example, "--config c.json update 7 Name=X" gives
// the options {--config: c.json} and the command [update, 7, Name=X].
var options = new Dictionary<string, string>();
var command = new List<string>();
for (var i = 0; i < args.Length; i++)
{
	if (args[i].StartsWith("--"))
		options[args[i]] = args[++i];
	else
		command.Add(args[i]);
}
// An option that was not given yields null, and the checks below treat null as "not supplied".
string Option(string name) => options.TryGetValue(name, out var value) ? value : null;

// The same vault object backs both the operation context and the application context, so both see
// the objects loaded from --vault, which is a JSON array of ObjectVersion.
var vault = new Vault { Name = "Sample vault", Guid = "{C7B2E5A0-3D4F-4B8E-9A61-2F0D8C4E7B15}" };
if (Option("--vault") is string vaultFile)
	vault.Objects = JsonConvert.DeserializeObject<List<ObjectVersion>>(File.ReadAllText(vaultFile));
var operationContext = new HostOperationContext { TransactionVault = vault };

var application = new Application();
application.Initialize(operationContext, new HostApplicationContext { PermanentVault = vault, Guid = Guid.NewGuid(), Name = "REST Object Type Connector" });
if (Option("--licence") is string licenceFile)
	application.SetApplicationLicense(File.ReadAllText(licenceFile));
Console.WriteLine($"Licence: {application.GetApplicationLicenseStatus()}");
Console.WriteLine(application.GetApplicationLicenseDetails().Trim());

// Single throws unless the application exposes exactly one DataSource service.
var dataSource = application.Services.OfType<DataSource>().Single();
// --config is required: without it, Option returns null and File.ReadAllText throws.
var configuration = JsonConvert.DeserializeObject<ExternalObjectTypeConfiguration<ConfigurationRoot>>(File.ReadAllText(Option("--config")));
// Validation runs with instance id "1" before any connection is opened. Only findings of type
// Error end the run with exit code 1, and any other finding is just printed.
var findings = dataSource.RunCustomValidation(operationContext, "1", configuration).ToList();
findings.ForEach(f => Console.WriteLine($"Validation: {f}"));
if (findings.Any(f => f.Type == ValidationFindingType.Error))
	return 1;
Console.WriteLine(dataSource.GetCustomInfoMessage(new ConfiguredInstanceData<ExternalObjectTypeConfiguration> { Configuration = configuration }));
// This mirrors the host saving the configuration: the same instance id is used, and it comes
// before OpenConnection.
dataSource.ConfigurationChanged(operationContext, "1", configuration);

var connection = dataSource.OpenConnection(configuration, CancellationToken.None);
var columns = connection.GetAvailableColumns();
// Insert, update and delete are refused when the connection does not allow them. Any other command
// maps to false here and reaches the default case below.
if (command.FirstOrDefault() switch { "insert" => !connection.CanInsert(), "update" => !connection.CanUpdate(), "delete" => !connection.CanDelete(), _ => false })
{
	Console.WriteLine($"The configuration does not allow {command[0]}.");
	connection.CloseConnection();
	return 1;
}
switch (command.FirstOrDefault())
{
	case "read":
		// Each bound's flag is true only when that bound was given, and a missing bound is passed
		// as default(DateTime) from Date(null).
		if (Option("--since") != null || Option("--until") != null)
			connection.SetTimestampRangeToRetrieve(Option("--since") != null, Date(Option("--since")), Option("--until") != null, Date(Option("--until")));
		foreach (var item in connection.GetItems())
			Console.WriteLine(string.Join("; ", columns.Select(c => $"{c.Name}={Convert.ToString(item.Values[c.Ordinal], CultureInfo.InvariantCulture)}")));
		break;
	case "insert":
		// The title passed is null, and the id that InsertItem returns is printed.
		Console.WriteLine($"Inserted: {connection.InsertItem(Values(command.Skip(1)), null)}");
		break;
	case "update":
		// No previous values are supplied, so the update receives an empty list.
		connection.UpdateItem(command[1], Values(command.Skip(2)), new List<ColumnValue>());
		Console.WriteLine($"Updated: {command[1]}");
		break;
	case "delete":
		// The id is wrapped in a ColumnValue that has no Definition.
		connection.DeleteItem(new ColumnValue { Value = command[1] });
		Console.WriteLine($"Deleted: {command[1]}");
		break;
	default:
		Console.WriteLine("Commands: read [--since DATE] [--until DATE], insert NAME=VALUE..., update ID NAME=VALUE..., delete ID");
		connection.CloseConnection();
		return 2;
}
connection.CloseConnection();
return 0;

// Null yields default(DateTime). Text without a zone is taken as UTC, and text with an offset is
// converted to UTC.
static DateTime Date(string text) => text == null ? default : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

// Each assignment is split at its first '=' only, so a value may itself contain '='. The name must
// match exactly one column, otherwise Single throws. The value is parsed by the column's type, for
// example "Count=5" on an integer column gives the int 5, and columns of other types keep the text
// as it is.
List<ColumnValue> Values(IEnumerable<string> assignments) => assignments.Select(a => a.Split('=', 2)).Select(a =>
{
	var column = columns.Single(c => c.Name == a[0]);
	object value = column.Type switch
	{
		ColumnType.TYPE_INTEGER => int.Parse(a[1], CultureInfo.InvariantCulture),
		ColumnType.TYPE_BOOLEAN => bool.Parse(a[1]),
		ColumnType.TYPE_FLOAT => double.Parse(a[1], CultureInfo.InvariantCulture),
		ColumnType.TYPE_DATETIME => Date(a[1]),
		_ => a[1]
	};
	return new ColumnValue { Definition = column, Value = value };
}).ToList();
