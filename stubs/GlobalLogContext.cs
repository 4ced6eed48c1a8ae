// Stand-in for Serilog.Enrichers.GlobalLogContext: properties pushed for the whole process, added to every event of a
// logger enriched FromGlobalLogContext() unless the event has them already.
using System;
using System.Collections.Generic;
using Serilog.Configuration;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Context
{
	public static class GlobalLogContext
	{
		private static readonly List<KeyValuePair<string, object>> properties = new List<KeyValuePair<string, object>>();

		/// <summary>
		/// The library's PushProperty also takes a destructureObjects flag. This stub has no such
		/// flag and never destructures the value it pushes.
		/// </summary>
		public static IDisposable PushProperty(string name, object value)
		{
			var property = new KeyValuePair<string, object>(name, value);
			lock (properties)
				properties.Add(property);
			return new Pushed(property);
		}

		internal static void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
		{
			lock (properties)
				for (var i = properties.Count - 1; i >= 0; i--)
					logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty(properties[i].Key, properties[i].Value));
		}

		private class Pushed : IDisposable
		{
			private readonly KeyValuePair<string, object> property;

			public Pushed(KeyValuePair<string, object> property)
			{
				this.property = property;
			}

			public void Dispose()
			{
				lock (properties)
					properties.Remove(property);
			}
		}
	}

	internal class GlobalLogContextEnricher : ILogEventEnricher
	{
		public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory) => GlobalLogContext.Enrich(logEvent, propertyFactory);
	}
}

namespace Serilog
{
	public static class GlobalLogContextLoggerConfigurationExtensions
	{
		public static LoggerConfiguration FromGlobalLogContext(this LoggerEnrichmentConfiguration enrich) =>
			enrich.With(new GlobalLogContextEnricher());
	}
}
