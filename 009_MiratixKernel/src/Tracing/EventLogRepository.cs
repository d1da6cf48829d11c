/*
 * Destinations for event log entries, numbered from one: database, file or Windows log.
 */
namespace Miratix.Kernel.Tracing
{
    public enum EventLogRepository { Database = 1, File = 2, WindowsLog = 3 }
}
