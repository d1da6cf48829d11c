/*
 * Builds, in code, a DataSet with one table of sale lines: product, description, quantity, price
 * and total. The table overrides GetRowType and NewRowFromBuilder so that NewRow hands back a
 * typed SalidaInventarioPrecioRow. The row's properties read and write the columns by name.
 */
using System;
using System.Data;

namespace Miratix.Business.Ventas.Informes
{
    /// <summary>
    /// DataSet tipado de los informes de ventas (su .xsd no viene en el código): la tabla
    /// SalidaInventarioPrecio alimenta el origen "SalidaPrecio" del formato RDLC de la venta.
    /// </summary>
    public partial class InformeDS : DataSet
    {
        public InformeDS()
        {
            DataSetName = "InformeDS";
            // The table is added in the constructor, so every new InformeDS already holds it under
            // the name SalidaInventarioPrecio.
            Tables.Add(new SalidaInventarioPrecioDataTable());
        }

        public partial class SalidaInventarioPrecioDataTable : DataTable
        {
            public SalidaInventarioPrecioDataTable()
                : base("SalidaInventarioPrecio")
            {
                Columns.Add("Producto", typeof(string));
                Columns.Add("Descripcion", typeof(string));
                Columns.Add("Cantidad", typeof(decimal));
                Columns.Add("Precio", typeof(decimal));
                Columns.Add("Total", typeof(decimal));
            }

            public SalidaInventarioPrecioRow NewSalidaInventarioPrecioRow()
            {
                // The cast holds because NewRowFromBuilder below makes every row of this table a
                // SalidaInventarioPrecioRow. The new row is not yet part of Rows until it is
                // added.
                return (SalidaInventarioPrecioRow)NewRow();
            }

            protected override Type GetRowType()
            {
                return typeof(SalidaInventarioPrecioRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new SalidaInventarioPrecioRow(builder);
            }
        }

        public partial class SalidaInventarioPrecioRow : DataRow
        {
            internal SalidaInventarioPrecioRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            /// <summary>
            /// Each getter casts the stored object. A new row's columns hold DBNull until they are
            /// set, and reading one in that state throws InvalidCastException.
            /// </summary>
            public string Producto { get { return (string)this["Producto"]; } set { this["Producto"] = value; } }
            public string Descripcion { get { return (string)this["Descripcion"]; } set { this["Descripcion"] = value; } }
            public decimal Cantidad { get { return (decimal)this["Cantidad"]; } set { this["Cantidad"] = value; } }
            public decimal Precio { get { return (decimal)this["Precio"]; } set { this["Precio"] = value; } }
            public decimal Total { get { return (decimal)this["Total"]; } set { this["Total"] = value; } }
        }
    }
}
