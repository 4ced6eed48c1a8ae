/*
 * Picks the Windows Event Log event id for each Serilog event from its "EventId" property, falling
 * back to a fixed id set at construction.
 */
using Serilog;
using Serilog.Events;
using Serilog.Sinks.EventLog;
using System;
using System.Linq;

namespace Fenleno.RestObjectTypeConnector
{
    public class EventIdProvider : IEventIdProvider
    {
        // Fallback EventId
        public readonly ushort DefaultEventId;
        public EventIdProvider(ushort defaultEventId)
        {
            DefaultEventId = defaultEventId;
        }
        public ushort ComputeEventId(LogEvent logEvent)
        {
            // A null event, a null property bag or a missing "EventId" key all fall back to the
            // default.
            if (logEvent == null || logEvent.Properties?.Keys.Contains("EventId") != true)
            {
                return DefaultEventId;
            }
            ushort eventId;
            // The property's text form must parse as a ushort, so values such as 70000 or -1 fall
            // back to the default.
            return (ushort.TryParse(logEvent.Properties["EventId"]?.ToString(), out eventId)) ?
                eventId : DefaultEventId;
        }
    }
}
