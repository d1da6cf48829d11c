/*
 * Defines a typed DataTable named Conteo with fifteen columns, and a row class whose properties
 * read and write those columns by name. The table overrides row creation so that every row it
 * makes is a ConteoRow, which is what lets NewConteoRow cast the result of NewRow without failing.
 */
using System;
using System.Data;

namespace Miratix.Business.Distribucion.Datasets
{
    /// <summary>
    /// Tabla tipada del informe RDLC del conteo (su .xsd no viene en el código): una fila por partida, con las
    /// cantidades en cajas y botellas. ToPdf la entrega en las vistas Conteo, Tarimas y Plasticos.
    /// </summary>
    public class ConteoDataTable : DataTable
    {
        public ConteoDataTable()
            : base("Conteo")
        {
            // The first five columns are strings for the route, the count type and the product;
            // the ten after them are decimals, with the Cajas and Botellas pairs following
            // Cantidad, Conteo and Faltante.
            Columns.Add("Ruta", typeof(string));
            Columns.Add("CodigoTipoConteo", typeof(string));
            Columns.Add("Descripcion", typeof(string));
            Columns.Add("CodigoProducto", typeof(string));
            Columns.Add("DescripcionProducto", typeof(string));
            // No column gets a DefaultValue, so each column of a new row holds DBNull until it is
            // set.
            Columns.Add("Factor", typeof(decimal));
            Columns.Add("Cantidad", typeof(decimal));
            Columns.Add("Conteo", typeof(decimal));
            Columns.Add("Faltante", typeof(decimal));
            Columns.Add("CantidadCajas", typeof(decimal));
            Columns.Add("CantidadBotellas", typeof(decimal));
            Columns.Add("ConteoCajas", typeof(decimal));
            Columns.Add("ConteoBotellas", typeof(decimal));
            Columns.Add("FaltanteCajas", typeof(decimal));
            Columns.Add("FaltanteBotellas", typeof(decimal));
        }

        public ConteoRow NewConteoRow()
        {
            // The row is detached and must still be added to Rows to become part of the table.
            return (ConteoRow)NewRow();
        }

        /// <summary>
        /// GetRowType and NewRowFromBuilder both name ConteoRow; if NewRowFromBuilder built a plain
        /// DataRow, the cast in NewConteoRow would throw.
        /// </summary>
        protected override Type GetRowType()
        {
            return typeof(ConteoRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new ConteoRow(builder);
        }
    }

    public class ConteoRow : DataRow
    {
        /// <summary>
        /// Internal and taking the DataRowBuilder, so rows come only from this table's NewRow,
        /// never from outside the assembly.
        /// </summary>
        internal ConteoRow(DataRowBuilder builder)
            : base(builder)
        {
        }

        /// <summary>
        /// Getters cast directly, so reading a column that still holds DBNull throws
        /// InvalidCastException; for example, a row where only Cantidad was set fails on reading
        /// Conteo.
        /// </summary>
        public string Ruta { get { return (string)this["Ruta"]; } set { this["Ruta"] = value; } }
        public string CodigoTipoConteo { get { return (string)this["CodigoTipoConteo"]; } set { this["CodigoTipoConteo"] = value; } }
        public string Descripcion { get { return (string)this["Descripcion"]; } set { this["Descripcion"] = value; } }
        public string CodigoProducto { get { return (string)this["CodigoProducto"]; } set { this["CodigoProducto"] = value; } }
        public string DescripcionProducto { get { return (string)this["DescripcionProducto"]; } set { this["DescripcionProducto"] = value; } }
        /// <summary>
        /// Properties find their columns by name, so renaming a column in the constructor breaks
        /// the matching property only at run time.
        /// </summary>
        public decimal Factor { get { return (decimal)this["Factor"]; } set { this["Factor"] = value; } }
        public decimal Cantidad { get { return (decimal)this["Cantidad"]; } set { this["Cantidad"] = value; } }
        public decimal Conteo { get { return (decimal)this["Conteo"]; } set { this["Conteo"] = value; } }
        public decimal Faltante { get { return (decimal)this["Faltante"]; } set { this["Faltante"] = value; } }
        public decimal CantidadCajas { get { return (decimal)this["CantidadCajas"]; } set { this["CantidadCajas"] = value; } }
        public decimal CantidadBotellas { get { return (decimal)this["CantidadBotellas"]; } set { this["CantidadBotellas"] = value; } }
        public decimal ConteoCajas { get { return (decimal)this["ConteoCajas"]; } set { this["ConteoCajas"] = value; } }
        public decimal ConteoBotellas { get { return (decimal)this["ConteoBotellas"]; } set { this["ConteoBotellas"] = value; } }
        public decimal FaltanteCajas { get { return (decimal)this["FaltanteCajas"]; } set { this["FaltanteCajas"] = value; } }
        public decimal FaltanteBotellas { get { return (decimal)this["FaltanteBotellas"]; } set { this["FaltanteBotellas"] = value; } }
    }
}
