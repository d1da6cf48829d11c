/*
 * Writes log entries to one of three places: a database stored procedure, a daily XML file, or the
 * Windows event log. The public WriteEntry overloads fill in defaults (an empty workstation, the
 * server name as source, the database repository) and then choose a writer from the repository
 * value. If a database write fails, it falls back to the file writer, and then to the Windows log.
 * The Windows log writer swallows its own errors. The file writer keeps the current day's dataset
 * in static fields, guarded by a lock, and loads a new file only when the date-based file name
 * changes.
 */
using System;
using System.Data;
using System.IO;
using Miratix.Kernel;
using Miratix.Data;

namespace Miratix.Kernel.Tracing
{
    public class EventLog
    {

        /// <summary>
        /// Path of the file whose rows are held in CurrentFileLog; comparing it with today's path
        /// detects a change of day.
        /// </summary>
        private static string CurrentLogFileName = String.Empty;
        /// <summary>
        /// Serializes file writes, so that loading, adding a row and saving the shared dataset
        /// happen as one step.
        /// </summary>
        private static object thisLock = new object();
        private static EventLogDS CurrentFileLog = null;

        /// <summary>
        /// Must run under thisLock, because it replaces the shared static dataset; WriteEntryFile
        /// is its only caller and holds the lock.
        /// </summary>
        private static void LoadEventLogFile()
        {
            //sino existe el directorio lo creamos
            if (!System.IO.Directory.Exists(Path.Combine(Server.ApplicationDataFolder, "Log")))
            {
                System.IO.Directory.CreateDirectory(Path.Combine(Server.ApplicationDataFolder, "Log"));
            }
            // The name embeds today's local date as day, month and four-digit year, so each day
            // gets its own file.
            string fileName = Path.Combine(Server.ApplicationDataFolder, "Log", "Log" + DateTime.Today.ToString("ddMMyyyy") + ".xml");

            // The same day reuses the in-memory rows; a new day loads that day's file, or starts
            // it empty.
            if (CurrentLogFileName != fileName)
            {
                CurrentFileLog = new EventLogDS();

                if (System.IO.File.Exists(fileName))
                {
                    CurrentFileLog.ReadXml(fileName);
                }
                else
                {
                    // Creates the file at once, so it exists even before the first row is saved.
                    CurrentFileLog.WriteXml(fileName);
                }
                CurrentLogFileName = fileName;
            }

        }


        private static void WriteEntryDatabase(string message, EventLogType type, string workstation, string source)
        {
            IDbConnection con = null;
            DateTime currentDate = DateTime.Now;
            try
            {
                con = DataServices.OpenConnection();
                StoredProcedure sp = new StoredProcedure("dbo", "EventLogINS", con);

                // Date holds local midnight, while Time holds a separate UTC timestamp taken a
                // moment later.
                sp.Parameters.Add("@Date", DbType.DateTime).Value = currentDate.Date;
                sp.Parameters.Add("@Time", DbType.DateTimeOffset).Value = DateTimeOffset.Now.ToUniversalTime();
                sp.Parameters.Add("@Message", DbType.String).Value = message;
                sp.Parameters.Add("@Type", DbType.Int32).Value = type;
                sp.Parameters.Add("@Source", DbType.String).Value = source;
                sp.Parameters.Add("@Workstation", DbType.String).Value = workstation;
                sp.Execute();
            }

            catch (Exception ex)
            {
                try
                {
                    // The fallback entry carries the database exception text first, followed by
                    // the original message.
                    WriteEntryFile("Error en sistema de eventos: " + ex.ToString() + "\n" + message, type, workstation, source);
                }
                catch (Exception ex2)
                {
                    // This is written to the Windows log, which never throws.
                    WriteEntryWindowsLog("Error en sistema de eventos." + ex2.ToString() + "\n Error original: " + message, EventLogType.Error, workstation, source);
                }                
            }
            finally
            {
                // Runs whether or not the call succeeded; con is still null if OpenConnection
                // threw.
                DataServices.CloseConnection(con);
            }
        }

        private static void WriteEntryFile(string message, EventLogType type, string workstation, string source)
        {
            try
            {
                lock (thisLock)
                {
                    DateTime currentDate = DateTime.Now;
                    LoadEventLogFile();
                    EventLogDS.LogRow row = CurrentFileLog.Log.NewLogRow();
                    row.Date = currentDate.Date;
                    row.Time = currentDate;
                    row.Message = message;
                    row.Type = (int)type;
                    row.Source = source;
                    row.Workstation = workstation;
                    CurrentFileLog.Log.AddLogRow(row);
                    // Rewrites the whole day's file on every entry, so the file always matches the
                    // in-memory rows.
                    CurrentFileLog.WriteXml(CurrentLogFileName);
                }
            }
            catch (Exception ex)
            {
                throw ex;                
            }

        }

        private static void WriteEntryWindowsLog(string message, EventLogType type, string workstation, string source)
        {
            // Any type not matched below is logged as Information.
            System.Diagnostics.EventLogEntryType eventType = System.Diagnostics.EventLogEntryType.Information;
            switch (type)
            {
                case EventLogType.Information:
                    eventType = System.Diagnostics.EventLogEntryType.Information;
                    break;
                case EventLogType.Warning:
                    eventType = System.Diagnostics.EventLogEntryType.Warning;
                    break;
                case EventLogType.Error:
                    eventType = System.Diagnostics.EventLogEntryType.Error;
                    break;
            }

            try
            {
                // source is passed as the Windows event source name; any exception is ignored, so
                // this writer never throws.
                System.Diagnostics.EventLog.WriteEntry(source, message, eventType);
            }
            catch { }
            
            
        }


        /// <summary>
        /// A repository value not listed below writes nothing.
        /// </summary>
        public static void WriteEntry(string message, EventLogType type, string workstation, string source, EventLogRepository repository)
        {
            switch (repository)
            {
                case EventLogRepository.Database:
                    {
                        WriteEntryDatabase(message, type, workstation, source);
                        break;
                    }
                case EventLogRepository.File:
                    {
                        WriteEntryFile(message, type, workstation, source);
                        break;
                    }
                case EventLogRepository.WindowsLog:
                    {
                        WriteEntryWindowsLog(message, type, workstation, source);
                        break;
                    }
            }


                        
        }

        public static void WriteEntry(string message, EventLogType type, string source)
        {
            // Defaults to an empty workstation and the database repository.
            WriteEntry(message, type, String.Empty, source, EventLogRepository.Database);
        }

        public static void WriteEntry(string message, EventLogType type)
        {
            // Uses the server name as the source.
            WriteEntry(message, type, Server.ServerName);
        }

        /// <summary>
        /// Registra los errores ocurridos en la aplicación en el log de eventos
        /// </summary>
        /// <param name="sourceEx">Excepción que describe el error.</param>
        public static void LogException(Exception sourceEx)
        {
            try
            {
                // WriteEntryDatabase already handles its own failures, so this catch is reached
                // only by exceptions raised outside that handling, such as from CloseConnection.
                WriteEntryDatabase(sourceEx.ToString(), EventLogType.Error, String.Empty, Server.ServerName);
            }
            catch (Exception ex)
            {
                try
                {
                    // The retry goes through the database overload again, with both exception
                    // texts in the message.
                    WriteEntry("Error en sistema de eventos: " + ex.ToString() + "\n Error original: " + sourceEx.ToString(), EventLogType.Error, Server.ServerName);
                }
                catch
                {
                    throw ex;
                }
            }
        }
    }
}
