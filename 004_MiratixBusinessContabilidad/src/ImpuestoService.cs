/*
 * Loads, saves and validates tax catalog records, and builds IEPS reports from the database.
 * GetDetail copies columns from ItemInfo after the base call, then attaches the tax type through
 * LoadTipoImpuesto, which keeps each type in Cache for a day. Update adds its fields to SPUpdate
 * before handing control to the base class. For IEPS, getIepsPreview runs a stored procedure and
 * then reads a function on the same connection and transaction. GenerarArchivoIEPS writes one
 * pipe-delimited line per row into a temporary folder that RutaArchivoTemporal resolves and
 * bounds.
 */
using System;
using System.Data;
using System.Windows;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using static Miratix.Kernel.Server;
using Miratix.Data;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Miratix.Business.Contabilidad
{

    public class ImpuestoService : CatalogService<ImpuestoInfo>
    {
        /// <summary>
        /// Resolves an abbreviation to an ID with a scalar function, then fills a new holder
        /// through the overridden GetDetail, so the tax type is attached too.
        /// </summary>
        public ImpuestoInfo GetImpuestoByAbreviatura(string abreviatura)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL("Accounting", "fxImpuestoAbreviaturaID", Connection, Transaction);
                fx.Parameters.Add("@Abreviatura", DbType.String).Value = abreviatura;

                // If the function yields no integer, the cast throws and the catch below rethrows
                // it as a BusinessException that names the abbreviation.
                int impuestoID = (int)fx.GetScalar();

                ImpuestoInfo impuestoInfo = new ImpuestoInfo();
                // Passes true for checkStatus, so the status check always runs on this lookup
                // path.
                GetDetail(impuestoID, impuestoInfo, true);

                return impuestoInfo;
            }
            catch (Exception ex)
            { throw new BusinessException("Ocurrió un problema al consultar el impuesto [" + abreviatura + "]", ex); }
        }

        /// <summary>
        /// Returns the tax-type table for a company as the function gives it; any failure surfaces
        /// as a BusinessException with the inner error kept.
        /// </summary>
        public DataTable LoadTipos(int IdEmpresa)
        {
            DataTable dtTipos = null;

            try
            {
                FunctionSQL fx = new FunctionSQL("Accounting", "fxImpuestosTipoList", Connection, Transaction);
                fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                dtTipos = fx.GetTable();
            }
            catch (Exception ex)
            { throw new BusinessException("Ocurrió un problema al consultar los tipos de impuestos", ex); }

            return dtTipos;
        }

        /// <summary>
        /// Returns a tax type by ID, reading the database only on a cache miss; GetDetail calls
        /// this for every tax whose IdTipoImpuesto is above zero.
        /// </summary>
        public TipoImpuestoInfo LoadTipoImpuesto(int idTipoImpuesto)
        {
            TipoImpuestoInfo tipoInfo = null;

            try
            {
                // The key is built per ID, e.g. ID 3 gives "Accounting_TipoImpuesto_3", so each
                // type is cached on its own.
                string cache = "Accounting_TipoImpuesto_" + idTipoImpuesto.ToString();

                if (Cache.Contains(cache))
                    tipoInfo = (TipoImpuestoInfo)Cache[cache];
                else
                {
                    tipoInfo = new TipoImpuestoInfo();
                    FunctionSQL fx = new FunctionSQL("Accounting", "fxTipoImpuestoSEL", Connection, Transaction);
                    fx.Parameters.Add("@IdTipoImpuesto", DbType.Int32).Value = idTipoImpuesto;

                    DataTable dtTipo = fx.GetTable();
                    if (dtTipo.Rows.Count > 0)
                    {
                        DataRow dr = dtTipo.Rows[0];
                        tipoInfo.ID = (int)dr["ID"];
                        tipoInfo.Codigo = dr["Codigo"].ToString();
                        tipoInfo.Nombre = dr["Nombre"].ToString();
                        tipoInfo.Traslado = (bool)dr["Traslado"];
                        tipoInfo.Retencion = (bool)dr["Retencion"];
                        tipoInfo.Local = (bool)dr["Local"];

                        // Only found rows are cached, with a one-day lifetime, so a missing ID
                        // reaches the database again on every call.
                        Cache.Add(cache, tipoInfo, TimeSpan.FromDays(1));
                    }
                    else
                    {
                        // This exception is raised inside the try, so the catch below wraps it in
                        // a second BusinessException whose inner exception is this one.
                        throw new BusinessException("No se encontró el tipo de impuesto: " + idTipoImpuesto.ToString());
                    }
                }
            }
            catch (Exception ex)
            { throw new BusinessException("Error al obtener la información del tipo de impuesto: " + idTipoImpuesto.ToString(), ex); }

            return tipoInfo;
        }

        /// <summary>
        /// Builds the IEPS preview in two steps that must stay in this order: the stored procedure
        /// runs first, then the function is read.
        /// </summary>
        public List<IEPSPreview> getIepsPreview(int idEmpresa, DateTime fechaIni, DateTime fechaFin) {
            List<IEPSPreview> lstRegistros = null;

            try {
                // This command is a stored procedure given the company, today's date, the range
                // and a fixed time-zone value of -6; it returns no rows.
                DbCommand cmd = new DbCommand("Credit.MultiIEPS_List_Preview", Connection, Transaction);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // A CommandTimeout of zero lets the command run with no time limit.
                cmd.CommandTimeout = 0;
                cmd.Parameters.Add("@IdEmpresa", System.Data.DbType.Int32).Value = idEmpresa;
                cmd.Parameters.Add("@Fecha", System.Data.DbType.DateTime).Value = DateTime.Now.ToShortDateString();
                cmd.Parameters.Add("@FechaIni", System.Data.DbType.DateTime).Value = fechaIni.ToShortDateString();
                cmd.Parameters.Add("@FechaFin", System.Data.DbType.DateTime).Value = fechaFin.ToShortDateString();
                cmd.Parameters.Add("@TimeZone", System.Data.DbType.Int32).Value = -6;
                cmd.ExecuteNonQuery();


                // The function runs after the procedure on the same connection and transaction,
                // with the same company and today's date.
                FunctionSQL fx = new FunctionSQL("Credit", "fxMultiIEPS_List_Preview_TMP", Connection, Transaction);
                fx.CommandTimeOut = 0;
                fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                fx.Parameters.Add("@Fecha", DbType.DateTime).Value = DateTime.Now.ToShortDateString();
                
                DataTable dt = new DataTable();
                fx.Fill(dt);

                // Fills a DataTable and maps it to IEPSPreview objects; an error in either step
                // becomes a BusinessException.
                lstRegistros = Miratix.Kernel.Common.DataTableUtils.ToList<IEPSPreview>(dt);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un error al obtener la información previa del IEPS", ex);
            }

            return lstRegistros;
        }

        /// <summary>
        /// Unlike the preview, this reads one function directly for the date range, with no
        /// stored-procedure step before it.
        /// </summary>
        public DataTable getIEPS(int idEmpresa, DateTime fechaIni, DateTime fechaFin)
        {
            DataTable dtIEPS = new DataTable();

            try
            {
                FunctionSQL fx = new FunctionSQL("Credit", "fxMultiIEPS_List_Preview", Connection);
                fx.CommandTimeOut = 0;
                fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                fx.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni.ToShortDateString();
                fx.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin.ToShortDateString();
                fx.Fill(dtIEPS);
            }
            catch (Exception ex) { throw new BusinessException("Ocurrió un error al obtener la información del IEPS", ex); }

            return dtIEPS;
        }

        /// <summary>
        /// Writes each row of the view as one pipe-delimited line to NombreArchivo plus ".txt" in
        /// the temporary folder, and returns a link whose Uri points under "/_temp_/".
        /// </summary>
        public FileLink GenerarArchivoIEPS(string NombreArchivo, DataView DatosIEPS)
        {
            TextWriter textWriter = null;
            FileLink file = null;

            try
            {
                // The path goes through RutaArchivoTemporal, so a name that would leave the
                // temporary folder fails here and is reported through the catch below.
                textWriter = File.CreateText(RutaArchivoTemporal(NombreArchivo + ".txt"));

                foreach (DataRowView dv in DatosIEPS)
                {
                    // Strips characters from the company name: commas, slashes and parentheses
                    // become spaces, periods are dropped and the listed sequences become "N". For
                    // example "ACME, S.A. (MX)" becomes "ACME  SA  MX ".
                    String razonSocial = dv["RazonSocial"].ToString().Replace(",", " ").Replace(".", "").Replace("Ã‘", "N").Replace("/", " ").Replace("Ñ", "N").Replace("(", " ").Replace(")", " ");
                    String tipoRecord = string.Empty;

                    // The record type is "G" when the RFC equals this fixed value and "C" for
                    // every other RFC.
                    if (dv["RFC"].ToString() == "XAXX010101000")
                    {
                        tipoRecord = "G";
                    }
                    else
                    {
                        tipoRecord = "C";
                    }

                    StringBuilder cadena = new StringBuilder();
                    // The line begins with type, RFC, cleaned name and state code, then a fixed
                    // run of field values in a set order that must not change.
                    cadena.Append(tipoRecord + "|" + dv["RFC"].ToString() + "|" + razonSocial + "|" + dv["CodigoEstado"].ToString() + "|");
                    cadena.Append("017|"); //Fijo
                    cadena.Append("00|"); //Fijo
                    cadena.Append("000|"); //Fijo
                    cadena.Append("000|"); //Fijo
                    // Litres are rounded to a whole number with Math.Round, which rounds midpoints
                    // to even, so 2.5 gives 2 and 3.5 gives 4.
                    cadena.Append(Math.Round(decimal.Parse(dv["Litros"].ToString()), 0) + "|");
                    cadena.Append("004|"); //Fijo
                    cadena.Append("0.000|"); //Fijo
                    cadena.Append("001|"); //Fijo
                    decimal subtotalTemp = decimal.Parse(dv["SubTotal"].ToString());
                    // The twelve-zero format pads to twelve digits and drops decimals, e.g.
                    // 1234.56 gives "000000001235". The subtotal is written twice in a row.
                    cadena.Append(subtotalTemp.ToString("000000000000") + "|");
                    cadena.Append(subtotalTemp.ToString("000000000000") + "|"); //Se repite
                    // Writes a zero amount in the same twelve-digit form, "000000000000".
                    cadena.Append(decimal.Parse(0.ToString()).ToString("000000000000") + "|");
                    cadena.Append(decimal.Parse(dv["IVA"].ToString()).ToString("000000000000") + "|");
                    cadena.Append("000|"); //Fijo
                    cadena.Append("000|"); //Fijo
                    cadena.Append("000|"); //Fijo
                    // The IEPS amount uses the same twelve-digit padding as subtotal and IVA, and
                    // an empty field comes right after it.
                    cadena.Append(decimal.Parse(dv["IEPS"].ToString()).ToString("000000000000") + "|");
                    cadena.Append("|"); //VACIO
                    cadena.Append("000|"); //Fijo
                    cadena.Append("000|"); //Fijo
                    cadena.Append("000|"); //Fijo
                    cadena.Append("000|"); //Fijo
                    cadena.Append("000|"); //Fijo

                    textWriter.WriteLine(cadena.ToString());
                }


            }
            catch (Exception ex) { throw new BusinessException("El archivo no pudo ser creado o modificado. Por favor verifique que el nombre del archivo sea correcto, y que usted tenga permiso de acceso al directorio deseado.", ex); }
            finally
            {
                // The writer is closed in finally, so the file handle is released even when a row
                // fails partway through.
                if (textWriter != null)
                    textWriter.Close();
                file = new FileLink() { FileName= NombreArchivo + ".txt", Uri = "/_temp_/" + NombreArchivo + ".txt" };
            }

            return file;
        }

        /// <summary>
        /// Maps a file name to a full path inside the "_temp_" folder under FileServerPath, and
        /// rejects names that would resolve outside that folder.
        /// </summary>
        private string RutaArchivoTemporal(string nombreArchivo)
        {
            string carpeta = Path.GetFullPath(FileServerPath.ToString() + "/_temp_/");
            // The trailing separator makes the prefix check exact, so a sibling folder such as
            // "_temp_x" cannot pass as inside "_temp_".
            if (!carpeta.EndsWith(Path.DirectorySeparatorChar.ToString()))
                carpeta += Path.DirectorySeparatorChar;

            // GetFullPath resolves ".." segments first, so "../x.txt" resolves outside the folder
            // and fails the check below. The comparison ignores case.
            string ruta = Path.GetFullPath(carpeta + nombreArchivo);
            if (!ruta.StartsWith(carpeta, StringComparison.OrdinalIgnoreCase))
                throw new BusinessException("El nombre del archivo no es válido: " + nombreArchivo);

            return ruta;
        }

        #region Constructors

        /// <summary>
        /// Creates a new instance of ImpuestoService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        /// <param name="connection">Current database connection.</param>
        /// <param name="transaction">Current database transaction.</param>
        public ImpuestoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Accounting", "Impuestos", sessionID)
        {
            // The shorter constructors pass null for transaction and for connection, so these
            // members can stay null when the service is built with the session alone.
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Creates a new instance of ImpuestoService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        /// <param name="connection">Current database connection.</param>
        public ImpuestoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Creates a new instance of ImpuestoService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        public ImpuestoService(Guid sessionID) : this(sessionID, null) { }

        internal ImpuestoService() : this(Guid.Empty) { }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// This method is used to get detail information for ImpuestoInfo holder class.
        /// </summary>
        /// <param name="idImpuesto">Id of the tax to be fetched.</param>
        /// <param name="impuesto">Object holder of the tax information.</param>
        /// <param name="checkStatus">Indicates whether to check or not the status code for individual requests.</param>
        public override void GetDetail(int idImpuesto, ImpuestoInfo impuesto, bool checkStatus)
        {
            // The columns read below come from ItemInfo after the base call, so that call has to
            // come first.
            base.GetDetail(idImpuesto, impuesto, checkStatus);

            impuesto.Nombre = ItemInfo["Nombre"].ToString();
            impuesto.IdTipoImpuesto = (int)ItemInfo["IdTipoImpuesto"];
            impuesto.Rango = (bool)ItemInfo["Rango"];
            // The "ValorMin" and "ValorMax" columns are cast straight to decimal, so both must be
            // decimal in the row.
            impuesto.ValorMinimo = (decimal)ItemInfo["ValorMin"];
            impuesto.ValorMaximo = (decimal)ItemInfo["ValorMax"];
            impuesto.Factor = ItemInfo["Factor"].ToString();
            impuesto.ValorFijo = (decimal)ItemInfo["ValorFijo"];
            impuesto.Traslado = (bool)ItemInfo["Traslado"];
            impuesto.Retencion = (bool)ItemInfo["Retencion"];
            // The tax type is loaded only for IDs above zero; with zero or less, TipoImpuesto is
            // left unchanged.
            if (impuesto.IdTipoImpuesto > 0)
            {
                impuesto.TipoImpuesto = LoadTipoImpuesto(impuesto.IdTipoImpuesto);
            }
        }

        /// <summary>
        /// This method is used to insert or update the tax information.
        /// </summary>
        /// <param name="impuesto">Object holder containing the attributes new values.</param>
        /// <returns>Object holder with modifications.</returns>
        public override ImpuestoInfo Update(ImpuestoInfo impuesto)
        {
            // Each field is added to SPUpdate before base.Update runs. The parameter names match
            // the columns that GetDetail reads, e.g. ValorMinimo goes out as "@ValorMin".
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = impuesto.Nombre;
            SPUpdate.Parameters.Add("@IdTipoImpuesto", DbType.Int32).Value = impuesto.IdTipoImpuesto;
            SPUpdate.Parameters.Add("@Rango", DbType.Boolean).Value = impuesto.Rango;
            SPUpdate.Parameters.Add("@ValorMin", DbType.Decimal).Value = impuesto.ValorMinimo;
            SPUpdate.Parameters.Add("@ValorMax", DbType.Decimal).Value = impuesto.ValorMaximo;
            SPUpdate.Parameters.Add("@ValorFijo", DbType.Decimal).Value = impuesto.ValorFijo;
            SPUpdate.Parameters.Add("@Factor", DbType.String).Value = impuesto.Factor;
            SPUpdate.Parameters.Add("@Traslado", DbType.Boolean).Value = impuesto.Traslado;
            SPUpdate.Parameters.Add("@Retencion", DbType.Boolean).Value = impuesto.Retencion;
            return base.Update(impuesto);
        }

        /// <summary>
        /// Validates the tax information.
        /// </summary>
        /// <param name="impuesto">An ImpuestoInfo holder object containing tax information.</param>
        /// <returns>True or False whether the tax information is valid or not.</returns>
        /// <exception cref="Miratix.Kernel.Business.BusinessException">raise when the attribute "Nombre" is empty.</exception>
        protected override bool ValidateInfo(ImpuestoInfo impuesto)
        {
            // A name made only of spaces trims to empty and is rejected, e.g. "   " fails. The
            // base validation runs only after this check passes.
            if (impuesto.Nombre.Trim() == string.Empty)
                throw new BusinessException("Se debe especificar un nombre para el impuesto.");

            return base.ValidateInfo(impuesto);
        }

        /// <summary>
        /// Creates a default row of ImpuestoInfo type.
        /// </summary>
        /// <returns>An ImpuestoInfo object.</returns>
        public override ImpuestoInfo Create()
        {
            return new ImpuestoInfo();
        }

        #endregion
    }

}
