/*
 * Builds the in-memory tables that a fiscal receipt report reads from: each nested table fixes its
 * columns in its constructor and produces rows of a matching DataRow subclass. Every table derives
 * from InformeDataTable<TRow>, which overrides GetRowType and NewRowFromBuilder so that
 * DataTable.NewRow creates the subclass through a factory delegate the concrete table supplies. A
 * row from a New*Row method stays detached from its table while its properties are assigned, and
 * it joins Rows only when passed to the matching Add*Row. Each property reads and writes the row
 * indexer by a column-name string that must equal the one used in the table constructor.
 */
using System;
using System.Data;

namespace Miratix.Business.Contabilidad.Datasets
{
    /// <summary>
    /// DataSet tipado con las tablas que alimentan la impresión de un comprobante fiscal (fuentes de datos del
    /// reporte: Encabezado, Comprobante, Conceptos, ConceptosDetailed, Impuestos, Subtotales, ComprobantesPago y
    /// ComprobantesRelacionados). Cada tabla crea sus renglones tipados con New*Row y los agrega con Add*Row.
    /// Leer una columna que quedó vacía (DBNull) lanza una excepción, como en un DataSet tipado.
    /// </summary>
    public partial class InformesDS : DataSet
    {
        /// <summary>
        /// Tabla cuyos renglones son del tipo TRow.
        /// </summary>
        public abstract class InformeDataTable<TRow> : DataTable where TRow : DataRow
        {
            /// <summary>
            /// Factory that turns a DataRowBuilder into a TRow. Each concrete table passes a lambda
            /// that calls its row type's internal constructor, and every row NewRowFromBuilder
            /// returns comes from here.
            /// </summary>
            private readonly Func<DataRowBuilder, TRow> crearRenglon;

            /// <summary>
            /// nombre becomes TableName through base(nombre). A null crearRenglon is not rejected
            /// here; it only fails when the first row is created.
            /// </summary>
            protected InformeDataTable(string nombre, Func<DataRowBuilder, TRow> crearRenglon) : base(nombre)
            {
                this.crearRenglon = crearRenglon;
            }

            /// <summary>
            /// Tells DataTable that its rows are TRow, so DataTable code that allocates row arrays
            /// uses TRow as the element type instead of DataRow.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(TRow);
            }

            /// <summary>
            /// DataTable.NewRow ends up here, which is what makes the casts in the New*Row methods
            /// succeed: NewEncabezadoRow calls NewRow, which calls NewRowFromBuilder(builder),
            /// which calls crearRenglon(builder), which returns new EncabezadoRow(builder). Without
            /// this override NewRow would return a plain DataRow, and every such cast would throw
            /// InvalidCastException.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return crearRenglon(builder);
            }
        }


        /// <summary>
        /// Table with a single column, Logo, typed byte[]; nothing here limits how many rows it
        /// holds.
        /// </summary>
        public class EncabezadoDataTable : InformeDataTable<EncabezadoRow>
        {
            public EncabezadoDataTable() : base("Encabezado", b => new EncabezadoRow(b))
            {
                Columns.Add("Logo", typeof(byte[]));
            }

            /// <summary>
            /// Returns a detached EncabezadoRow: it is not in Rows until AddEncabezadoRow runs, and
            /// Logo stays DBNull until it is assigned.
            /// </summary>
            public EncabezadoRow NewEncabezadoRow()
            {
                return (EncabezadoRow)NewRow();
            }

            /// <summary>
            /// Rows.Add throws ArgumentException if the row is already in this table or was created
            /// by another table, so each row from NewEncabezadoRow can be added exactly once.
            /// </summary>
            public void AddEncabezadoRow(EncabezadoRow row)
            {
                Rows.Add(row);
            }
        }

        /// <summary>
        /// The constructor is internal, so code outside the assembly gets these rows only through
        /// the table's NewRow path.
        /// </summary>
        public class EncabezadoRow : DataRow
        {
            internal EncabezadoRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Casting DBNull.Value to byte[] throws InvalidCastException, so reading Logo before
            /// it is set fails; callers can test IsNull("Logo") first.
            /// </summary>
            public byte[] Logo { get { return (byte[])this["Logo"]; } set { this["Logo"] = value; } }
        }

        /// <summary>
        /// Widest table, with columns for identifiers, issuer, branch and receiver addresses,
        /// totals, payment data, seals, original strings, QR bytes and cancellation data.
        /// </summary>
        public class ComprobanteFiscalDataTable : InformeDataTable<ComprobanteFiscalRow>
        {
            public ComprobanteFiscalDataTable() : base("ComprobanteFiscal", b => new ComprobanteFiscalRow(b))
            {
                Columns.Add("UUID", typeof(string));
                Columns.Add("Serie", typeof(string));
                // Folio is long here and in ComprobantesRelacionados. A change to any column's
                // type here needs the same change in the matching property, because each getter
                // unboxes to an exact type: if the Folio column were switched to int,
                // (long)this["Folio"] would throw InvalidCastException.
                Columns.Add("Folio", typeof(long));
                // Fecha is a DateTimeOffset and so keeps its UTC offset, while FechaCertificacion
                // and FechaCancelacion further down are plain DateTime columns with no offset.
                Columns.Add("Fecha", typeof(DateTimeOffset));
                Columns.Add("TipoComprobante", typeof(string));
                Columns.Add("Moneda", typeof(string));
                // TipoCambio and the amount columns are decimal, so a value such as 17.2534 is
                // held exactly rather than as a binary floating-point approximation.
                Columns.Add("TipoCambio", typeof(decimal));
                Columns.Add("LugarExpedicion", typeof(string));
                Columns.Add("SerieCertificado", typeof(string));
                Columns.Add("SerieCertificadoSAT", typeof(string));
                Columns.Add("RfcEmisor", typeof(string));
                Columns.Add("NombreEmisor", typeof(string));
                Columns.Add("RfcReceptor", typeof(string));
                Columns.Add("NombreReceptor", typeof(string));
                Columns.Add("CalleSucursal", typeof(string));
                Columns.Add("ColoniaSucursal", typeof(string));
                Columns.Add("NumExtSucursal", typeof(string));
                Columns.Add("NumIntSucursal", typeof(string));
                Columns.Add("CPSucursal", typeof(string));
                Columns.Add("MunicipioSucursal", typeof(string));
                Columns.Add("EstadoSucursal", typeof(string));
                Columns.Add("CalleEmisor", typeof(string));
                Columns.Add("NumExtEmisor", typeof(string));
                Columns.Add("NumIntEmisor", typeof(string));
                Columns.Add("ColoniaEmisor", typeof(string));
                Columns.Add("CPEmisor", typeof(string));
                Columns.Add("MunicipioEmisor", typeof(string));
                Columns.Add("EstadoEmisor", typeof(string));
                Columns.Add("CalleReceptor", typeof(string));
                Columns.Add("ColoniaReceptor", typeof(string));
                Columns.Add("NumExtReceptor", typeof(string));
                Columns.Add("NumIntReceptor", typeof(string));
                Columns.Add("CPReceptor", typeof(string));
                Columns.Add("MunicipioReceptor", typeof(string));
                Columns.Add("EstadoReceptor", typeof(string));
                Columns.Add("SubTotal", typeof(decimal));
                Columns.Add("Descuentos", typeof(decimal));
                Columns.Add("Total", typeof(decimal));
                // TotalLetra is a separate string, and nothing in this class derives it from
                // Total, so the caller assigns both.
                Columns.Add("TotalLetra", typeof(string));
                Columns.Add("MetodoPago", typeof(string));
                Columns.Add("ClaveFormaPago", typeof(string));
                Columns.Add("FormaPago", typeof(string));
                Columns.Add("SelloCFDI", typeof(string));
                Columns.Add("SelloSAT", typeof(string));
                Columns.Add("CadenaOriginal", typeof(string));
                Columns.Add("CadenaOriginalSAT", typeof(string));
                Columns.Add("FechaCertificacion", typeof(DateTime));
                // QrCode holds bytes supplied by the caller; this table does not generate them.
                Columns.Add("QrCode", typeof(byte[]));
                // Cancelado and FechaCancelacion are independent. If a row's FechaCancelacion is
                // never set, it keeps DBNull whatever Cancelado holds, and reading that property
                // then throws.
                Columns.Add("Cancelado", typeof(bool));
                Columns.Add("FechaCancelacion", typeof(DateTime));
                Columns.Add("Referencia", typeof(string));
                Columns.Add("RegimenFiscal", typeof(string));
                Columns.Add("UsoCFDI", typeof(string));
            }

            /// <summary>
            /// Same detached-row behaviour as NewEncabezadoRow. Every column above starts as
            /// DBNull, since none has a DefaultValue.
            /// </summary>
            public ComprobanteFiscalRow NewComprobanteFiscalRow()
            {
                return (ComprobanteFiscalRow)NewRow();
            }

            /// <summary>
            /// Same single-add rule as AddEncabezadoRow; the row must come from this table's
            /// NewComprobanteFiscalRow.
            /// </summary>
            public void AddComprobanteFiscalRow(ComprobanteFiscalRow row)
            {
                Rows.Add(row);
            }
        }

        /// <summary>
        /// Each property names its column as a string. A misspelling in either the property or the
        /// constructor still compiles, and it only shows up at access time as an ArgumentException
        /// from the indexer.
        /// </summary>
        public class ComprobanteFiscalRow : DataRow
        {
            internal ComprobanteFiscalRow(DataRowBuilder builder) : base(builder) { }

            public string UUID { get { return (string)this["UUID"]; } set { this["UUID"] = value; } }
            public string Serie { get { return (string)this["Serie"]; } set { this["Serie"] = value; } }
            /// <summary>
            /// DBNull cannot be unboxed to long, so reading Folio on a row whose folio was never
            /// assigned throws InvalidCastException.
            /// </summary>
            public long Folio { get { return (long)this["Folio"]; } set { this["Folio"] = value; } }
            public DateTimeOffset Fecha { get { return (DateTimeOffset)this["Fecha"]; } set { this["Fecha"] = value; } }
            public string TipoComprobante { get { return (string)this["TipoComprobante"]; } set { this["TipoComprobante"] = value; } }
            public string Moneda { get { return (string)this["Moneda"]; } set { this["Moneda"] = value; } }
            public decimal TipoCambio { get { return (decimal)this["TipoCambio"]; } set { this["TipoCambio"] = value; } }
            public string LugarExpedicion { get { return (string)this["LugarExpedicion"]; } set { this["LugarExpedicion"] = value; } }
            public string SerieCertificado { get { return (string)this["SerieCertificado"]; } set { this["SerieCertificado"] = value; } }
            public string SerieCertificadoSAT { get { return (string)this["SerieCertificadoSAT"]; } set { this["SerieCertificadoSAT"] = value; } }
            public string RfcEmisor { get { return (string)this["RfcEmisor"]; } set { this["RfcEmisor"] = value; } }
            public string NombreEmisor { get { return (string)this["NombreEmisor"]; } set { this["NombreEmisor"] = value; } }
            public string RfcReceptor { get { return (string)this["RfcReceptor"]; } set { this["RfcReceptor"] = value; } }
            public string NombreReceptor { get { return (string)this["NombreReceptor"]; } set { this["NombreReceptor"] = value; } }
            public string CalleSucursal { get { return (string)this["CalleSucursal"]; } set { this["CalleSucursal"] = value; } }
            public string ColoniaSucursal { get { return (string)this["ColoniaSucursal"]; } set { this["ColoniaSucursal"] = value; } }
            public string NumExtSucursal { get { return (string)this["NumExtSucursal"]; } set { this["NumExtSucursal"] = value; } }
            public string NumIntSucursal { get { return (string)this["NumIntSucursal"]; } set { this["NumIntSucursal"] = value; } }
            public string CPSucursal { get { return (string)this["CPSucursal"]; } set { this["CPSucursal"] = value; } }
            public string MunicipioSucursal { get { return (string)this["MunicipioSucursal"]; } set { this["MunicipioSucursal"] = value; } }
            public string EstadoSucursal { get { return (string)this["EstadoSucursal"]; } set { this["EstadoSucursal"] = value; } }
            public string CalleEmisor { get { return (string)this["CalleEmisor"]; } set { this["CalleEmisor"] = value; } }
            public string NumExtEmisor { get { return (string)this["NumExtEmisor"]; } set { this["NumExtEmisor"] = value; } }
            public string NumIntEmisor { get { return (string)this["NumIntEmisor"]; } set { this["NumIntEmisor"] = value; } }
            public string ColoniaEmisor { get { return (string)this["ColoniaEmisor"]; } set { this["ColoniaEmisor"] = value; } }
            public string CPEmisor { get { return (string)this["CPEmisor"]; } set { this["CPEmisor"] = value; } }
            public string MunicipioEmisor { get { return (string)this["MunicipioEmisor"]; } set { this["MunicipioEmisor"] = value; } }
            public string EstadoEmisor { get { return (string)this["EstadoEmisor"]; } set { this["EstadoEmisor"] = value; } }
            public string CalleReceptor { get { return (string)this["CalleReceptor"]; } set { this["CalleReceptor"] = value; } }
            public string ColoniaReceptor { get { return (string)this["ColoniaReceptor"]; } set { this["ColoniaReceptor"] = value; } }
            public string NumExtReceptor { get { return (string)this["NumExtReceptor"]; } set { this["NumExtReceptor"] = value; } }
            public string NumIntReceptor { get { return (string)this["NumIntReceptor"]; } set { this["NumIntReceptor"] = value; } }
            public string CPReceptor { get { return (string)this["CPReceptor"]; } set { this["CPReceptor"] = value; } }
            public string MunicipioReceptor { get { return (string)this["MunicipioReceptor"]; } set { this["MunicipioReceptor"] = value; } }
            public string EstadoReceptor { get { return (string)this["EstadoReceptor"]; } set { this["EstadoReceptor"] = value; } }
            public decimal SubTotal { get { return (decimal)this["SubTotal"]; } set { this["SubTotal"] = value; } }
            public decimal Descuentos { get { return (decimal)this["Descuentos"]; } set { this["Descuentos"] = value; } }
            public decimal Total { get { return (decimal)this["Total"]; } set { this["Total"] = value; } }
            public string TotalLetra { get { return (string)this["TotalLetra"]; } set { this["TotalLetra"] = value; } }
            public string MetodoPago { get { return (string)this["MetodoPago"]; } set { this["MetodoPago"] = value; } }
            public string ClaveFormaPago { get { return (string)this["ClaveFormaPago"]; } set { this["ClaveFormaPago"] = value; } }
            public string FormaPago { get { return (string)this["FormaPago"]; } set { this["FormaPago"] = value; } }
            public string SelloCFDI { get { return (string)this["SelloCFDI"]; } set { this["SelloCFDI"] = value; } }
            public string SelloSAT { get { return (string)this["SelloSAT"]; } set { this["SelloSAT"] = value; } }
            public string CadenaOriginal { get { return (string)this["CadenaOriginal"]; } set { this["CadenaOriginal"] = value; } }
            public string CadenaOriginalSAT { get { return (string)this["CadenaOriginalSAT"]; } set { this["CadenaOriginalSAT"] = value; } }
            public DateTime FechaCertificacion { get { return (DateTime)this["FechaCertificacion"]; } set { this["FechaCertificacion"] = value; } }
            public byte[] QrCode { get { return (byte[])this["QrCode"]; } set { this["QrCode"] = value; } }
            /// <summary>
            /// Cancelado unboxes to bool, so if the flag was never assigned, reading it throws
            /// instead of returning false.
            /// </summary>
            public bool Cancelado { get { return (bool)this["Cancelado"]; } set { this["Cancelado"] = value; } }
            public DateTime FechaCancelacion { get { return (DateTime)this["FechaCancelacion"]; } set { this["FechaCancelacion"] = value; } }
            public string Referencia { get { return (string)this["Referencia"]; } set { this["Referencia"] = value; } }
            public string RegimenFiscal { get { return (string)this["RegimenFiscal"]; } set { this["RegimenFiscal"] = value; } }
            public string UsoCFDI { get { return (string)this["UsoCFDI"]; } set { this["UsoCFDI"] = value; } }
        }

        /// <summary>
        /// Concept rows with codes, quantity, units, description, unit price, discount and amount.
        /// No column is computed: a row with Cantidad 2 and PrecioUnitario 10.50 keeps whatever
        /// Importe is assigned, and 21.00 appears only if the caller stores it.
        /// </summary>
        public class ComprobanteConceptosDataTable : InformeDataTable<ComprobanteConceptosRow>
        {
            public ComprobanteConceptosDataTable() : base("ComprobanteConceptos", b => new ComprobanteConceptosRow(b))
            {
                Columns.Add("CodigoConcepto", typeof(string));
                Columns.Add("ClaveProductoServicio", typeof(string));
                Columns.Add("Cantidad", typeof(decimal));
                Columns.Add("UnidadMedida", typeof(string));
                Columns.Add("ClaveUnidadMedida", typeof(string));
                Columns.Add("Descripcion", typeof(string));
                Columns.Add("PrecioUnitario", typeof(decimal));
                Columns.Add("Descuento", typeof(decimal));
                Columns.Add("Importe", typeof(decimal));
            }

            /// <summary>
            /// Detached row whose nine columns stay DBNull until set.
            /// </summary>
            public ComprobanteConceptosRow NewComprobanteConceptosRow()
            {
                return (ComprobanteConceptosRow)NewRow();
            }

            /// <summary>
            /// Throws ArgumentException for a row that is already in a table, as AddEncabezadoRow
            /// does.
            /// </summary>
            public void AddComprobanteConceptosRow(ComprobanteConceptosRow row)
            {
                Rows.Add(row);
            }
        }

        public class ComprobanteConceptosRow : DataRow
        {
            internal ComprobanteConceptosRow(DataRowBuilder builder) : base(builder) { }

            public string CodigoConcepto { get { return (string)this["CodigoConcepto"]; } set { this["CodigoConcepto"] = value; } }
            public string ClaveProductoServicio { get { return (string)this["ClaveProductoServicio"]; } set { this["ClaveProductoServicio"] = value; } }
            /// <summary>
            /// Cantidad is decimal, so fractional quantities such as 2.5 can be stored; the getter
            /// throws if the quantity was never set.
            /// </summary>
            public decimal Cantidad { get { return (decimal)this["Cantidad"]; } set { this["Cantidad"] = value; } }
            public string UnidadMedida { get { return (string)this["UnidadMedida"]; } set { this["UnidadMedida"] = value; } }
            public string ClaveUnidadMedida { get { return (string)this["ClaveUnidadMedida"]; } set { this["ClaveUnidadMedida"] = value; } }
            public string Descripcion { get { return (string)this["Descripcion"]; } set { this["Descripcion"] = value; } }
            public decimal PrecioUnitario { get { return (decimal)this["PrecioUnitario"]; } set { this["PrecioUnitario"] = value; } }
            public decimal Descuento { get { return (decimal)this["Descuento"]; } set { this["Descuento"] = value; } }
            public decimal Importe { get { return (decimal)this["Importe"]; } set { this["Importe"] = value; } }
        }

        /// <summary>
        /// Flat combination of concept and tax data. It repeats the ComprobanteConceptos columns,
        /// adds ID and CategoriaProductoServicio, and then appends tax columns. These are named
        /// like those of ComprobanteImpuestos, except that the tax amount is ImporteImpuesto, which
        /// keeps it apart from the concept's own Importe.
        /// </summary>
        public class ComprobanteConceptosImpDataTable : InformeDataTable<ComprobanteConceptosImpRow>
        {
            public ComprobanteConceptosImpDataTable() : base("ComprobanteConceptosImp", b => new ComprobanteConceptosImpRow(b))
            {
                // ID is a plain int column with no AutoIncrement, unique constraint or primary
                // key, so its values, duplicates included, come entirely from the caller.
                Columns.Add("ID", typeof(int));
                Columns.Add("CodigoConcepto", typeof(string));
                Columns.Add("ClaveProductoServicio", typeof(string));
                Columns.Add("CategoriaProductoServicio", typeof(string));
                Columns.Add("Cantidad", typeof(decimal));
                Columns.Add("UnidadMedida", typeof(string));
                Columns.Add("ClaveUnidadMedida", typeof(string));
                Columns.Add("Descripcion", typeof(string));
                Columns.Add("PrecioUnitario", typeof(decimal));
                Columns.Add("Descuento", typeof(decimal));
                Columns.Add("Importe", typeof(decimal));
                Columns.Add("CodigoImpuesto", typeof(string));
                Columns.Add("Impuesto", typeof(string));
                Columns.Add("TipoFactor", typeof(string));
                // TasaOCuota is decimal and keeps its scale, so 0.160000 reads back with six
                // decimals; nothing here multiplies it into ImporteImpuesto.
                Columns.Add("TasaOCuota", typeof(decimal));
                Columns.Add("ImporteImpuesto", typeof(decimal));
            }

            /// <summary>
            /// Detached row; all sixteen columns start as DBNull.
            /// </summary>
            public ComprobanteConceptosImpRow NewComprobanteConceptosImpRow()
            {
                return (ComprobanteConceptosImpRow)NewRow();
            }

            /// <summary>
            /// Same once-only add rule as the other tables.
            /// </summary>
            public void AddComprobanteConceptosImpRow(ComprobanteConceptosImpRow row)
            {
                Rows.Add(row);
            }
        }

        /// <summary>
        /// ID unboxes to int, so reading ID throws if the row was added without one. Importe and
        /// ImporteImpuesto are separate properties, and neither is derived from the other.
        /// </summary>
        public class ComprobanteConceptosImpRow : DataRow
        {
            internal ComprobanteConceptosImpRow(DataRowBuilder builder) : base(builder) { }

            public int ID { get { return (int)this["ID"]; } set { this["ID"] = value; } }
            public string CodigoConcepto { get { return (string)this["CodigoConcepto"]; } set { this["CodigoConcepto"] = value; } }
            public string ClaveProductoServicio { get { return (string)this["ClaveProductoServicio"]; } set { this["ClaveProductoServicio"] = value; } }
            public string CategoriaProductoServicio { get { return (string)this["CategoriaProductoServicio"]; } set { this["CategoriaProductoServicio"] = value; } }
            public decimal Cantidad { get { return (decimal)this["Cantidad"]; } set { this["Cantidad"] = value; } }
            public string UnidadMedida { get { return (string)this["UnidadMedida"]; } set { this["UnidadMedida"] = value; } }
            public string ClaveUnidadMedida { get { return (string)this["ClaveUnidadMedida"]; } set { this["ClaveUnidadMedida"] = value; } }
            public string Descripcion { get { return (string)this["Descripcion"]; } set { this["Descripcion"] = value; } }
            public decimal PrecioUnitario { get { return (decimal)this["PrecioUnitario"]; } set { this["PrecioUnitario"] = value; } }
            public decimal Descuento { get { return (decimal)this["Descuento"]; } set { this["Descuento"] = value; } }
            public decimal Importe { get { return (decimal)this["Importe"]; } set { this["Importe"] = value; } }
            public string CodigoImpuesto { get { return (string)this["CodigoImpuesto"]; } set { this["CodigoImpuesto"] = value; } }
            public string Impuesto { get { return (string)this["Impuesto"]; } set { this["Impuesto"] = value; } }
            public string TipoFactor { get { return (string)this["TipoFactor"]; } set { this["TipoFactor"] = value; } }
            public decimal TasaOCuota { get { return (decimal)this["TasaOCuota"]; } set { this["TasaOCuota"] = value; } }
            public decimal ImporteImpuesto { get { return (decimal)this["ImporteImpuesto"]; } set { this["ImporteImpuesto"] = value; } }
        }

        /// <summary>
        /// Tax summary rows holding the tax name, factor type, rate, amount and TipoAplicacion. No
        /// constraint ties the rows of this table to those of ComprobanteConceptosImp.
        /// </summary>
        public class ComprobanteImpuestosDataTable : InformeDataTable<ComprobanteImpuestosRow>
        {
            public ComprobanteImpuestosDataTable() : base("ComprobanteImpuestos", b => new ComprobanteImpuestosRow(b))
            {
                Columns.Add("Impuesto", typeof(string));
                Columns.Add("TipoFactor", typeof(string));
                Columns.Add("TasaOCuota", typeof(decimal));
                Columns.Add("Importe", typeof(decimal));
                // TipoAplicacion is free text, and no code here restricts its values.
                Columns.Add("TipoAplicacion", typeof(string));
            }

            public ComprobanteImpuestosRow NewComprobanteImpuestosRow()
            {
                return (ComprobanteImpuestosRow)NewRow();
            }

            /// <summary>
            /// Adds the row once; adding the same row a second time throws ArgumentException.
            /// </summary>
            public void AddComprobanteImpuestosRow(ComprobanteImpuestosRow row)
            {
                Rows.Add(row);
            }
        }

        public class ComprobanteImpuestosRow : DataRow
        {
            internal ComprobanteImpuestosRow(DataRowBuilder builder) : base(builder) { }

            public string Impuesto { get { return (string)this["Impuesto"]; } set { this["Impuesto"] = value; } }
            public string TipoFactor { get { return (string)this["TipoFactor"]; } set { this["TipoFactor"] = value; } }
            public decimal TasaOCuota { get { return (decimal)this["TasaOCuota"]; } set { this["TasaOCuota"] = value; } }
            public decimal Importe { get { return (decimal)this["Importe"]; } set { this["Importe"] = value; } }
            public string TipoAplicacion { get { return (string)this["TipoAplicacion"]; } set { this["TipoAplicacion"] = value; } }
        }

        /// <summary>
        /// Subtotal lines, each a Concepto label with an Importe and a Descuento. Nothing here nets
        /// the discount against the amount: a row with Importe 100 and Descuento 15 stores both as
        /// given, and no 85 is produced.
        /// </summary>
        public class ComprobanteSubtotalesDataTable : InformeDataTable<ComprobanteSubtotalesRow>
        {
            public ComprobanteSubtotalesDataTable() : base("ComprobanteSubtotales", b => new ComprobanteSubtotalesRow(b))
            {
                Columns.Add("Concepto", typeof(string));
                Columns.Add("Importe", typeof(decimal));
                Columns.Add("Descuento", typeof(decimal));
            }

            /// <summary>
            /// Detached row; Concepto, Importe and Descuento start as DBNull.
            /// </summary>
            public ComprobanteSubtotalesRow NewComprobanteSubtotalesRow()
            {
                return (ComprobanteSubtotalesRow)NewRow();
            }

            public void AddComprobanteSubtotalesRow(ComprobanteSubtotalesRow row)
            {
                Rows.Add(row);
            }
        }

        /// <summary>
        /// Both decimal getters throw on DBNull, so a subtotal line without a discount needs
        /// Descuento set, for example to 0.
        /// </summary>
        public class ComprobanteSubtotalesRow : DataRow
        {
            internal ComprobanteSubtotalesRow(DataRowBuilder builder) : base(builder) { }

            public string Concepto { get { return (string)this["Concepto"]; } set { this["Concepto"] = value; } }
            public decimal Importe { get { return (decimal)this["Importe"]; } set { this["Importe"] = value; } }
            public decimal Descuento { get { return (decimal)this["Descuento"]; } set { this["Descuento"] = value; } }
        }

        /// <summary>
        /// Payment detail rows. Every column is a string, including account numbers, so leading
        /// zeros in a value such as 0012345678 are kept.
        /// </summary>
        public class ComprobantePagoDataTable : InformeDataTable<ComprobantePagoRow>
        {
            public ComprobantePagoDataTable() : base("ComprobantePago", b => new ComprobantePagoRow(b))
            {
                Columns.Add("NumOperacion", typeof(string));
                Columns.Add("RfcEmisorCtaOrd", typeof(string));
                Columns.Add("NomBancoOrdExt", typeof(string));
                Columns.Add("CtaOrdenante", typeof(string));
                Columns.Add("RfcEmisorCtaBen", typeof(string));
                Columns.Add("CtaBeneficiario", typeof(string));
                Columns.Add("TipoCadPago", typeof(string));
            }

            /// <summary>
            /// Detached row whose seven string columns stay DBNull until set.
            /// </summary>
            public ComprobantePagoRow NewComprobantePagoRow()
            {
                return (ComprobantePagoRow)NewRow();
            }

            public void AddComprobantePagoRow(ComprobantePagoRow row)
            {
                Rows.Add(row);
            }
        }

        /// <summary>
        /// Every getter casts to string. A payment field that was never assigned reads as DBNull
        /// and throws, so unused fields need a value such as an empty string, or an IsNull check
        /// before reading.
        /// </summary>
        public class ComprobantePagoRow : DataRow
        {
            internal ComprobantePagoRow(DataRowBuilder builder) : base(builder) { }

            public string NumOperacion { get { return (string)this["NumOperacion"]; } set { this["NumOperacion"] = value; } }
            public string RfcEmisorCtaOrd { get { return (string)this["RfcEmisorCtaOrd"]; } set { this["RfcEmisorCtaOrd"] = value; } }
            public string NomBancoOrdExt { get { return (string)this["NomBancoOrdExt"]; } set { this["NomBancoOrdExt"] = value; } }
            public string CtaOrdenante { get { return (string)this["CtaOrdenante"]; } set { this["CtaOrdenante"] = value; } }
            public string RfcEmisorCtaBen { get { return (string)this["RfcEmisorCtaBen"]; } set { this["RfcEmisorCtaBen"] = value; } }
            public string CtaBeneficiario { get { return (string)this["CtaBeneficiario"]; } set { this["CtaBeneficiario"] = value; } }
            public string TipoCadPago { get { return (string)this["TipoCadPago"]; } set { this["TipoCadPago"] = value; } }
        }

        /// <summary>
        /// Related-document rows with payment form, series and folio, document id, currency,
        /// exchange rate and method, installment number, and three balance amounts.
        /// </summary>
        public class ComprobantesRelacionadosDataTable : InformeDataTable<ComprobantesRelacionadosRow>
        {
            public ComprobantesRelacionadosDataTable() : base("ComprobantesRelacionados", b => new ComprobantesRelacionadosRow(b))
            {
                Columns.Add("ClaveFormaPago", typeof(string));
                Columns.Add("FormaPago", typeof(string));
                Columns.Add("Serie", typeof(string));
                // Folio is long here, the same type as the Folio column of ComprobanteFiscal.
                Columns.Add("Folio", typeof(long));
                Columns.Add("IdDocumento", typeof(string));
                Columns.Add("MonedaDR", typeof(string));
                Columns.Add("TipoCambioDR", typeof(decimal));
                Columns.Add("MetodoPagoDR", typeof(string));
                // NumParcialidad is int, unlike Folio, which is long; the property casts below
                // must stay in step with these types.
                Columns.Add("NumParcialidad", typeof(int));
                Columns.Add("ImpSaldoAnt", typeof(decimal));
                Columns.Add("ImpPagado", typeof(decimal));
                Columns.Add("ImpSaldoInsoluto", typeof(decimal));
            }

            /// <summary>
            /// Detached row; all twelve columns start as DBNull.
            /// </summary>
            public ComprobantesRelacionadosRow NewComprobantesRelacionadosRow()
            {
                return (ComprobantesRelacionadosRow)NewRow();
            }

            /// <summary>
            /// Same single-add rule as the other Add*Row methods.
            /// </summary>
            public void AddComprobantesRelacionadosRow(ComprobantesRelacionadosRow row)
            {
                Rows.Add(row);
            }
        }

        /// <summary>
        /// Row type for ComprobantesRelacionados; its constructor is internal like the other row
        /// types.
        /// </summary>
        public class ComprobantesRelacionadosRow : DataRow
        {
            internal ComprobantesRelacionadosRow(DataRowBuilder builder) : base(builder) { }

            public string ClaveFormaPago { get { return (string)this["ClaveFormaPago"]; } set { this["ClaveFormaPago"] = value; } }
            public string FormaPago { get { return (string)this["FormaPago"]; } set { this["FormaPago"] = value; } }
            public string Serie { get { return (string)this["Serie"]; } set { this["Serie"] = value; } }
            public long Folio { get { return (long)this["Folio"]; } set { this["Folio"] = value; } }
            public string IdDocumento { get { return (string)this["IdDocumento"]; } set { this["IdDocumento"] = value; } }
            public string MonedaDR { get { return (string)this["MonedaDR"]; } set { this["MonedaDR"] = value; } }
            public decimal TipoCambioDR { get { return (decimal)this["TipoCambioDR"]; } set { this["TipoCambioDR"] = value; } }
            public string MetodoPagoDR { get { return (string)this["MetodoPagoDR"]; } set { this["MetodoPagoDR"] = value; } }
            /// <summary>
            /// NumParcialidad unboxes to int, so an installment number that was never set throws
            /// instead of reading as zero.
            /// </summary>
            public int NumParcialidad { get { return (int)this["NumParcialidad"]; } set { this["NumParcialidad"] = value; } }
            public decimal ImpSaldoAnt { get { return (decimal)this["ImpSaldoAnt"]; } set { this["ImpSaldoAnt"] = value; } }
            public decimal ImpPagado { get { return (decimal)this["ImpPagado"]; } set { this["ImpPagado"] = value; } }
            /// <summary>
            /// ImpSaldoAnt, ImpPagado and ImpSaldoInsoluto are stored as given. No code here checks
            /// that, for example, 1000 minus 400 matches a stored ImpSaldoInsoluto of 600.
            /// </summary>
            public decimal ImpSaldoInsoluto { get { return (decimal)this["ImpSaldoInsoluto"]; } set { this["ImpSaldoInsoluto"] = value; } }
        }
    }
}
