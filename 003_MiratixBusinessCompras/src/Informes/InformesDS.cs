/*
 * Typed DataSet class for purchasing reports with a nested SystemInfo table made of two string
 * columns, Empresa and Sucursal, and a byte[] column, Logo. SystemInfoDataTable creates the
 * columns in its constructor and overrides the row factory methods, so its rows are SystemInfoRow
 * instances. Their properties read and write the columns through the table's column accessors.
 */
using System;
using System.Data;

namespace Miratix.Business.Compras.Informes
{
    /// <summary>
    /// DataSet tipado de los informes de Compras (Orden, Presupuesto, Recepción). La tabla SystemInfo
    /// lleva el membrete: empresa, sucursal y logo, que los formatos RDLC leen como fuente "SystemInfo".
    /// </summary>
    public class InformesDS : DataSet
    {
        /// <summary>
        /// Tabla del membrete de los informes.
        /// </summary>
        public class SystemInfoDataTable : TypedTableBase<SystemInfoRow>
        {
            /// <summary>
            /// The column names must match the ones the Column properties below look up. Any row
            /// reader that goes by column name sees these names and the table name SystemInfo.
            /// </summary>
            public SystemInfoDataTable()
                : base()
            {
                TableName = "SystemInfo";
                Columns.Add("Empresa", typeof(string));
                Columns.Add("Sucursal", typeof(string));
                Columns.Add("Logo", typeof(byte[]));
            }

            public DataColumn EmpresaColumn { get { return Columns["Empresa"]; } }
            public DataColumn SucursalColumn { get { return Columns["Sucursal"]; } }
            public DataColumn LogoColumn { get { return Columns["Logo"]; } }

            /// <summary>
            /// The cast holds because NewRowFromBuilder creates every row of this table as a
            /// SystemInfoRow.
            /// </summary>
            public SystemInfoRow NewSystemInfoRow()
            {
                return (SystemInfoRow)NewRow();
            }

            /// <summary>
            /// The row must come from NewSystemInfoRow on this same table, because Rows.Add rejects
            /// a row that belongs to another table.
            /// </summary>
            public void AddSystemInfoRow(SystemInfoRow row)
            {
                Rows.Add(row);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new SystemInfoRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(SystemInfoRow);
            }

            /// <summary>
            /// DataTable.Clone and Copy create their new table through CreateInstance, so copies
            /// stay typed with the same columns.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new SystemInfoDataTable();
            }
        }

        /// <summary>
        /// Renglón del membrete.
        /// </summary>
        public class SystemInfoRow : DataRow
        {
            private SystemInfoDataTable tableSystemInfo;

            internal SystemInfoRow(DataRowBuilder rb)
                : base(rb)
            {
                // Keeps the owning table, typed, so the properties can reach its columns without
                // casting each time.
                tableSystemInfo = (SystemInfoDataTable)Table;
            }

            public string Empresa
            {
                // If a field was never set, it holds DBNull and the cast throws
                // InvalidCastException. The same applies to Sucursal and Logo.
                get { return (string)this[tableSystemInfo.EmpresaColumn]; }
                set { this[tableSystemInfo.EmpresaColumn] = value; }
            }

            public string Sucursal
            {
                get { return (string)this[tableSystemInfo.SucursalColumn]; }
                set { this[tableSystemInfo.SucursalColumn] = value; }
            }

            public byte[] Logo
            {
                get { return (byte[])this[tableSystemInfo.LogoColumn]; }
                set { this[tableSystemInfo.LogoColumn] = value; }
            }
        }
    }
}
