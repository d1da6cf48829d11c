/*
 * Persists payroll receipts (recibos de nómina) through stored procedures and turns them into
 * fiscal comprobantes. A receipt is stored as a header, detail lines with their horas extra, and
 * emisor, receptor, subcontratación and relación sub-records. Update writes the header, then each
 * sub-record keyed by the header's Identity and FechaSys, and then re-reads the whole receipt with
 * GetDetail. The INVOICE activity runs Facturar, which builds, generates and links a
 * ComprobanteFiscal, and then TimbrarRecibo; cancelling runs the matching steps in reverse order.
 * GenerarPDF renders an RDLC report from the comprobante XML, and EnviarRecibo mails that PDF
 * together with the XML. Every helper service created here shares this instance's Connection and
 * Transaction.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Contabilidad.Nomina;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml;
using Chilkat;

using ComprobanteFiscalDetail = Miratix.Business.Contabilidad.ComprobanteFiscalDetail;
using ComprobanteFiscalInfo = Miratix.Business.Contabilidad.ComprobanteFiscalInfo;
using ComprobanteFiscalService = Miratix.Business.Contabilidad.ComprobanteFiscalService;
using DivisaInfo = Miratix.Business.Contabilidad.DivisaInfo;
using DivisaService = Miratix.Business.Contabilidad.DivisaService;
using EmpleadoInfo = Miratix.Business.RH.EmpleadoInfo;
using EmpleadoService = Miratix.Business.RH.EmpleadoService;
using EmpresaInfo = Miratix.Business.Contabilidad.EmpresaInfo;
using EmpresaService = Miratix.Business.Contabilidad.EmpresaService;
using FileService = Miratix.Kernel.Business.FileService;
using FormatoInfo = Miratix.Kernel.General.FormatoInfo;
using FormatoService = Miratix.Kernel.General.FormatoService;
using RemitenteMailInfo = Miratix.Kernel.General.RemitenteMailInfo;
using RemitenteMailService = Miratix.Kernel.General.RemitenteMailService;
using SucursalInfo = Miratix.Business.Contabilidad.SucursalInfo;
using SucursalService = Miratix.Business.Contabilidad.SucursalService;
using DataTableUtils = Miratix.Kernel.Common.DataTableUtils;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Receipt service over the RecibosNominas header and RecibosNominasDet detail tables, with
    /// IdReciboNomina as the key column; the overrides below adapt the generic DocumentService
    /// read, write, validation and activity steps to payroll receipts.
    /// </summary>
    public class ReciboNominaService : DocumentService<ReciboNominaInfo, ReciboNominaDetail>
    {
        #region Constructors
        /// <summary>
        /// Public Constructor
        /// </summary> 
        /// <param name="sessionID">Session identifier</param>
        /// <param name="connection">Database connection</param>
        /// <param name="transaction">Data transaction</param>
        public ReciboNominaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("RH", "RecibosNominas", "RecibosNominasDet", "RH_RECIBOS_NOMINA", "IdReciboNomina", sessionID)
        {
            // Connection and Transaction are assigned after the base constructor runs. Every
            // service and stored procedure created by this class is given this same pair, so when
            // a transaction is supplied, all writes for one receipt, including comprobante
            // generation, take part in it.
            Connection = connection;
            Transaction = transaction;
        }
        /// <summary>
        /// Public Constructor
        /// </summary> 
        /// <param name="sessionID">Session identifier</param>
        /// <param name="connection">Database connection</param>
        public ReciboNominaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }
        /// <summary>
        /// Public Constructor
        /// </summary>
        /// <param name="sessionID">Session identifier</param>
        public ReciboNominaService(Guid sessionID)
            : this(sessionID, null)
        {
        }
        /// <summary>
        /// Internal Constructor
        /// </summary>
        internal ReciboNominaService()
            : this(Guid.Empty)
        {
        }
        #endregion
        #region construccion

        /// <summary>
        /// Create a ReciboNomina
        /// </summary>
        /// <returns></returns>
        public override ReciboNominaInfo Create()
        {
            // Returns an empty receipt. Elsewhere in this class, zero IDs and dates with a year
            // below 1900 are treated as "not set": zero IDs are filled from defaults, and such
            // dates are written as NULL.
            return new ReciboNominaInfo();
        }
        #endregion

        #region Consultar
        /// <summary>
        /// Loads the generic document through the base class, then copies the receipt-specific
        /// header columns from DocInfo and fetches each sub-record with its own query.
        /// </summary>
        public override ReciboNominaInfo GetDetail(string documentId)
        {
            // base.GetDetail is called first; the DocInfo reads below come after it and fill only
            // the receipt-specific fields on the object it returns.
            ReciboNominaInfo recibo = base.GetDetail(documentId);
            recibo.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            recibo.IdComprobante = DocInfo["IdComprobante"].ToString();
            // FechaComprobante, FechaCuentaPorPagar, IdDocumento and FechaDocumento are the only
            // columns checked for DBNull. When they are NULL the fields keep their defaults, and
            // Update turns a default date back into NULL, so the round trip is stable.
            if (DocInfo["FechaComprobante"] != DBNull.Value)
                recibo.FechaComprobante = (DateTime)DocInfo["FechaComprobante"];
            recibo.TipoNomina = DocInfo["TipoNomina"].ToString();
            // The remaining columns are unboxed directly, so a NULL in IdEmpleado, NumDiasPago,
            // the payment dates, IdBanco, IdDivisa, TipoCambio or IdCFDSerie raises
            // InvalidCastException at this point.
            recibo.IdEmpleado = (Int32)DocInfo["IdEmpleado"];
            recibo.NumDiasPago = (Decimal)DocInfo["NumDiasPago"];
            recibo.FechaPago = (DateTime)DocInfo["FechaPago"];
            recibo.FechaInicialPago = (DateTime)DocInfo["FechaInicialPago"];
            recibo.FechaFinalPago = (DateTime)DocInfo["FechaFinalPago"];
            recibo.IdBanco = (Int32)DocInfo["IdBanco"];
            recibo.LugarExpedicion = DocInfo["LugarExpedicion"].ToString();
            recibo.IdCuentaPorPagar = DocInfo["IdCuentaPorPagar"].ToString();
            if (DocInfo["FechaCuentaPorPagar"] != DBNull.Value)
                recibo.FechaCuentaPorPagar = (DateTime)DocInfo["FechaCuentaPorPagar"];
            recibo.IdDivisa = (Int32)DocInfo["IdDivisa"];
            recibo.TipoCambio = (Decimal)DocInfo["TipoCambio"];
            if (DocInfo["IdDocumento"]!= DBNull.Value)
                recibo.IdDocumento = DocInfo["IdDocumento"].ToString();
            if (DocInfo["FechaDocumento"] != DBNull.Value)
                recibo.FechaDocumento = (DateTime)DocInfo["FechaDocumento"];
            recibo.IdCFDSerie = (Int32)DocInfo["IdCFDSerie"];
            // Emisor and Receptor come back null unless exactly one row exists. SubContrataciones
            // and Relaciones are never null, although they may be empty.
            recibo.Emisor = GetDetailEmisor(documentId);
            recibo.Receptor = GetDetailReceptor(documentId);
            // GetDetailSubContratacion multiplies each stored PorcentajeTiempo by 100, so the
            // caller sees the same scale that UpdateSubContratacion divides on save.
            recibo.SubContrataciones = GetDetailSubContratacion(documentId);
            recibo.Relaciones = GetDetailRelaciones(documentId);
            return recibo;
        }
        /// <summary>
        /// After the base maps the detail rows, each line gets its horas extra from a separate
        /// query keyed by the line ID and the receipt Identity, which means one round trip per
        /// detail line.
        /// </summary>
        protected override void MapDetails(ReciboNominaInfo document, DataTable details)
        {
            base.MapDetails(document, details);
            document.Details.ForEach(item =>
            {
                item.HorasExtra = this.GetDetailHorasExtra(item.ID, document.Identity);
            });
        }
        #endregion

        #region Actualizar
        /// <summary>
        /// Saves the receipt header and all of its sub-records, then returns a fresh copy read back
        /// from the database, so the result carries the IDs assigned by the stored procedures and
        /// the rescaled percentages.
        /// </summary>
        public override ReciboNominaInfo Update(ReciboNominaInfo reciboNomina)
        {
            // The receipt-specific header parameters are added to SPUpdate before base.Update
            // runs, so they travel with the generic header update.
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = reciboNomina.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdComprobante", DbType.String).Value = reciboNomina.IdComprobante;
            // A default DateTime has year 1. Any date before 1900 is therefore treated as missing
            // and sent as NULL; the same rule applies to FechaCuentaPorPagar and FechaDocumento
            // below.
            if (reciboNomina.FechaComprobante.Year < 1900)
                SPUpdate.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = DBNull.Value;
            else
                SPUpdate.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = reciboNomina.FechaComprobante;
            SPUpdate.Parameters.Add("@TipoNomina", DbType.String).Value = reciboNomina.TipoNomina;
            SPUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = reciboNomina.IdEmpleado;
            SPUpdate.Parameters.Add("@PercepcionGravado", DbType.Decimal).Value = reciboNomina.PercepcionGravado;
            SPUpdate.Parameters.Add("@PercepcionExento", DbType.Decimal).Value = reciboNomina.PercepcionExento;
            SPUpdate.Parameters.Add("@Deduccion", DbType.Decimal).Value = reciboNomina.Deduccion;
            SPUpdate.Parameters.Add("@OtrosPagos", DbType.Decimal).Value = reciboNomina.OtrosPagos;
            SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = reciboNomina.SubTotal;
            SPUpdate.Parameters.Add("@Descuento", DbType.Decimal).Value = reciboNomina.Descuento;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = reciboNomina.Total;
            SPUpdate.Parameters.Add("@NumDiasPago", DbType.Decimal).Value = reciboNomina.NumDiasPago;
            SPUpdate.Parameters.Add("@FechaPago", DbType.DateTime).Value = reciboNomina.FechaPago;
            SPUpdate.Parameters.Add("@FechaInicialPago", DbType.DateTime).Value = reciboNomina.FechaInicialPago;
            SPUpdate.Parameters.Add("@FechaFinalPago", DbType.DateTime).Value = reciboNomina.FechaFinalPago;
            SPUpdate.Parameters.Add("@IdBanco", DbType.Int32).Value = reciboNomina.IdBanco;
            SPUpdate.Parameters.Add("@LugarExpedicion", DbType.String).Value = reciboNomina.LugarExpedicion;
            SPUpdate.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = reciboNomina.IdCuentaPorPagar;
            if (reciboNomina.FechaCuentaPorPagar.Year < 1900)
                SPUpdate.Parameters.Add("@FechaCuentaPorPagar", DbType.DateTime).Value = DBNull.Value;
            else
                SPUpdate.Parameters.Add("@FechaCuentaPorPagar", DbType.DateTime).Value = reciboNomina.FechaCuentaPorPagar;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = reciboNomina.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = reciboNomina.TipoCambio;
            // Only a null IdDocumento becomes NULL; an empty string is written as an empty string.
            if (reciboNomina.IdDocumento == null)
                SPUpdate.Parameters.Add("@IdDocumento", DbType.String).Value = DBNull.Value;
            else
                SPUpdate.Parameters.Add("@IdDocumento", DbType.String).Value = reciboNomina.IdDocumento;
            if (reciboNomina.FechaDocumento.Year < 1900)
                SPUpdate.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = DBNull.Value;
            else
                SPUpdate.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = reciboNomina.FechaDocumento;
            SPUpdate.Parameters.Add("@IdCFDSerie", DbType.Int32).Value = reciboNomina.IdCFDSerie;

            // base.Update returns the saved header. Its Identity and FechaSys are then used as the
            // key for every sub-record written below.
            ReciboNominaInfo recibo = base.Update(reciboNomina);
	        // The sub-records are copied from the argument onto the returned object before each
	        // Update call, so those calls read the caller's data together with the saved header's
	        // Identity and FechaSys. Because UpdateReceptor may also fill Antiguedad, the receptor
	        // must be set before that call.
	        recibo.Emisor = reciboNomina.Emisor;
            this.UpdateEmisor(recibo);
	        recibo.Receptor = reciboNomina.Receptor;
            this.UpdateReceptor(recibo);
	        recibo.SubContrataciones = reciboNomina.SubContrataciones;
            this.UpdateSubContratacion(recibo);
	        recibo.Relaciones = reciboNomina.Relaciones;
            this.UpdateRelaciones(recibo);
            // The whole receipt is reloaded with GetDetail rather than returning the in-memory
            // object, so any values set by the stored procedures are visible to the caller.
            return GetDetail(recibo.Identity);
        }
        #endregion

        #region detalleRecibosNomina
        /// <summary>
        /// Create a new reciboNomina Detail
        /// </summary>
        /// <returns></returns>
        public override ReciboNominaDetail CreateDetail()
        {
            return new ReciboNominaDetail();
        }
        /// <summary>
        /// Saves one detail line and its horas extra. Before doing so it fills header defaults on
        /// the document itself: LugarExpedicion, IdDivisa and IdCFDSerie, taken from the sucursal
        /// and its empresa.
        /// </summary>
        protected override void UpdateDetail(ReciboNominaInfo document, ReciboNominaDetail docDetail)
        {

            //sucursal
            Contabilidad.SucursalInfo sucursalInfo = null;
            Contabilidad.SucursalService sucursalServ = new Contabilidad.SucursalService(this.SessionID, Connection, Transaction);
            // The sucursal is looked up only for a positive IdSucursal. Without one, none of the
            // three defaults below are applied.
            if (document.IdSucursal > 0)
            {
                sucursalInfo = sucursalServ.GetDetailFromCache(document.IdSucursal);
            }

            // si el lugar de expedición sguie vacío, revisamos en la sucursal
            if (sucursalInfo != null && document.LugarExpedicion == string.Empty)
            {
                // Only an exactly empty LugarExpedicion is replaced with the sucursal's postal
                // code; a null or whitespace value is left as it is.
                document.LugarExpedicion = sucursalInfo.SucursalBase.Domicilio.CodigoPostal;
            }

            //divisa por defecto de la sucursal/empresa
            if (sucursalInfo != null && document.IdDivisa == 0)
            {
                // An IdDivisa of 0 means no currency was chosen, so the empresa that owns the
                // sucursal supplies its default divisa.
                Contabilidad.EmpresaService empresaServ = new Contabilidad.EmpresaService(this.SessionID, Connection, Transaction);
                Contabilidad.EmpresaInfo empresaInfo = empresaServ.GetDetailFromCache(sucursalInfo.Empresa.Identity);
                document.IdDivisa = empresaInfo.IdDivisa;
            }

            //Serie por defecto de nomina de la sucursal
            if (sucursalInfo != null && document.IdCFDSerie == 0)
            {
                // An IdCFDSerie of 0 takes the sucursal's IdSerieNomina, the series that Facturar
                // later passes to Generar.
                document.IdCFDSerie = sucursalInfo.IdSerieNomina;
            }


            // RecibosNominasDetUPD receives the line's ID, the receipt key and every amount field.
            // All of them are always sent, so percepción, deducción, otro pago and incapacidad
            // lines share one row shape, told apart by which of the Id fields is positive.
            StoredProcedure spDocument = new StoredProcedure("RH", "RecibosNominasDetUPD", Connection, Transaction);
            // @ID is InputOutput, so the procedure can hand back the row's ID. It is read after
            // Execute.
            spDocument.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            spDocument.Parameters.Add("@IdReciboNomina", DbType.String).Value = document.Identity;
            spDocument.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            //Mapeo de parametros
            spDocument.Parameters.Add("@IdPercepcion", DbType.Int32).Value = docDetail.IdPercepcion;
            spDocument.Parameters.Add("@IdDeducccion", DbType.Int32).Value = docDetail.IdDeducccion;
            spDocument.Parameters.Add("@IdOtroPago", DbType.Int32).Value = docDetail.IdOtroPago;
            spDocument.Parameters.Add("@IdIncapacidad", DbType.Int32).Value = docDetail.IdIncapacidad;

            spDocument.Parameters.Add("@Jubilazion", DbType.Boolean).Value = docDetail.Jubilazion;
            spDocument.Parameters.Add("@Indemnizacion", DbType.Boolean).Value = docDetail.Indemnizacion;
            spDocument.Parameters.Add("@Tipo", DbType.String).Value = docDetail.Tipo;
            spDocument.Parameters.Add("@Clave", DbType.String).Value = docDetail.Clave;
            spDocument.Parameters.Add("@Concepto", DbType.String).Value = docDetail.Concepto;
            spDocument.Parameters.Add("@Gravado", DbType.Decimal).Value = docDetail.Gravado;
            spDocument.Parameters.Add("@Exento", DbType.Decimal).Value = docDetail.Exento;
            spDocument.Parameters.Add("@Importe", DbType.Decimal).Value = docDetail.Importe;
            spDocument.Parameters.Add("@SubsidioCausado", DbType.Decimal).Value = docDetail.SubsidioCausado;
            spDocument.Parameters.Add("@DiasIncapacidad", DbType.Int32).Value = docDetail.DiasIncapacidad;
            spDocument.Parameters.Add("@SaldoAFavor", DbType.Decimal).Value = docDetail.SaldoAFavor;
            spDocument.Parameters.Add("@Anio", DbType.Int32).Value = docDetail.Anio;
            spDocument.Parameters.Add("@RemanenteSalFav", DbType.Decimal).Value = docDetail.RemanenteSalFav;
            spDocument.Parameters.Add("@NumAniosServicio", DbType.Int32).Value = docDetail.NumAniosServicio;
            spDocument.Parameters.Add("@UltimoSueldoMensOrd", DbType.Decimal).Value = docDetail.UltimoSueldoMensOrd;
            spDocument.Parameters.Add("@IngresoAcumulable", DbType.Decimal).Value = docDetail.IngresoAcumulable;
            spDocument.Parameters.Add("@IngresoNoAcumulable", DbType.Decimal).Value = docDetail.IngresoNoAcumulable;
            spDocument.Parameters.Add("@TotalUnaExhibicion", DbType.Decimal).Value = docDetail.TotalUnaExhibicion;
            spDocument.Parameters.Add("@TotalParcialidad", DbType.Decimal).Value = docDetail.TotalParcialidad;
            spDocument.Parameters.Add("@MontoDiario", DbType.Decimal).Value = docDetail.MontoDiario;
            spDocument.Execute();
            // The ID returned by the procedure becomes the parent key of this line's horas extra
            // rows.
            int id = (int)spDocument.Parameters["@ID"].Value;

            // Every line's HorasExtra collection is saved here, whatever its kind, each row
            // stamped with the parent line ID before UpdateHorasExtra writes it.
            foreach (ReciboNominaInfo.HorasExtraInfo item in docDetail.HorasExtra)
            {
                item.IdReciboNominaPercepcion = id;
                this.UpdateHorasExtra(document, item);
            };
        }
        #endregion

        #region Validaciones
        /// <summary>
        /// Rejects a receipt whose FechaPago, receptor start date, FechaInicialPago or
        /// FechaFinalPago is before 1900, which is the case for any of them left at the DateTime
        /// default. In every other case it returns true.
        /// </summary>
        protected override bool ValidateInfo(ReciboNominaInfo info)
        {
	        if(info.FechaPago.Year<1900){
		        throw new BusinessException("Fecha Pago incorrecta");
	        }
	        // Receptor is dereferenced without a null check, so a receipt without a receptor fails
	        // here with a NullReferenceException instead of a BusinessException.
	        if(info.Receptor.FechaInicioRelLaboral.Year<1900){
		        throw new BusinessException("Fecha inicio Relación laboral incorrecta");
	        }
	        if(info.FechaInicialPago.Year<1900){
		        throw new BusinessException("Fecha inicial de pago incorrecta");
	        }
	        if(info.FechaFinalPago.Year<1900){
		        throw new BusinessException("Fecha final de pago incorrecta");
	        }
            return true;
        }
        #endregion

        #region Actividades Proceso
        
        /// <summary>
        /// Only the INVOICE activity tag has an effect; any other tag falls through the switch and
        /// does nothing.
        /// </summary>
        protected override void  ApplyActivity(ReciboNominaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            switch (activity.Tag)
            {
                case "INVOICE":
                    // Facturar must run first because it sets IdComprobante, and TimbrarRecibo
                    // does nothing while IdComprobante is blank.
                    this.Facturar(document);
                    this.TimbrarRecibo(document);
                    break;
            }
        }
        /// <summary>
        /// Reverses the INVOICE activity. For any other tag it does nothing.
        /// </summary>
        protected override void  CancelActivity(ReciboNominaInfo document, DocumentTypeInfo docType, Activity activity)
        {
            switch (activity.Tag)
            {
                case "INVOICE":
                    // The stamp is cancelled first because CancelarFacturar refuses to unlink a
                    // comprobante that is not yet marked Cancelado.
                    this.CancelarTimbrarRecibo(document);
                    this.CancelarFacturar(document);
                    break;
            }
        }

        #endregion

        #region Otros

        /// <summary>
        /// Writes the receipt's single emisor row through RecibosNominasEmisoresUPD, keyed by
        /// receipt Identity and FechaSys.
        /// </summary>
        public void UpdateEmisor(ReciboNominaInfo recibo)
        {
            try
            {
                StoredProcedure spDocument = new StoredProcedure("RH", "RecibosNominasEmisoresUPD", Connection, Transaction);
                spDocument.Parameters.Add("@IdReciboNomina", DbType.String).Value = recibo.Identity;
                spDocument.Parameters.Add("@FechaSys", DbType.DateTime).Value = recibo.FechaSys;
                spDocument.Parameters.Add("@RFC", DbType.String).Value = recibo.Emisor.RFC;
                spDocument.Parameters.Add("@Nombre", DbType.String).Value = recibo.Emisor.Nombre;
                spDocument.Parameters.Add("@RegimenFiscal", DbType.String).Value = recibo.Emisor.RegimenFiscal;
                spDocument.Parameters.Add("@Curp", DbType.String).Value = recibo.Emisor.Curp;
                spDocument.Parameters.Add("@RegistroPatronal", DbType.String).Value = recibo.Emisor.RegistroPatronal;
                // OrigenRecurso and RfcPatronOrigen are optional and go as NULL when null. The
                // other emisor fields are sent as they are.
                if (recibo.Emisor.OrigenRecurso == null)
                    spDocument.Parameters.Add("@OrigenRecurso", DbType.String).Value = DBNull.Value;
                else
                    spDocument.Parameters.Add("@OrigenRecurso", DbType.String).Value = recibo.Emisor.OrigenRecurso;
                // MontoRecursoPropio is a decimal and is always sent, so an unset amount is stored
                // as 0.
                spDocument.Parameters.Add("@MontoRecursoPropio", DbType.Decimal).Value = recibo.Emisor.MontoRecursoPropio;
                if (recibo.Emisor.RfcPatronOrigen == null)
                    spDocument.Parameters.Add("@RfcPatronOrigen", DbType.String).Value = DBNull.Value;
                else
                    spDocument.Parameters.Add("@RfcPatronOrigen", DbType.String).Value = recibo.Emisor.RfcPatronOrigen;
                spDocument.Execute();
            }
            catch (BusinessException ex)
            {
                // BusinessExceptions are passed on unchanged, so their messages reach the caller;
                // every other failure, including a null Emisor, is wrapped in the message below.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar los datos del emisor", ex);
            }
        }

        /// <summary>
        /// Reads the emisor through fxRecibosNominasEmisoresSEL. It returns the row only when
        /// exactly one exists; no rows or several rows both give null.
        /// </summary>
        public ReciboNominaInfo.EmisorInfo GetDetailEmisor(string idReciboNomina)
        {
            try
            {
                FunctionSQL spDocument = new FunctionSQL("RH", "fxRecibosNominasEmisoresSEL", Connection, Transaction);
                spDocument.Parameters.Add("@IdReciboNomina", DbType.String).Value = idReciboNomina;
                DataTable documentTable = spDocument.GetTable();
                if (documentTable.Rows.Count > 0)
                {
                    List<ReciboNominaInfo.EmisorInfo> list = DataTableUtils.ToList<ReciboNominaInfo.EmisorInfo>(documentTable);
                    // With more than one row the method falls through to return null instead of
                    // choosing one.
                    if (list.Count == 1)
                    {
                        return list.Single();
                    }
                }
                return null;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los datos del emisor", ex);
            }
        }

        /// <summary>
        /// Writes the receipt's receptor row. If Antiguedad is empty it is first computed from the
        /// dates and stored back on the receptor object.
        /// </summary>
        public void UpdateReceptor(ReciboNominaInfo recibo)
        {
            try
            {
	    	    // Only an exactly empty Antiguedad is computed; a null or a value supplied by the
	    	    // caller is kept.
	    	    if(recibo.Receptor.Antiguedad == string.Empty){
		    	    // Seniority in whole weeks, as an ISO 8601 duration: inclusive days from
		    	    // FechaInicioRelLaboral to FechaFinalPago, divided by 7 and truncated.
		    	    // Example: a start 14 days before FechaFinalPago gives 14 + 1 = 15 days, 15 /
		    	    // 7 = 2.14, truncated to 2, so "P2W".
		    	    recibo.Receptor.Antiguedad = "P" + decimal.Truncate((decimal)((recibo.FechaFinalPago.Date - recibo.Receptor.FechaInicioRelLaboral.Date).TotalDays + 1) / 7) + "W";
	    	    }
                
                StoredProcedure spDocument = new StoredProcedure("RH", "RecibosNominasReceptoresUPD", Connection, Transaction);
                spDocument.Parameters.Add("@IdReciboNomina", DbType.String).Value = recibo.Identity;
                spDocument.Parameters.Add("@FechaSys", DbType.DateTime).Value = recibo.FechaSys;
                spDocument.Parameters.Add("@FechaInicioRelLaboral", DbType.DateTime).Value = recibo.Receptor.FechaInicioRelLaboral;
                spDocument.Parameters.Add("@Antiguedad", DbType.String).Value = recibo.Receptor.Antiguedad;
                spDocument.Parameters.Add("@TipoContrato", DbType.String).Value = recibo.Receptor.TipoContrato;
                // Sindicalizado is passed as a String parameter, while Facturar reads the same
                // property as a bool and maps it to "Sí" or "No".
                spDocument.Parameters.Add("@Sindicalizado", DbType.String).Value = recibo.Receptor.Sindicalizado;
                spDocument.Parameters.Add("@TipoJornada", DbType.String).Value = recibo.Receptor.TipoJornada;
                spDocument.Parameters.Add("@TipoRegimen", DbType.String).Value = recibo.Receptor.TipoRegimen;
                spDocument.Parameters.Add("@NumEmpleado", DbType.String).Value = recibo.Receptor.NumEmpleado;
                spDocument.Parameters.Add("@Departamento", DbType.String).Value = recibo.Receptor.Departamento;
                spDocument.Parameters.Add("@Puesto", DbType.String).Value = recibo.Receptor.Puesto;
                spDocument.Parameters.Add("@RiesgoPuesto", DbType.String).Value = recibo.Receptor.RiesgoPuesto;
                spDocument.Parameters.Add("@PeriodicidadPago", DbType.String).Value = recibo.Receptor.PeriodicidadPago;
                spDocument.Parameters.Add("@Banco", DbType.String).Value = recibo.Receptor.Banco;
                spDocument.Parameters.Add("@CuentaBancaria", DbType.String).Value = recibo.Receptor.CuentaBancaria;
                spDocument.Parameters.Add("@SalarioBaseCotApor", DbType.Decimal).Value = recibo.Receptor.SalarioBaseCotApor;
                spDocument.Parameters.Add("@SalarioDiarioIntegrado", DbType.Decimal).Value = recibo.Receptor.SalarioDiarioIntegrado;
                spDocument.Parameters.Add("@ClaveEntFed", DbType.String).Value = recibo.Receptor.ClaveEntFed;
                spDocument.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar los datos del receptor", ex);
            }
        }
        public ReciboNominaInfo.ReceptorInfo GetDetailReceptor(string idReciboNomina)
        {
            try
            {
                FunctionSQL spDocument = new FunctionSQL("RH", "fxRecibosNominasReceptoresSEL", Connection, Transaction);
                spDocument.Parameters.Add("@IdReciboNomina", DbType.String).Value = idReciboNomina;
                DataTable documentTable = spDocument.GetTable();
                if (documentTable.Rows.Count > 0)
                {
                    List<ReciboNominaInfo.ReceptorInfo> list = DataTableUtils.ToList<ReciboNominaInfo.ReceptorInfo>(documentTable);
                    if (list.Count == 1)
                    {
                        return list.Single();
                    }
                }
                return null;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los datos del receptor", ex);
            }
        }

        /// <summary>
        /// Inserts or updates one horas extra row under a receipt detail line.
        /// IdReciboNominaPercepcion must already hold the parent line ID, which UpdateDetail
        /// assigns.
        /// </summary>
        public void UpdateHorasExtra(ReciboNominaInfo reciboNomina, ReciboNominaInfo.HorasExtraInfo horaExtra)
        { 
            try
            {
                StoredProcedure sp = new StoredProcedure("RH", "RecibosNominasHorasExtrasUPD", Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = horaExtra.ID;
                sp.Parameters.Add("@IdReciboNominaPercepcion", DbType.Int32).Value = horaExtra.IdReciboNominaPercepcion;
                sp.Parameters.Add("@IdReciboNomina", DbType.String).Value = reciboNomina.Identity;
                sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = reciboNomina.FechaSys;
                sp.Parameters.Add("@TiposHoras", DbType.String).Value = horaExtra.TiposHoras;
                sp.Parameters.Add("@Dias", DbType.Int32).Value = horaExtra.Dias;
                sp.Parameters.Add("@HorasExtra", DbType.Int32).Value = horaExtra.HorasExtra;
                sp.Parameters.Add("@ImportePagado", DbType.Decimal).Value = horaExtra.ImportePagado;
                sp.Execute();
                // The ID returned by the procedure is written back onto the object, so a later
                // save of the same object targets the same row.
                horaExtra.ID = (int)sp.Parameters["@ID"].Value;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los datos de horas extra", ex);
            }
        }

        /// <summary>
        /// Loads the horas extra of one detail line. The result is never null; an empty table gives
        /// an empty collection.
        /// </summary>
        public ReciboNominaInfo.HorasExtraCollection GetDetailHorasExtra(int idReciboNominaPercepcion, string idReciboNomina)
        {
            try
            {
                 FunctionSQL spDocument = new FunctionSQL("RH", "fxRecibosNominasHorasExtrasSEL", Connection, Transaction);
                spDocument.Parameters.Add("@IdReciboNominaPercepcion", DbType.Int32).Value = idReciboNominaPercepcion;
                spDocument.Parameters.Add("@IdReciboNomina", DbType.String).Value = idReciboNomina;
                DataTable documentTable = spDocument.GetTable();
                ReciboNominaInfo.HorasExtraCollection horasExtras = new ReciboNominaInfo.HorasExtraCollection();
                
                if (documentTable.Rows.Count > 0)
                {
                    List<ReciboNominaInfo.HorasExtraInfo> list = DataTableUtils.ToList<ReciboNominaInfo.HorasExtraInfo>(documentTable);
                    // The null-conditional call guards against ToList returning null; in that case
                    // the collection stays empty.
                    list?.ForEach(item => { horasExtras.Add(item); });
                }
                return horasExtras;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar los datos del emisor", ex);
            }
        }

        /// <summary>
        /// Saves each subcontratación row in turn, with a new procedure object per row, and writes
        /// the returned ID back onto each item.
        /// </summary>
        public void UpdateSubContratacion(ReciboNominaInfo reciboNomina)
        { 
            try
            {
                foreach (ReciboNominaInfo.SubContratacionInfo item in reciboNomina.SubContrataciones)
                {
                    StoredProcedure sp = new StoredProcedure("RH", "RecibosNominasSubContratacionesUPD", Connection, Transaction);
                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;
                    sp.Parameters.Add("@IdReciboNomina", DbType.String).Value = reciboNomina.Identity;
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = reciboNomina.FechaSys;
                    sp.Parameters.Add("@RfcLabora", DbType.String).Value = item.RfcLabora;
                    // The percentage is stored as a fraction: a PorcentajeTiempo of 25 is sent as
                    // 0.25, and GetDetailSubContratacion multiplies it back to 25 when reading.
                    sp.Parameters.Add("@PorcentajeTiempo", DbType.Decimal).Value = item.PorcentajeTiempo/100;
                    sp.Execute();
                    item.ID = (int)sp.Parameters["@ID"].Value;
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar los datos de subcontratación", ex);
            }
        }

        /// <summary>
        /// Loads the subcontratación rows and rescales each PorcentajeTiempo by 100, back to the
        /// scale used by callers. The result is never null.
        /// </summary>
        public ReciboNominaInfo.SubContratacionCollection GetDetailSubContratacion(string idReciboNomina)
        {
            try
            {
                FunctionSQL spDocument = new FunctionSQL("RH", "fxRecibosNominasSubContratacionesSEL", Connection, Transaction);
                spDocument.Parameters.Add("@IdReciboNomina", DbType.String).Value = idReciboNomina;
                DataTable documentTable = spDocument.GetTable();
                ReciboNominaInfo.SubContratacionCollection subContratacions = new ReciboNominaInfo.SubContratacionCollection();
                // No row-count check is made here; an empty table simply adds nothing, and a null
                // list is skipped by the null-conditional call.
                DataTableUtils.ToList<ReciboNominaInfo.SubContratacionInfo>(documentTable)?.ForEach(item =>
                    { item.PorcentajeTiempo = item.PorcentajeTiempo * 100; subContratacions.Add(item); });
                return subContratacions;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los datos de subcontratación", ex);
            }
        }
        /// <summary>
        /// Saves each related-comprobante row and writes the returned ID back onto each item. A
        /// relation can point to an internal comprobante by IdComprobante, to an external one by
        /// UUID, or to both.
        /// </summary>
        public void UpdateRelaciones(ReciboNominaInfo reciboNomina)
        { 
            try
            {
                foreach (ReciboNominaInfo.RelacionInfo item in reciboNomina.Relaciones)
                {
                    StoredProcedure sp = new StoredProcedure("RH", "RecibosNominasRelacionesUPD", Connection, Transaction);
                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;
                    sp.Parameters.Add("@IdReciboNomina", DbType.String).Value = reciboNomina.Identity;
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = reciboNomina.FechaSys;
                    // A blank IdComprobante is stored as NULL. A null IdComprobante would throw on
                    // Trim, and that exception is wrapped below.
                    if (item.IdComprobante.Trim() == string.Empty)
                        sp.Parameters.Add("@IdComprobante", DbType.String).Value = DBNull.Value;
                    else
                        sp.Parameters.Add("@IdComprobante", DbType.String).Value = item.IdComprobante;
                    if (item.FechaComprobante.Year < 1900)
                        sp.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = DBNull.Value;
                    else 
                        sp.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = item.FechaComprobante;
                    // Only a null UUID becomes NULL; an empty UUID is stored as an empty string.
                    if (item.UUID == null)
                        sp.Parameters.Add("@UUID", DbType.String).Value = DBNull.Value;
                    else
                        sp.Parameters.Add("@UUID", DbType.String).Value = item.UUID;
                    sp.Parameters.Add("@TipoRelacion", DbType.String).Value = item.TipoRelacion;
                    sp.Execute();
                    item.ID = (int)sp.Parameters["@ID"].Value;
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar los datos de comprobanes relacionados", ex);
            }
        }
        /// <summary>
        /// Loads the related-comprobante rows. As with the other collection loaders, the result is
        /// empty but never null when nothing is found.
        /// </summary>
        public ReciboNominaInfo.RelaccionesCollection GetDetailRelaciones(string idReciboNomina)
        {
            try
            {
                 FunctionSQL spDocument = new FunctionSQL("RH", "fxRecibosNominasRelacionesSEL", Connection, Transaction);
                spDocument.Parameters.Add("@IdReciboNomina", DbType.String).Value = idReciboNomina;
                DataTable documentTable = spDocument.GetTable();
                ReciboNominaInfo.RelaccionesCollection relaciones = new ReciboNominaInfo.RelaccionesCollection();
                
                if (documentTable.Rows.Count > 0)
                {
                    List<ReciboNominaInfo.RelacionInfo> list = DataTableUtils.ToList<ReciboNominaInfo.RelacionInfo>(documentTable);
                    list?.ForEach(item => { relaciones.Add(item); });
                }
                return relaciones;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los datos de comprobantes relacionados", ex);
            }
        }

        /// <summary>
        /// Builds a payroll ComprobanteFiscal from the receipt, generates it in the receipt's
        /// series and links it to the receipt. It does nothing when the receipt already has an
        /// IdComprobante, so running it again is harmless.
        /// </summary>
        public void Facturar(ReciboNominaInfo recibo)
        {
            // si no tiene comprobante generamos uno
            if (recibo.IdComprobante.Trim() == string.Empty)
            {
                // This same service instance creates the empty comprobante here and later runs
                // Generar on it.
                ComprobanteFiscalService comprobanteServ = new ComprobanteFiscalService(this.SessionID, Connection, Transaction);
                recibo.ComprobanteFiscal = comprobanteServ.Create();


                //Registro de los datos de la factura
                recibo.ComprobanteFiscal.TipoComprobante = "N";

                // sucursal del comprobante
                Contabilidad.SucursalService sucursalServ = new Contabilidad.SucursalService(this.SessionID, Connection, Transaction);
                Contabilidad.SucursalInfo sucursalInfo = null;
                // As in UpdateDetail, the sucursal is used only when IdSucursal is positive;
                // otherwise LugarExpedicion, divisa and serie keep whatever the receipt already
                // has.
                if (recibo.IdSucursal > 0)
                {
                    sucursalInfo = sucursalServ.GetDetailFromCache(recibo.IdSucursal);
                }
                
                
                // si el lugar de expedición sguie vacío, revisamos en la sucursal
                if (recibo.LugarExpedicion == string.Empty)
                    recibo.LugarExpedicion = sucursalInfo?.SucursalBase?.Domicilio?.CodigoPostal ?? string.Empty;


                // LugarExpedicion is copied after the fallback, so a missing sucursal or missing
                // postal code leaves it empty instead of null.
                recibo.ComprobanteFiscal.LugarExpedicion = recibo.LugarExpedicion;

                //divisa por defecto de la sucursal/empresa
                if (recibo.IdDivisa == 0 && sucursalInfo != null)
                {
                    Contabilidad.EmpresaService empresaServ = new Contabilidad.EmpresaService(this.SessionID, Connection, Transaction);
                    Contabilidad.EmpresaInfo empresaInfo = empresaServ.GetDetailFromCache(sucursalInfo.Empresa.Identity);
                    recibo.IdDivisa = empresaInfo.IdDivisa;
                }

                // Divisa
                DivisaService divisaServ = new DivisaService(this.SessionID, Connection, Transaction);
                // The divisa fetched here is used twice: it is set on the comprobante and passed
                // to the single concept line built below.
                DivisaInfo divisa = divisaServ.GetDetailFromCache(recibo.IdDivisa);
                recibo.ComprobanteFiscal.Divisa = divisa;
                // MetodoPago, FormaPago, UsoCFDI, TipoRelacion, ClaveSAT and the unit codes used
                // in this method are fixed values written to every payroll comprobante; none of
                // them are read from the receipt.
                recibo.ComprobanteFiscal.MetodoPago = "PUE";
                recibo.ComprobanteFiscal.FormaPago = "99";

                if (recibo.Relaciones != null && recibo.Relaciones.Count > 0)
                {
                    // A relations block is created only when the receipt has relations, and every
                    // relation uses the same TipoRelacion.
                    recibo.ComprobanteFiscal.ComprobantesRelacionados = new Miratix.Business.Contabilidad.ComprobanteFiscal.ComprobantesRelacionadosInfo();
                    recibo.ComprobanteFiscal.ComprobantesRelacionados.TipoRelacion = "04";
                    recibo.Relaciones.ToList().ForEach(item =>
                    {
                        // A relation that carries its own UUID is used directly. Otherwise the
                        // linked internal comprobante is loaded so that its stamp UUID can be
                        // used, which requires that comprobante to be stamped already.
                        if (!string.IsNullOrWhiteSpace(item.UUID))
                        {
                            recibo.ComprobanteFiscal.ComprobantesRelacionados.Comprobantes.Add(item.UUID);
                        }
                        else
                        {
                            ComprobanteFiscalService comprobanteRelSrv = new ComprobanteFiscalService(this.SessionID, Connection, Transaction);
                            ComprobanteFiscalInfo comprobanteRelInfo = comprobanteRelSrv.GetDetail(item.IdComprobante);
                            recibo.ComprobanteFiscal.ComprobantesRelacionados.Comprobantes.Add(comprobanteRelInfo.TimbreFiscal.UUID);
                        }
                    });
                }

                // The comprobante's emisor is copied from the receipt's Emisor, so a receipt whose
                // Emisor failed to load as a single row throws NullReferenceException here.
                recibo.ComprobanteFiscal.Emisor.Nombre = recibo.Emisor.Nombre;
                recibo.ComprobanteFiscal.Emisor.RFC = recibo.Emisor.RFC;
                recibo.ComprobanteFiscal.Emisor.RegimenFiscal = recibo.Emisor.RegimenFiscal;

                //Datos del empleado receptor
                EmpleadoService empleadoServ = new EmpleadoService(this.SessionID, Connection, Transaction);
                // The employee's own RFC is preferred. When it is null or empty, the RFC of the
                // employee's linked Contribuyente is used instead.
                EmpleadoInfo empleadoInfo = empleadoServ.GetDetailFromCache(recibo.IdEmpleado);
                if (string.IsNullOrEmpty(empleadoInfo.RFC))
                {
                    recibo.ComprobanteFiscal.Receptor.RFC = empleadoInfo.Contribuyente.RFC;
                }
                else
                {
                    recibo.ComprobanteFiscal.Receptor.RFC = empleadoInfo.RFC;
                }
                // The receptor name is the given name, paternal surname and maternal surname
                // joined by single spaces; an empty part still leaves its space, for example "Ana
                // Pérez " when there is no maternal surname.
                recibo.ComprobanteFiscal.Receptor.Nombre = empleadoInfo.Persona.Nombre + ' ' + empleadoInfo.Persona.ApellidoPaterno + ' ' + empleadoInfo.Persona.ApellidoMaterno;
                recibo.ComprobanteFiscal.Receptor.UsoCFDI = "P01";

                //Datos de la nómina                  
                recibo.ComprobanteFiscal.Nomina = new Contabilidad.Nomina.NominaInfo();
                // The nómina complement starts as a new NominaInfo. Its payment type, dates and
                // paid days come from the receipt header.
                recibo.ComprobanteFiscal.Nomina.TipoNomina = recibo.TipoNomina;
                recibo.ComprobanteFiscal.Nomina.FechaPago = recibo.FechaPago;
                recibo.ComprobanteFiscal.Nomina.FechaInicialPago = recibo.FechaInicialPago;
                recibo.ComprobanteFiscal.Nomina.FechaFinalPago = recibo.FechaFinalPago;
                recibo.ComprobanteFiscal.Nomina.NumDiasPagados = recibo.NumDiasPago;

                //Nomina emisor
                recibo.ComprobanteFiscal.Nomina.Emisor.Nombre = recibo.Emisor.Nombre;
                recibo.ComprobanteFiscal.Nomina.Emisor.RFC = recibo.Emisor.RFC;
                recibo.ComprobanteFiscal.Nomina.Emisor.RegistroPatronal = recibo.Emisor.RegistroPatronal;
                recibo.ComprobanteFiscal.Nomina.Emisor.RfcPatronOrigen = recibo.Emisor.RfcPatronOrigen;


                // CURP and social security number come from the employee record, while the
                // remaining receptor fields come from the receipt's own Receptor row.
                recibo.ComprobanteFiscal.Nomina.Receptor.Curp = empleadoInfo.CURP;
                recibo.ComprobanteFiscal.Nomina.Receptor.NumSeguridadSocial = empleadoInfo.IMSS;
                recibo.ComprobanteFiscal.Nomina.Receptor.FechaInicioRelLaboral = recibo.Receptor.FechaInicioRelLaboral;
                recibo.ComprobanteFiscal.Nomina.Receptor.Antiguedad = recibo.Receptor.Antiguedad;
                recibo.ComprobanteFiscal.Nomina.Receptor.TipoContrato = recibo.Receptor.TipoContrato;
                // The boolean Sindicalizado flag is turned into the literal text "Sí" or "No".
                recibo.ComprobanteFiscal.Nomina.Receptor.Sindicalizado = recibo.Receptor.Sindicalizado ? "Sí" : "No";
                recibo.ComprobanteFiscal.Nomina.Receptor.TipoJornada = recibo.Receptor.TipoJornada;
                recibo.ComprobanteFiscal.Nomina.Receptor.TipoRegimen = recibo.Receptor.TipoRegimen;
                recibo.ComprobanteFiscal.Nomina.Receptor.NumEmpleado = recibo.Receptor.NumEmpleado;
                recibo.ComprobanteFiscal.Nomina.Receptor.PeriodicidadPago = recibo.Receptor.PeriodicidadPago;
                recibo.ComprobanteFiscal.Nomina.Receptor.RiesgoPuesto = recibo.Receptor.RiesgoPuesto;
                recibo.ComprobanteFiscal.Nomina.Receptor.SalarioDiarioIntegrado = recibo.Receptor.SalarioDiarioIntegrado;
                recibo.ComprobanteFiscal.Nomina.Receptor.SalarioBaseCotApor = recibo.Receptor.SalarioBaseCotApor;
                recibo.ComprobanteFiscal.Nomina.Receptor.ClaveEntFed = recibo.Receptor.ClaveEntFed;
                recibo.ComprobanteFiscal.Nomina.Receptor.Banco = recibo.Receptor.Banco;

                //Generación del concepto por cobrar en la factura. En nómina siempre se registra un concepto por el monto total.
                ComprobanteFiscalDetail comprobanteDetail = new ComprobanteFiscalDetail(divisa);
                // A payroll comprobante carries exactly one concept line, quantity 1, whose value
                // covers all income and whose discount is the receipt's total deductions.
                comprobanteDetail.ClaveSAT = "84111505";
                comprobanteDetail.Cantidad = 1;
                comprobanteDetail.ClaveUnidadMedida = "ACT";
                comprobanteDetail.Descripcion = "Pago de Nómina";
                // ValorUnitario is exempt plus taxed perceptions plus other payments. Example:
                // exempt 1,000, taxed 5,000 and other payments 200 give 6,200; with a Descuento of
                // 900 the net is 5,300.
                comprobanteDetail.ValorUnitario = recibo.PercepcionExento + recibo.PercepcionGravado + recibo.OtrosPagos;
                comprobanteDetail.UnidadMedida = "ACT";
                comprobanteDetail.Descuento = recibo.Descuento;
                recibo.ComprobanteFiscal.Details.Add(comprobanteDetail);

                //Subcontratación
                if (recibo.SubContrataciones != null && recibo.SubContrataciones.Count > 0)
                {
                    // A subcontratación block is added only when the receipt has entries, with one
                    // nómina entry per receipt entry.
                    recibo.ComprobanteFiscal.Nomina.Receptor.SubContratacion = new SubContratacionInfoCollection();
                    recibo.SubContrataciones.ToList().ForEach(item =>
                    {
                        SubContratacionInfo subContratacion = new SubContratacionInfo();
                        subContratacion.RfcLabora = item.RfcLabora;
                        // Each PorcentajeTiempo is multiplied by 100 as it is copied into the
                        // nómina entry.
                        subContratacion.PorcentajeTiempo = item.PorcentajeTiempo * 100;
                        recibo.ComprobanteFiscal.Nomina.Receptor.SubContratacion.SubContrataciones.Add(subContratacion);
                    });
                }

                //Percepción
                List<ReciboNominaDetail> itemList = recibo.Details.Where(r => r.IdPercepcion > 0).ToList();
                // Lines with a positive IdPercepcion become percepciones. The Percepciones block
                // is created only when at least one such line exists.
                if (itemList.Count > 0)
                {
                    recibo.ComprobanteFiscal.Nomina.Percepciones = new PercepcionCollection();

                    itemList.ForEach(item =>
                    {
                        PercepcionInfo percepcion = new PercepcionInfo();
                        percepcion.TipoPercepcion = item.Tipo;
                        percepcion.Clave = item.Clave;
                        // Regex.Match keeps only the first run of 1 to 100 listed characters, then
                        // trims it. Example: "Sueldo*Base" becomes "Sueldo", because '*' is not in
                        // the set; a text longer than 100 allowed characters is cut at 100.
                        percepcion.Concepto = Regex.Match(item.Concepto, @"([A-Z]|[a-z]|[0-9]| |Ñ|ñ|!|&quot;|%|&amp;|&apos;|´|-|:|;|&gt;|=|&lt;|@|_|,|\{|\}|`|~|á|é|í|ó|ú|Á|É|Í|Ó|Ú|ü|Ü){1,100}").Value.Trim();
                        // Convert.ToDecimal is applied to Gravado and Exento before they are
                        // placed on the percepción.
                        percepcion.ImporteGravado = Convert.ToDecimal(item.Gravado);
                        percepcion.ImporteExento = Convert.ToDecimal(item.Exento);

                        //teóricamente en percepción puede haber horas extras
                        if (percepcion.TipoPercepcion == "019" && item.HorasExtra != null && item.HorasExtra.Count > 0)
                        {
                            // Horas extra are attached only to a percepción whose TipoPercepcion
                            // is "019" and which has at least one horas extra row; those rows on
                            // other types are not sent.
                            percepcion.HorasExtras = new HoraExtraCollection();
                            foreach (ReciboNominaInfo.HorasExtraInfo val in item.HorasExtra)
                            {
                                HorasExtraInfo horasExtra = new HorasExtraInfo();
                                horasExtra.Dias = val.Dias;
                                horasExtra.TipoHoras = val.TiposHoras;
                                horasExtra.HorasExtra = val.HorasExtra;
                                horasExtra.ImportePagado = val.ImportePagado;
                                percepcion.HorasExtras.HorasExtra.Add(horasExtra);
                            }
                        }

                        recibo.ComprobanteFiscal.Nomina.Percepciones.Percepciones.Add(percepcion);
                    });
                }
                //Deducción
                itemList = recibo.Details.Where(r => r.IdDeducccion > 0).ToList();
                // Lines with a positive IdDeducccion become deducciones. Their Concepto is copied
                // without the character filter applied to percepciones.
                if (itemList.Count > 0)
                {
                    recibo.ComprobanteFiscal.Nomina.Deducciones = new DeduccionCollection();

                    itemList.ForEach(item =>
                    {
                        DeduccionInfo deduccion = new DeduccionInfo();
                        deduccion.TipoDeduccion = item.Tipo;
                        deduccion.Clave = item.Clave;
                        deduccion.Concepto = item.Concepto;
                        deduccion.Importe = item.Importe;
                        recibo.ComprobanteFiscal.Nomina.Deducciones.Deducciones.Add(deduccion);
                    });
                }

                //Detalle de jubilacion/retiro
                itemList = recibo.Details.Where(r => r.Jubilazion == true).ToList();
                // Each jubilación line replaces the whole Jubilazion block, so when several lines
                // are flagged only the last one's amounts are kept; with none, the block stays
                // unset.
                itemList.ForEach(item =>
                {
                    recibo.ComprobanteFiscal.Nomina.Jubilazion = new Contabilidad.Nomina.NominaInfo.JubilizacionInfo();
                    recibo.ComprobanteFiscal.Nomina.Jubilazion.TotalUnaExhibicion = item.TotalUnaExhibicion;
                    recibo.ComprobanteFiscal.Nomina.Jubilazion.TotalParcialidad = item.TotalParcialidad;
                    recibo.ComprobanteFiscal.Nomina.Jubilazion.MontoDiario = item.MontoDiario;
                    recibo.ComprobanteFiscal.Nomina.Jubilazion.IngresoAcumulable = item.IngresoAcumulable;
                    recibo.ComprobanteFiscal.Nomina.Jubilazion.IngresoNoAcumulable = item.IngresoNoAcumulable;
                });

                //Detalle de indemnizacion
                itemList = recibo.Details.Where(r => r.Indemnizacion == true).ToList();
                // Each indemnización line likewise replaces the previous block, so the last
                // flagged line wins. Its Importe is reported as TotalPagado.
                itemList.ForEach(item =>
                {
                    recibo.ComprobanteFiscal.Nomina.SeparacionIndemnizacion = new SeparacionIndemnizacionInfo();
                    recibo.ComprobanteFiscal.Nomina.SeparacionIndemnizacion.TotalPagado = item.Importe;
                    recibo.ComprobanteFiscal.Nomina.SeparacionIndemnizacion.NumAniosServicio = item.NumAniosServicio;
                    recibo.ComprobanteFiscal.Nomina.SeparacionIndemnizacion.UltimoSueldoMensOrd = item.UltimoSueldoMensOrd;
                    recibo.ComprobanteFiscal.Nomina.SeparacionIndemnizacion.IngresoAcumulable = item.IngresoAcumulable;
                    recibo.ComprobanteFiscal.Nomina.SeparacionIndemnizacion.IngresoNoAcumulable = item.IngresoNoAcumulable;
                });

                //Detalle Incapacidad
                itemList = recibo.Details.Where(r => r.IdIncapacidad > 0).ToList();
                // Lines with a positive IdIncapacidad become incapacidades. The line's Tipo is
                // used as TipoIncapacidad and its Importe as ImporteMonetario.
                if (itemList.Count > 0)
                {
                    recibo.ComprobanteFiscal.Nomina.Incapacidades = new IncapacidadCollection();

                    itemList.ForEach(item =>
                    {
                        //detalle
                        IncapacidadInfo incapacidad = new IncapacidadInfo();
                        incapacidad.DiasIncapacidad = item.DiasIncapacidad;
                        incapacidad.TipoIncapacidad = item.Tipo;
                        incapacidad.ImporteMonetario = item.Importe;
                        recibo.ComprobanteFiscal.Nomina.Incapacidades.Incapacidades.Add(incapacidad);
                    });

                }
                //Detalle otros pagos
                itemList = recibo.Details.Where(r => r.IdOtroPago > 0).ToList();
                // Lines with a positive IdOtroPago become otros pagos, each with its own type,
                // key, concept and amount.
                if (itemList.Count > 0)
                {
                    recibo.ComprobanteFiscal.Nomina.OtrosPagos = new OtroPagoCollection();

                    itemList.ForEach(item =>
                    {
                        //detalle
                        OtroPagoInfo otroPago = new OtroPagoInfo();
                        otroPago.TipoOtroPago = item.Tipo;
                        otroPago.Clave = item.Clave;
                        otroPago.Concepto = item.Concepto;
                        otroPago.Importe = item.Importe;

                        // A subsidio block is attached only when SubsidioCausado is positive; a
                        // zero or negative amount leaves it out.
                        if (item.SubsidioCausado > 0)
                        {
                            otroPago.SubsidioAlEmpleo = new SubsidioAlEmpleoInfo();
                            otroPago.SubsidioAlEmpleo.SubsidioCausado = item.SubsidioCausado;
                        }

                        // A compensación block is attached when either SaldoAFavor or
                        // RemanenteSalFav is positive, and it carries all three values, including
                        // Anio.
                        if (item.SaldoAFavor > 0 || item.RemanenteSalFav > 0)
                        {
                            otroPago.CompensacionSaldosAFavor = new CompensacionSaldosAFavorInfo();
                            otroPago.CompensacionSaldosAFavor.SaldoAFavor = item.SaldoAFavor;
                            otroPago.CompensacionSaldosAFavor.Anio = item.Anio;
                            otroPago.CompensacionSaldosAFavor.RemanenteSalFav = item.RemanenteSalFav;
                        }
                        recibo.ComprobanteFiscal.Nomina.OtrosPagos.OtrosPagos.Add(otroPago);
                    });
                }

                //Registro para llave perteneciente al modelo del SP
                recibo.ComprobanteFiscal.IdDocumento = recibo.Identity;
                // The receipt's Identity and FechaSys are stored on the comprobante as its source
                // document, which ties the generated comprobante back to this receipt.
                recibo.ComprobanteFiscal.FechaDocumento = recibo.FechaSys;

                //serie por defecto
                if (recibo.IdCFDSerie == 0 && sucursalInfo != null)
                    recibo.IdCFDSerie = sucursalInfo.IdSerieNomina;

                //Generación de la factura
                recibo.ComprobanteFiscal = comprobanteServ.Generar(recibo.IdCFDSerie, recibo.ComprobanteFiscal);

                //Actualización del Id de factura en el recibo
                recibo.IdComprobante = recibo.ComprobanteFiscal.Identity;
                // After Generar, the receipt is given the new comprobante's Identity and FechaSys
                // in memory. UpdateComprobante then persists only the Identity link to the receipt
                // row.
                recibo.FechaComprobante = recibo.ComprobanteFiscal.FechaSys;

                // actualizar el id del comprobante
                UpdateComprobante(recibo.Identity, recibo.ComprobanteFiscal.Identity);

            }
        }

        /// <summary>
        /// Removes the receipt's link to its comprobante. When the receipt carries a loaded
        /// ComprobanteFiscal and a non-blank IdComprobante, the comprobante must already be
        /// cancelled; otherwise the link is cleared without any check.
        /// </summary>
        public void CancelarFacturar(ReciboNominaInfo reciboNomina)
        {
            try
            {
                // si s esta generando la factura y existe
                if (reciboNomina.ComprobanteFiscal != null && reciboNomina.IdComprobante.Trim() != string.Empty)
                {
                    // obtener el comprobante
                    ComprobanteFiscalService comprobanteServ = new ComprobanteFiscalService(Session.SessionID, Connection, Transaction);
                    // The comprobante is re-read from the database so that the Cancelado flag
                    // reflects its current state.
                    ComprobanteFiscalInfo comprobanteInfo = comprobanteServ.GetDetail(reciboNomina.IdComprobante);

                    // solo se remueve la referencia si el comprobante esta cancelado
                    if (!comprobanteInfo.Cancelado)
                    {
                        // This guard is why CancelActivity cancels the stamp before calling this
                        // method.
                        throw new BusinessException("El comprobante no se encuentra cancelado");
                    }
                }

                // remover la referencia al comprobante
                UpdateComprobante(reciboNomina.Identity, null);

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Any failure other than a BusinessException, such as a null IdComprobante or a
                // failed lookup, is reported with this message.
                throw new BusinessException("Error al remover el comprobante del recibo de nomina", ex);
            }
        }

        /// <summary>
        /// Stamps the receipt's comprobante, if it has one. A cancelled comprobante is rejected,
        /// and one that already has a UUID is left untouched, so repeated calls do not stamp it
        /// twice.
        /// </summary>
        public void TimbrarRecibo(ReciboNominaInfo reciboNomina)
        {
            if (reciboNomina.IdComprobante.Trim() != string.Empty)
            {
                // obtener el comprobante
                ComprobanteFiscalService comprobanteServ = new ComprobanteFiscalService(Session.SessionID, Connection, Transaction);
                // The comprobante is loaded fresh so that both checks below use its stored state.
                ComprobanteFiscalInfo comprobanteInfo = comprobanteServ.GetDetail(reciboNomina.IdComprobante);

                // si lo cancelaron, no se puede timbrar
                if (comprobanteInfo.Cancelado)
                {
                    // Stamping a cancelled comprobante is refused with a BusinessException, which
                    // stops the INVOICE activity.
                    throw new BusinessException("El comprobante se encuentra cancelado");
                }

                // si aun no esta timbrado
                if (comprobanteInfo.TimbreFiscal.UUID.Trim() == string.Empty)
                {
                    // timbrar
                    comprobanteServ.Timbrar(comprobanteInfo);
                }
            }
        }

        /// <summary>
        /// Cancels the comprobante's stamp only when the comprobante is not already cancelled and
        /// has a non-blank UUID; in every other case it does nothing.
        /// </summary>
        public void CancelarTimbrarRecibo(ReciboNominaInfo reciboNomina)
        {
            if (reciboNomina.IdComprobante.Trim() != string.Empty)
            {
                // obtener el comprobante
                ComprobanteFiscalService comprobanteServ = new ComprobanteFiscalService(Session.SessionID, Connection, Transaction);
                // The comprobante is reloaded before deciding, so a receipt whose comprobante was
                // cancelled elsewhere is not cancelled a second time.
                ComprobanteFiscalInfo comprobanteInfo = comprobanteServ.GetDetail(reciboNomina.IdComprobante);

                // si no esta canceldado y tiene UUI lo cancelamos
                if (!comprobanteInfo.Cancelado && comprobanteInfo.TimbreFiscal.UUID.Trim() != string.Empty)
                {
                    // cancelar
                    comprobanteServ.Cancelar(comprobanteInfo.Identity, true);
                }
            }
        }

        /// <summary>
        /// Sets the receipt's IdComprobante column through ReciboNominaComprobanteUPD. Passing null
        /// clears the link.
        /// </summary>
        public void UpdateComprobante(string idReciboNomina, string idComprobante)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("RH", "ReciboNominaComprobanteUPD", Connection, Transaction);
                sp.Parameters.Add("@IdReciboNomina", DbType.String).Value = idReciboNomina;
                // A null ID is stored as an empty string instead of NULL, which matches the Trim()
                // == string.Empty tests used elsewhere to mean "no comprobante".
                if (idComprobante == null)
                    sp.Parameters.Add("@IdComprobante", DbType.String).Value = string.Empty;
                else
                    sp.Parameters.Add("@IdComprobante", DbType.String).Value = idComprobante;
                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el comprobante del recibo [" + idReciboNomina + "]", ex);
            }
        }

        /// <summary>
        /// Sends the comprobante XML and its ID to fxReciboNominaRPT and returns the header rows
        /// used by the report's "Recibo" data source.
        /// </summary>
        public DataTable PrintInfo(string comprobante, string idComprobante)
        {
            try
            {
                // The XML is passed as a .NET string, which is UTF-16. Rewriting the declared
                // encoding keeps it consistent with that. Replace is case-sensitive and changes
                // every occurrence of "utf-8" anywhere in the text.
                comprobante = comprobante.Replace("utf-8", "utf-16");
                FunctionSQL sp = new FunctionSQL("RH", "fxReciboNominaRPT", Connection, Transaction);
                sp.Parameters.Add("@Comprobante", DbType.Xml).Value = comprobante;
                sp.Parameters.Add("@IdComprobante", DbType.String).Value = idComprobante;

                DataTable documentTable = sp.GetTable();
                return documentTable;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el comprobante fiscal.", ex);
            }
        }
        /// <summary>
        /// Same XML handling as PrintInfo, but returns the concept rows used by the
        /// "ReciboConcepto" data source.
        /// </summary>
        public DataTable PrintConceptoInfo(string comprobante)
        {
            try
            {
                comprobante = comprobante.Replace("utf-8", "utf-16");
                FunctionSQL sp = new FunctionSQL("RH", "fxReciboNominaConceptoRPT", Connection, Transaction);
                sp.Parameters.Add("@Comprobante", DbType.Xml).Value = comprobante;

                DataTable documentTable = sp.GetTable();
                return documentTable;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el comprobante fiscal.", ex);
            }
        }
        /// <summary>
        /// Same XML handling again, returning the horas extra rows used by the "HorasExtra" data
        /// source.
        /// </summary>
        public DataTable LoadHorasExtra(string comprobante)
        {
            try
            {
                comprobante = comprobante.Replace("utf-8", "utf-16");
                FunctionSQL sp = new FunctionSQL("RH", "fxReciboNominaHorasExtrasRPT", Connection, Transaction);
                sp.Parameters.Add("@Comprobante", DbType.Xml).Value = comprobante;

                DataTable documentTable = sp.GetTable();
                return documentTable;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el comprobante fiscal.", ex);
            }
        }

        /// <summary>
        /// Renders the receipt as a PDF: it loads the receipt, its employee and the employee's
        /// empresa, reads the empresa's RDLC template, binds the data from SetPrintInfo and returns
        /// the rendered bytes.
        /// </summary>
        public byte[] GenerarPDF(string idReciboNomina)
        {
            try
            {
                ReciboNominaInfo recibo = this.GetDetail(idReciboNomina);
		        LocalReport reporte = new LocalReport();
                EmpleadoService empleadoServ = new EmpleadoService(SessionID,Connection, Transaction);
                EmpleadoInfo empleadoInfo = empleadoServ.Create();
                // The employee is loaded into a fresh EmpleadoInfo; its IdCompany decides which
                // empresa, and therefore which template, is used.
                empleadoServ.GetDetail(recibo.IdEmpleado, empleadoInfo, false);
                Contabilidad.EmpresaService empresaServ = new Contabilidad.EmpresaService(SessionID,Connection, Transaction);
                // The empresa is taken from the employee, not from the receipt's sucursal, so its
                // IdFormatoReciboNomina and logo are the ones that appear.
                Contabilidad.EmpresaInfo empresaInfo = empresaServ.GetDetailFromCache(empleadoInfo.IdCompany);
                //formato
                FormatoService formatoServ = new FormatoService(SessionID,Connection, Transaction);
                // The template file's bytes are decoded as UTF-8 text and fed to
                // LoadReportDefinition through a StringReader.
                FormatoInfo formato = formatoServ.GetDetailFromCache(empresaInfo.IdFormatoReciboNomina);
                UTF8Encoding ue = new UTF8Encoding();
                string texto = ue.GetString(formato.Archivo.Content);
                StringReader reader = new StringReader(texto);
                //Carga los datos del reporte
                reporte.LoadReportDefinition(reader);
			    // The data sources must be added after the definition is loaded and before Render;
			    // their names have to match the datasets declared in the template.
			    this.SetPrintInfo(recibo, empresaInfo, reporte);
                reporte.Refresh();
                // Variables 
                Warning[] warnings;
                // Letter-size pages, 8.5 by 11 inches, with 0.5-inch top, 0.35-inch left and zero
                // right and bottom margins.
                string deviceInfo = "<DeviceInfo>  <OutputFormat>PDF</OutputFormat>  <PageWidth>8.5in</PageWidth>  <PageHeight>11in</PageHeight>  <MarginTop>0.5in</MarginTop>  <MarginLeft>0.35in</MarginLeft>  <MarginRight>0.0in</MarginRight>  <MarginBottom>0.0in</MarginBottom></DeviceInfo>";
                string mimeType;
                string encoding;
                string fileNameExtension;
                string[] streams;
                // Only the byte array is used; the MIME type, encoding, extension, streams and
                // warnings returned by Render are discarded.
                byte[] bytes = reporte.Render("PDF", deviceInfo, out mimeType, out encoding, out fileNameExtension, out streams, out warnings);
                reporte.Dispose();
                return bytes;

            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar el PDF del recibo de nómina " + idReciboNomina, ex);
            }
        }

        /// <summary>
        /// Fills the four report data sources from the receipt's stored comprobante XML, along with
        /// a one-row table holding the empresa logo and the comprobante QR code.
        /// </summary>
        protected void SetPrintInfo(ReciboNominaInfo reciboNomina, Contabilidad.EmpresaInfo empresa, LocalReport report)
        { 
            try
            {
                ComprobanteFiscalService comprobanteServ = new ComprobanteFiscalService(SessionID,Connection, Transaction);
                // The receipt must already be linked to a comprobante; all three tables below are
                // built from that comprobante's ContenidoXML.
                ComprobanteFiscalInfo comprobanteActual = comprobanteServ.GetDetail(reciboNomina.IdComprobante);
                DataTable tableRecord = this.PrintInfo(comprobanteActual.ContenidoXML, reciboNomina.IdComprobante);
                DataTable tableConcept = this.PrintConceptoInfo(comprobanteActual.ContenidoXML);
                DataTable tableHorasExtras = this.LoadHorasExtra(comprobanteActual.ContenidoXML);

                //Imágenes
                DataTable tableImags = new DataTable();
                // The image table has one byte[] column for the logo and one for the QR code.
                // Either column stays DBNull when that image is not available.
                tableImags.Columns.Add(new DataColumn("Logo", typeof(byte[])));
                tableImags.Columns.Add(new DataColumn("QrCode", typeof(byte[])));
                DataRow dr = tableImags.NewRow();
                // Image loading is isolated so that a failure here only drops the images: the
                // exception is written to the console and the report still renders. If the failure
                // happens before Rows.Add, the image table has no row at all.
                try
                {
                    // Logo bytes already loaded on the empresa are used first. Otherwise, a
                    // non-empty file ID is fetched through FileService; with neither, the cell
                    // stays empty.
                    if (empresa.EmpresaBase.Logo.Content != null)
                    {
                        dr["Logo"] = empresa.EmpresaBase.Logo.Content;
                    }
                    else if (empresa.EmpresaBase.Logo.ID != Guid.Empty)
                    {
                        FileService fileServ = new FileService(SessionID,Connection, Transaction);
                        dr["Logo"] = fileServ.GetContent(empresa.EmpresaBase.Logo.ID);
                    }


                    // GetQrCode may return null, in which case the QrCode cell is left DBNull.
                    Byte[] qrCode = comprobanteServ.GetQrCode(comprobanteActual);
                    if (qrCode != null)
                    {
                        dr["QrCode"] = qrCode;
                    }
                    tableImags.Rows.Add(dr);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }




                // These four names are the dataset names the report template binds to.
                report.DataSources.Add(new ReportDataSource("Recibo", tableRecord));
                report.DataSources.Add(new ReportDataSource("ReciboConcepto", tableConcept));
                report.DataSources.Add(new ReportDataSource("HorasExtra", tableHorasExtras));
                report.DataSources.Add(new ReportDataSource("Imagenes", tableImags));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al  consultar la información del recibo de nómina " + reciboNomina.Identity, ex);
            }
        }

        /// <summary>
        /// Emails the stamped comprobante XML and a freshly rendered PDF to the employee, from the
        /// sender configured for the employee's empresa. Nothing is sent when the employee has no
        /// email address.
        /// </summary>
        public void EnviarRecibo(string idReciboNomina)
        {
            try
            {
               
                ReciboNominaInfo recibo = this.GetDetail(idReciboNomina);
                // obtener el comprobante
                ComprobanteFiscalService comprobanteServ = new ComprobanteFiscalService(SessionID,Connection, Transaction);
                ComprobanteFiscalInfo comprobanteInfo = comprobanteServ.GetDetail(recibo.IdComprobante);

                EmpleadoService empleadoServ = new EmpleadoService(SessionID,Connection, Transaction);
                // The recipient address comes from the employee's Persona record, and the
                // employee's IdCompany selects the empresa and its sender.
                EmpleadoInfo empleadoInfo = empleadoServ.GetDetailFromCache(recibo.IdEmpleado);

                // obtener la empresa
                Contabilidad.EmpresaService empresaServ = new Contabilidad.EmpresaService(Session.SessionID, Connection, Transaction);
                Contabilidad.EmpresaInfo empresaInfo = empresaServ.GetDetailFromCache(empleadoInfo.IdCompany);

                // obtener remitente
                RemitenteMailService remitenteServ = new RemitenteMailService(SessionID,Connection, Transaction);
                // The sender is looked up before the address check, so a missing sender
                // configuration can fail even for employees who would not be emailed.
                RemitenteMailInfo remitenteInfo = remitenteServ.GetDetailFromCache(empresaInfo.IdRemitenteComprobantes);

                // correo enviar
                if (empleadoInfo.Persona.Correo != string.Empty)
                {
                    // Create a Chilkat Email object
                    Chilkat.Email email = new Chilkat.Email();

                    // Set the TO address.
                    bool success = email.AddTo(string.Empty, empleadoInfo.Persona.Correo);
                    // A false result from AddTo is turned into a BusinessException that includes
                    // the mail library's LastErrorText.
                    if(!success)
                        throw new BusinessException("Error al establecer el destinatario de correo. " + email.LastErrorText);

                    // Add subject to email
                    email.Subject = "Comprobante Fiscal " + recibo.FechaPago.ToString("yyyy-MM-dd") + comprobanteInfo.Serie + ' ' + comprobanteInfo.Folio;

                    // email body
                    email.Body = @"Comprobante de nómina";

                    // obtener los archivos
                    byte[] pdf = this.GenerarPDF(idReciboNomina);

                    // agregar attachment mixed
                    email.AddStringAttachment(comprobanteInfo.Serie + ' ' + comprobanteInfo.Folio + ".xml", comprobanteInfo.ContenidoXML);

                    // Both attachments are named Serie, a space and Folio, with the XML added as
                    // text and the PDF as binary data. The subject built above places the
                    // yyyy-MM-dd FechaPago immediately before Serie with no separator.
                    email.AddDataAttachment2(comprobanteInfo.Serie + ' ' + comprobanteInfo.Folio + ".pdf", pdf, "PDF");

                    // enviar mail
                    remitenteServ.SendMail(remitenteInfo, email);
                }
		
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al enviar el comprobante fiscal por correo electrónico.", ex);
            }
        }
           
        /// <summary>
        /// Returns the stored XML of the receipt's comprobante. A receipt whose IdComprobante is
        /// blank raises a BusinessException naming the receipt.
        /// </summary>
        public string GetXmlRecibo(string idReciboNomina)
        {
            try
            { 
                ReciboNominaInfo recibo = this.GetDetail(idReciboNomina);
                // An IdComprobante that is empty after trimming leads to the else branch. That
                // exception is a BusinessException, so the catch below rethrows it unchanged.
                if (recibo.IdComprobante?.Trim() != string.Empty)
                {
                    // obtener el comprobante
                    ComprobanteFiscalService comprobanteServ = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                    return comprobanteServ.GetXml(recibo.IdComprobante);
                }
                else
                    throw new BusinessException("El recibo de nómina " + idReciboNomina + " no cuenta con un comprobante fiscal");
                
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el comprobante fiscal del recibo de nómina " + idReciboNomina, ex);
            }
        }

        /// <summary>
        /// Returns the stamping error text stored for the receipt, as a single scalar from
        /// fxRecibosNominasError.
        /// </summary>
        public string GetErrorTimbrado(string idReciboNomina)
        {
            try
            {
                FunctionSQL sp = new FunctionSQL("RH", "fxRecibosNominasError", Connection, Transaction);
                sp.Parameters.Add("@IdReciboNomina", DbType.String).Value = idReciboNomina;
                // The scalar is cast straight to string; a DBNull result fails the cast and is
                // reported with the message below.
                return (string)sp.GetScalar();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el error de timbrado", ex);
            }
        }

        #endregion
    }
}
