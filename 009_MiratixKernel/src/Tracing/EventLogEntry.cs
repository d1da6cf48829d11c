/*
 * Holds one log event's fields as settable properties with no behavior: ID, Date, Time with
 * offset, Message, Source, WorkStation, Type.
 */
using System;

namespace Miratix.Kernel.Tracing
{
    public class EventLogEntry
    {
        public int ID { get; set; }
        public DateTime Date { get; set; }
        public DateTimeOffset Time { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public string WorkStation { get; set; }
        public string Type { get; set; }
    }
}
