// Stand-in for Serilog.Sinks.EventLog: there is no Windows event log here, so each event is written to standard error
// with its source, its event id from the IEventIdProvider, its level and the output template rendered.
using System;
using System.IO;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;
using Serilog.Sinks.EventLog;

namespace Serilog.Sinks.EventLog
{
	public interface IEventIdProvider
	{
		ushort ComputeEventId(LogEvent logEvent);
	}

	internal class EventLogSink : ILogEventSink
	{
		private readonly string source;
		private readonly ITextFormatter formatter;
		private readonly IEventIdProvider eventIdProvider;

		public EventLogSink(string source, ITextFormatter formatter, IEventIdProvider eventIdProvider)
		{
			this.source = source;
			this.formatter = formatter;
			this.eventIdProvider = eventIdProvider;
		}

		public void Emit(LogEvent logEvent)
		{
			var text = new StringWriter();
			formatter.Format(logEvent, text);
			Console.Error.WriteLine($"{source} [{eventIdProvider?.ComputeEventId(logEvent) ?? 0}] {logEvent.Level}: {text.ToString().TrimEnd()}");
		}
	}
}

namespace Serilog
{
	public static class EventLogLoggerConfigurationExtensions
	{
		public static LoggerConfiguration EventLog(this LoggerSinkConfiguration sinkConfiguration, string source,
			bool manageEventSource = false, string outputTemplate = "{Message}{NewLine}{Exception}",
			LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum, IEventIdProvider eventIdProvider = null) =>
			sinkConfiguration.Sink(new EventLogSink(source, new MessageTemplateTextFormatter(outputTemplate), eventIdProvider), restrictedToMinimumLevel);
	}
}
