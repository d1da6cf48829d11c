/*
 * Defines a DataSet holding one table, Log, whose six columns are fixed by the table's
 * constructor, plus a typed row class with one property per column. The table's overrides make
 * every row it creates a LogRow, which is what lets NewLogRow cast the result of NewRow. The
 * string properties store null as DBNull and read DBNull back as null. The date and integer
 * properties cast directly, so those columns must be set before they are read.
 */
using System;
using System.Data;

namespace Miratix.Kernel.Tracing
{
    /// <summary>
    /// DataSet tipado del log de eventos en archivo (un archivo XML por día, ver EventLog.WriteEntryFile).
    /// Escrito a mano en lugar del EventLogDS.xsd/Designer que faltan: sólo la tabla Log y lo que EventLog usa.
    /// </summary>
    [Serializable]
    public class EventLogDS : DataSet
    {
        private LogDataTable tableLog;

        public EventLogDS()
        {
            this.DataSetName = "EventLogDS";
            this.tableLog = new LogDataTable();
            // Adding the table to Tables makes it part of the set, so it travels with the set when
            // the set is written or read as XML.
            this.Tables.Add(this.tableLog);
        }

        public LogDataTable Log
        {
            get { return this.tableLog; }
        }

        /// <summary>
        /// Tabla Log: Date, Time, Message, Type, Source, Workstation
        /// </summary>
        [Serializable]
        public class LogDataTable : DataTable
        {
            public LogDataTable()
            {
                this.TableName = "Log";
                this.Columns.Add("Date", typeof(DateTime));
                this.Columns.Add("Time", typeof(DateTime));
                this.Columns.Add("Message", typeof(string));
                this.Columns.Add("Type", typeof(int));
                this.Columns.Add("Source", typeof(string));
                this.Columns.Add("Workstation", typeof(string));
            }

            public LogRow NewLogRow()
            {
                // This cast holds because NewRow builds its row through the NewRowFromBuilder
                // override below.
                return (LogRow)this.NewRow();
            }

            public void AddLogRow(LogRow row)
            {
                this.Rows.Add(row);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new LogRow(builder);
            }

            /// <summary>
            /// Tells DataTable which row type to use when it creates arrays of rows, such as the
            /// result of Select.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(LogRow);
            }
        }

        /// <summary>
        /// Renglón de la tabla Log
        /// </summary>
        public class LogRow : DataRow
        {
            /// <summary>
            /// Internal, so code outside this assembly gets rows through the table's NewRow.
            /// </summary>
            internal LogRow(DataRowBuilder builder) : base(builder) { }

            public DateTime Date
            {
                get { return (DateTime)this["Date"]; }
                set { this["Date"] = value; }
            }

            public DateTime Time
            {
                get { return (DateTime)this["Time"]; }
                set { this["Time"] = value; }
            }

            public string Message
            {
                get { return this["Message"] as string; }
                // Null is written as DBNull.Value, which the getter's as string turns back into
                // null.
                set { this["Message"] = (object)value ?? DBNull.Value; }
            }

            public int Type
            {
                get { return (int)this["Type"]; }
                set { this["Type"] = value; }
            }

            public string Source
            {
                get { return this["Source"] as string; }
                set { this["Source"] = (object)value ?? DBNull.Value; }
            }

            public string Workstation
            {
                get { return this["Workstation"] as string; }
                set { this["Workstation"] = (object)value ?? DBNull.Value; }
            }
        }
    }
}
