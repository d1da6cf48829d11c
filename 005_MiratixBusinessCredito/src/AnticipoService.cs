/*
 * Manages advance-payment documents: it maps their stored columns into AnticipoInfo and back,
 * searches them through a database function, and builds fiscal receipts for them when workflow
 * activities run. The FACTURAR activity builds an income receipt from branch, company, taxpayer,
 * payment-form and tax data. It generates that receipt in a series, records the receipt id on the
 * advance through a stored procedure, and then tries to stamp it. The SALDAR activity builds a
 * matching egress receipt that points back to the income receipt's UUID, so the income receipt
 * must be generated and stamped first. Every service built for receipts and activities shares this
 * instance's session, connection and transaction, so their reads and writes join the caller's
 * transaction.
 */
using System;
using System.Data;
using Miratix.Business.Contabilidad;
using ComprobanteFiscal = Miratix.Business.Contabilidad.ComprobanteFiscal;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using System.Collections.Generic;
using System.Data.SqlClient;
using Miratix.Kernel.Tracing;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Document service for advances, with AnticipoInfo as the header and AnticipoDetail as the
    /// detail type; the base class supplies DocInfo, SPUpdate, Connection, Transaction and
    /// SessionID.
    /// </summary>
    public class AnticipoService : DocumentService<AnticipoInfo, AnticipoDetail>
    {
        #region public methods

        #region instance methods (facturacion)

        /// <summary>
        /// Fills Anticipo.ComprobanteIngreso in place, generates it in series IdCFDSerie, links it
        /// to the advance and tries to stamp it. It returns true whenever it reaches its end,
        /// including when stamping fails. Errors from lookups, from generation or from
        /// ConvertirFactor propagate to the caller before anything is linked.
        /// </summary>
        public bool GenerarComprobanteIngreso(int IdCFDSerie, int idEmpresa, AnticipoInfo Anticipo)
        {
            // The kernel security branch type is used here for the postal code; ApplyActivity
            // reads series ids from a different branch type in Contabilidad.
            Miratix.Kernel.Security.SucursalInfo sucursalInfo = new Miratix.Kernel.Security.SucursalInfo();
            Miratix.Kernel.Security.SucursalService sucursalSrvc = new Miratix.Kernel.Security.SucursalService(this.SessionID, Connection, Transaction);
            Contabilidad.EmpresaInfo empresaInfo = new Contabilidad.EmpresaInfo();
            Contabilidad.EmpresaService empresaSrvc = new Contabilidad.EmpresaService(this.SessionID, Connection, Transaction);
            ContribuyenteInfo ContribuyenteInfo = new ContribuyenteInfo();
            ContribuyenteService ContribuyenteData = new ContribuyenteService(this.SessionID, Connection, Transaction);
            ComprobanteFiscalService cfdSrvc = new ComprobanteFiscalService(this.SessionID, Connection, Transaction);

            // The branch's postal code becomes the place of issue, so the advance's IdSucursal
            // must resolve to a branch that has an address.
            sucursalInfo = sucursalSrvc.GetDetailFromCache(Anticipo.IdSucursal);
            Anticipo.ComprobanteIngreso.TipoComprobante = "I";
            Anticipo.ComprobanteIngreso.LugarExpedicion = sucursalInfo.Domicilio.CodigoPostal;

            DivisaService divisaSrvc = new DivisaService(this.SessionID, Connection, Transaction);
            empresaInfo = empresaSrvc.GetDetailFromCache(idEmpresa);
            // The receipt currency is the issuing company's currency, not a value stored on the
            // advance.
            Anticipo.ComprobanteIngreso.Divisa = divisaSrvc.GetDetailFromCache(empresaInfo.IdDivisa);

            FormaPagoInfo FormaPagoInfo = new FormaPagoInfo();
            FormaPagoService FormaPagoService = new FormaPagoService(this.SessionID, Connection, Transaction);
            // GetDetail fills the passed FormaPagoInfo rather than returning a new object, so its
            // Code is read only after this call.
            FormaPagoService.GetDetail(Anticipo.IdFormaPago, FormaPagoInfo);
            Anticipo.ComprobanteIngreso.FormaPago = FormaPagoInfo.Code;
            Anticipo.ComprobanteIngreso.MetodoPago = "PUE";

            // The issuer data comes from the company's own taxpayer record; the variable is reused
            // below for the receiver.
            ContribuyenteInfo = ContribuyenteData.GetDetailFromCache(empresaInfo.IdContribuyente);
            Anticipo.ComprobanteIngreso.Emisor.RFC = ContribuyenteInfo.RFC;
            Anticipo.ComprobanteIngreso.Emisor.Nombre = ContribuyenteInfo.RazonSocial;
            Anticipo.ComprobanteIngreso.Emisor.RegimenFiscal = empresaInfo.IdRegimenFiscal.ToString();
            DeudorInfo deudorInfo = new DeudorInfo();
            DeudorService deudorSrvc = new DeudorService(this.SessionID, Connection, Transaction);
            GrupoDeudorInfo DeudorGrupoInfo = new GrupoDeudorInfo();
            GrupoDeudorService DeudorGrupoSrvc = new GrupoDeudorService(this.SessionID, Connection, Transaction);
            int idContribuyente;
            // A non-zero IdDeudor takes priority; only when it is 0 does the group's taxpayer
            // become the receiver.
            if (Anticipo.IdDeudor != 0)
            {
                deudorSrvc.GetDetail(Anticipo.IdDeudor, deudorInfo);
                idContribuyente = deudorInfo.IdContribuyente;
            }
            else
            {
                DeudorGrupoSrvc.GetDetail(Anticipo.IdGrupoDeudor, DeudorGrupoInfo);
                idContribuyente = DeudorGrupoInfo.IdContribuyente;
            }

            // Reloads ContribuyenteInfo for the receiver, replacing the issuer data read above.
            ContribuyenteInfo = ContribuyenteData.GetDetailFromCache(idContribuyente);
            Anticipo.ComprobanteIngreso.IdContribuyente = idContribuyente;
            Anticipo.ComprobanteIngreso.Receptor.RFC = ContribuyenteInfo.RFC;
            Anticipo.ComprobanteIngreso.Receptor.Nombre = ContribuyenteInfo.RazonSocial;
            Anticipo.ComprobanteIngreso.Receptor.ResidenciaFiscal = "";
            Anticipo.ComprobanteIngreso.Receptor.NumRegIdTrib = "";
            Anticipo.ComprobanteIngreso.Receptor.UsoCFDI = ContribuyenteInfo.ClaveUsoCFDI;
            Anticipo.ComprobanteIngreso.Receptor.UsoCFDI = "P01";

            ImpuestoService ImpuestoSrvc = new ImpuestoService(this.SessionID, Connection, Transaction);
            ImpuestoInfo ImpuestoInfo = new ImpuestoInfo();
            // TipoImpuesto.Traslado decides below whether the single tax line is a transfer or a
            // withholding.
            ImpuestoSrvc.GetDetail(Anticipo.IdImpuesto, ImpuestoInfo);

            //Concepto General
            ComprobanteFiscalDetail Detail = new ComprobanteFiscalDetail(Anticipo.ComprobanteIngreso.Divisa);
            // The receipt always carries exactly one concept of quantity 1 whose unit value is the
            // advance's taxable base. For example, with a BaseImpuesto of 1000 the concept is 1 ×
            // 1000.
            Detail.Cantidad = 1;
            Detail.ClaveSAT = "84111506";
            Detail.ClaveUnidadMedida = "ACT";
            // Overwrites the advance's Concepto before the receipt is built, so the text stored on
            // the advance changes as a side effect.
            Anticipo.Concepto = "Anticipo del bien o servicio";
            Detail.Descripcion = Anticipo.Concepto;
            Detail.ValorUnitario = Anticipo.BaseImpuesto;

            //Se carga la información del impuesto y se añade al concepto
            if (ImpuestoInfo.TipoImpuesto.Traslado == true)
            {

                //Se carga Información del impuesto Trasladado en concepto
                ComprobanteFiscal.TrasladoConceptoInfo Traslados = new ComprobanteFiscal.TrasladoConceptoInfo(Anticipo.ComprobanteIngreso.Divisa,
                                                                                                              Detail);
                // The concept-level transfer is built from the advance's own base, rate and
                // factor, with the tax code taken from the tax catalog.
                Traslados.IdImpuesto = Anticipo.IdImpuesto;
                Traslados.Base = Anticipo.BaseImpuesto;
                Traslados.Impuesto = ImpuestoInfo.TipoImpuesto.Codigo;
                Traslados.TasaOCuota = Anticipo.TasaOCuota;
                // ConvertirFactor throws a BusinessException on any code other than C, T or E,
                // which aborts the method before the receipt is generated.
                Traslados.TipoFactor = ConvertirFactor(Anticipo.TipoFactor);
                Detail.Impuestos.Traslados.Add(Traslados);

                //Se carga información de impuesto en general
                ComprobanteFiscal.TrasladoInfo TrasladosGeneral = new Business.Contabilidad.ComprobanteFiscal.TrasladoInfo();
                TrasladosGeneral.IdImpuesto = Anticipo.IdImpuesto;
                // The document-level total takes the Importe that the concept-level entry holds
                // once its base, rate and factor have been set. This keeps both levels in
                // agreement for the single concept.
                TrasladosGeneral.Importe = Traslados.Importe;
                TrasladosGeneral.Impuesto = ImpuestoInfo.TipoImpuesto.Codigo;
                TrasladosGeneral.TasaOCuota = Anticipo.TasaOCuota;
                TrasladosGeneral.TipoFactor = ConvertirFactor(Anticipo.TipoFactor);
                Anticipo.ComprobanteIngreso.Impuestos.Traslados.Add(TrasladosGeneral);
            }
            else
            {
                // Any tax not marked as a transfer is handled as a withholding on the concept.
                ComprobanteFiscal.RetencionConceptoInfo Retenciones = new
                    ComprobanteFiscal.RetencionConceptoInfo(Anticipo.ComprobanteIngreso.Divisa, Detail);
                Retenciones.IdImpuesto = Anticipo.IdImpuesto;
                Retenciones.Base = Anticipo.BaseImpuesto;
                Retenciones.Impuesto = ImpuestoInfo.TipoImpuesto.Codigo;
                Retenciones.TasaOCuota = Anticipo.TasaOCuota;
                Retenciones.TipoFactor = ConvertirFactor(Anticipo.TipoFactor);
                Detail.Impuestos.Retenciones.Add(Retenciones);

                //Retenciones General
                ComprobanteFiscal.RetencionInfo RetencionesGeneral = new Business.Contabilidad.ComprobanteFiscal.RetencionInfo();
                RetencionesGeneral.IdImpuesto = Anticipo.IdImpuesto;
                // At document level the withholding sets only IdImpuesto, Importe and Impuesto,
                // unlike the transfer branch, which also copies the rate and factor.
                RetencionesGeneral.Importe = Retenciones.Importe;
                RetencionesGeneral.Impuesto = ImpuestoInfo.TipoImpuesto.Codigo;
                Anticipo.ComprobanteIngreso.Impuestos.Retenciones.Add(RetencionesGeneral);
            }
            Anticipo.ComprobanteIngreso.Details.Add(Detail);
            // Generar returns the generated receipt, which replaces the object held on the
            // advance; its Identity and FechaSys are read next.
            Anticipo.ComprobanteIngreso = cfdSrvc.Generar(IdCFDSerie, Anticipo.ComprobanteIngreso);
            Anticipo.IdComprobanteIngreso = Anticipo.ComprobanteIngreso.Identity;
            Anticipo.FechaComprobanteIngreso = Anticipo.ComprobanteIngreso.FechaSys;

            //ACTUALIZACIÓN ID ANTICIPO EN COMPROBANTE INGRESO
            MarcarIngreso(Anticipo.Identity, Anticipo.IdComprobanteIngreso);

            // A stamping failure is logged and swallowed, so the receipt stays generated and
            // linked but unstamped. ComprobanteIngreso keeps the object that Generar returned.
            try
            {
                Anticipo.ComprobanteIngreso = cfdSrvc.Timbrar(Anticipo.ComprobanteIngreso);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Error al timbrar comprobante de ingreso en anticipo:" + ex.ToString(), EventLogType.Error, "Anticipos");
            }

            // Callers cannot tell from the result whether stamping succeeded, because the method
            // returns true either way.
            return true;
        }

        /// <summary>
        /// Saves the income receipt id on the advance row through a stored procedure that runs on
        /// this service's connection and transaction.
        /// </summary>
        private void MarcarIngreso(string idAnticipo, string idComprobanteIngreso)
        {
            StoredProcedure MarcarIngreso = new StoredProcedure("Credit", "AnticiposComprobanteIngresoUPD", this.Connection, this.Transaction);
            MarcarIngreso.Parameters.Add("@IdAnticipo", DbType.String).Value = idAnticipo;
            MarcarIngreso.Parameters.Add("@IdComprobanteIngreso", DbType.String).Value = idComprobanteIngreso;
            MarcarIngreso.Execute();
        }

        /// <summary>
        /// Counterpart of MarcarIngreso for the egress receipt id, using the same connection and
        /// transaction.
        /// </summary>
        private void MarcarEgreso(string idAnticipo, string idComprobanteEgreso)
        {
            StoredProcedure MarcarEgreso = new StoredProcedure("Credit", "AnticiposComprobanteEgresoUPD", this.Connection, this.Transaction);
            MarcarEgreso.Parameters.Add("@IdAnticipo", DbType.String).Value = idAnticipo;
            MarcarEgreso.Parameters.Add("@IdComprobanteEgreso", DbType.String).Value = idComprobanteEgreso;
            MarcarEgreso.Execute();
        }

        /// <summary>
        /// Builds the egress receipt that applies the advance. It mirrors GenerarComprobanteIngreso
        /// but uses a different receipt type, a fixed description and a relation to the income
        /// receipt. It returns true when it reaches its end, and a stamping failure is only logged.
        /// </summary>
        public bool GenerarComprobanteEgreso(int IdCFDSerie, int idEmpresa, AnticipoInfo Anticipo)
        {
            Miratix.Kernel.Security.SucursalInfo sucursalInfo = new Miratix.Kernel.Security.SucursalInfo();
            Miratix.Kernel.Security.SucursalService sucursalSrvc = new Miratix.Kernel.Security.SucursalService(this.SessionID, Connection, Transaction);
            Contabilidad.EmpresaInfo empresaInfo = new Contabilidad.EmpresaInfo();
            Contabilidad.EmpresaService empresaSrvc = new Contabilidad.EmpresaService(this.SessionID, Connection, Transaction);
            ContribuyenteInfo ContribuyenteInfo = new ContribuyenteInfo();
            ContribuyenteService ContribuyenteData = new ContribuyenteService(this.SessionID, Connection, Transaction);
            ComprobanteFiscalService cfdSrvc = new ComprobanteFiscalService(this.SessionID, Connection, Transaction);

            // The branch and company are read before any receipt field is set, because the place
            // of issue and the currency depend on them.
            sucursalInfo = sucursalSrvc.GetDetailFromCache(Anticipo.IdSucursal);
            empresaInfo = empresaSrvc.GetDetailFromCache(idEmpresa);

            Anticipo.ComprobanteEgreso.TipoComprobante = "E";
            Anticipo.ComprobanteEgreso.LugarExpedicion = sucursalInfo.Domicilio.CodigoPostal; ;

            DivisaService divisaSrvc = new DivisaService(this.SessionID, Connection, Transaction);
            Anticipo.ComprobanteEgreso.Divisa = divisaSrvc.GetDetailFromCache(empresaInfo.IdDivisa);

            FormaPagoInfo FormaPagoInfo = new FormaPagoInfo();
            FormaPagoService FormaPagoService = new FormaPagoService(this.SessionID, Connection, Transaction);
            FormaPagoService.GetDetail(Anticipo.IdFormaPago, FormaPagoInfo);
            Anticipo.ComprobanteEgreso.FormaPago = FormaPagoInfo.Code;
            Anticipo.ComprobanteEgreso.MetodoPago = "PUE";

            // The issuer is again the company's taxpayer; the same variable is reloaded for the
            // receiver below.
            ContribuyenteInfo = ContribuyenteData.GetDetailFromCache(empresaInfo.IdContribuyente);
            Anticipo.ComprobanteEgreso.Emisor.RFC = ContribuyenteInfo.RFC;
            Anticipo.ComprobanteEgreso.Emisor.Nombre = ContribuyenteInfo.RazonSocial;
            Anticipo.ComprobanteEgreso.Emisor.RegimenFiscal = empresaInfo.IdRegimenFiscal.ToString();

            DeudorInfo deudorInfo = new DeudorInfo();
            DeudorService deudorSrvc = new DeudorService(this.SessionID, Connection, Transaction);
            GrupoDeudorInfo DeudorGrupoInfo = new GrupoDeudorInfo();
            GrupoDeudorService DeudorGrupoSrvc = new GrupoDeudorService(this.SessionID, Connection, Transaction);
            int idContribuyente;
            // Chooses the receiver the same way as the income receipt, so both receipts name the
            // same taxpayer when the advance is unchanged in between.
            if (Anticipo.IdDeudor != 0)
            {
                deudorSrvc.GetDetail(Anticipo.IdDeudor, deudorInfo);
                idContribuyente = deudorInfo.IdContribuyente;
            }
            else
            {
                DeudorGrupoSrvc.GetDetail(Anticipo.IdGrupoDeudor, DeudorGrupoInfo);
                idContribuyente = DeudorGrupoInfo.IdContribuyente;
            }
            ContribuyenteInfo = ContribuyenteData.GetDetailFromCache(idContribuyente);
            Anticipo.ComprobanteEgreso.IdContribuyente = idContribuyente;
            Anticipo.ComprobanteEgreso.Receptor.RFC = ContribuyenteInfo.RFC;
            Anticipo.ComprobanteEgreso.Receptor.Nombre = ContribuyenteInfo.RazonSocial;
            Anticipo.ComprobanteEgreso.Receptor.ResidenciaFiscal = "";
            Anticipo.ComprobanteEgreso.Receptor.NumRegIdTrib = "";
            Anticipo.ComprobanteEgreso.Receptor.UsoCFDI = ContribuyenteInfo.ClaveUsoCFDI;
            Anticipo.ComprobanteEgreso.Receptor.UsoCFDI = "P01";
            // Reads the UUID from the income receipt's fiscal stamp. The advance must therefore
            // carry a stamped income receipt, for example one loaded by GetDetail when
            // IdComprobanteIngreso is not blank.
            Anticipo.ComprobanteEgreso.ComprobantesRelacionados.Comprobantes.Add(Anticipo.ComprobanteIngreso.TimbreFiscal.UUID);
            Anticipo.ComprobanteEgreso.ComprobantesRelacionados.TipoRelacion = "07";

            ImpuestoService ImpuestoSrvc = new ImpuestoService(this.SessionID, Connection, Transaction);
            ImpuestoInfo ImpuestoInfo = new ImpuestoInfo();
            ImpuestoSrvc.GetDetail(Anticipo.IdImpuesto, ImpuestoInfo);


            //Concepto General
            ComprobanteFiscalDetail Detail = new ComprobanteFiscalDetail(Anticipo.ComprobanteEgreso.Divisa);
            Detail.Cantidad = 1;
            Detail.ClaveSAT = "84111506";
            Detail.ClaveUnidadMedida = "ACT";
            Detail.Descripcion = "Aplicación de anticipo";
            // The value and tax lines repeat the advance's base, rate and factor, so the egress
            // amounts equal those on the income receipt.
            Detail.ValorUnitario = Anticipo.BaseImpuesto;

            //Se carga la información del impuesto y se añade al concepto
            if (ImpuestoInfo.TipoImpuesto.Traslado == true)
            {

                //Se carga Información del impuesto Trasladado en concepto
                ComprobanteFiscal.TrasladoConceptoInfo Traslados = new ComprobanteFiscal.TrasladoConceptoInfo(Anticipo.ComprobanteEgreso.Divisa,
                                                                                                              Detail);
                Traslados.IdImpuesto = Anticipo.IdImpuesto;
                Traslados.Base = Anticipo.BaseImpuesto;
                Traslados.Impuesto = ImpuestoInfo.TipoImpuesto.Codigo;
                Traslados.TasaOCuota = Anticipo.TasaOCuota;
                Traslados.TipoFactor = ConvertirFactor(Anticipo.TipoFactor);
                Detail.Impuestos.Traslados.Add(Traslados);

                //Se carga información de impuesto en general
                ComprobanteFiscal.TrasladoInfo TrasladosGeneral = new Business.Contabilidad.ComprobanteFiscal.TrasladoInfo();
                TrasladosGeneral.IdImpuesto = Anticipo.IdImpuesto;
                // As in the income receipt, the document total copies the concept-level transfer's
                // Importe.
                TrasladosGeneral.Importe = Traslados.Importe;
                TrasladosGeneral.Impuesto = ImpuestoInfo.TipoImpuesto.Codigo;
                TrasladosGeneral.TasaOCuota = Anticipo.TasaOCuota;
                TrasladosGeneral.TipoFactor = ConvertirFactor(Anticipo.TipoFactor);
                Anticipo.ComprobanteEgreso.Impuestos.Traslados.Add(TrasladosGeneral);
            }
            else
            {
                ComprobanteFiscal.RetencionConceptoInfo Retenciones = new
                    ComprobanteFiscal.RetencionConceptoInfo(Anticipo.ComprobanteEgreso.Divisa, Detail);
                Retenciones.IdImpuesto = Anticipo.IdImpuesto;
                Retenciones.Base = Anticipo.BaseImpuesto;                
                Retenciones.Impuesto = ImpuestoInfo.TipoImpuesto.Codigo;
                Retenciones.TasaOCuota = Anticipo.TasaOCuota;
                Retenciones.TipoFactor = ConvertirFactor(Anticipo.TipoFactor);
                Detail.Impuestos.Retenciones.Add(Retenciones);

                //Retenciones General
                ComprobanteFiscal.RetencionInfo RetencionesGeneral = new Business.Contabilidad.ComprobanteFiscal.RetencionInfo();
                RetencionesGeneral.IdImpuesto = Anticipo.IdImpuesto;
                // Only the amount, id and tax code are carried to the document-level withholding.
                RetencionesGeneral.Importe = Retenciones.Importe;
                RetencionesGeneral.Impuesto = ImpuestoInfo.TipoImpuesto.Codigo;
                Anticipo.ComprobanteEgreso.Impuestos.Retenciones.Add(RetencionesGeneral);
            }

            Anticipo.ComprobanteEgreso.Details.Add(Detail);

            // Generation replaces the egress receipt object on the advance, and its Identity is
            // stored next.
            Anticipo.ComprobanteEgreso = cfdSrvc.Generar(IdCFDSerie, Anticipo.ComprobanteEgreso);
            Anticipo.IdComprobanteEgreso = Anticipo.ComprobanteEgreso.Identity;
            Anticipo.FechaComprobanteEgreso = Anticipo.ComprobanteEgreso.FechaSys;

            // Links the egress receipt id to the advance inside the same transaction, before
            // stamping is attempted.
            MarcarEgreso(Anticipo.Identity, Anticipo.IdComprobanteEgreso);

            // A stamping error here is logged under the same event source as for income receipts
            // and is not rethrown.
            try
            {
                Anticipo.ComprobanteEgreso = cfdSrvc.Timbrar(Anticipo.ComprobanteEgreso);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Error al timbrar comprobante de egreso en anticipo:" + ex.ToString(), EventLogType.Error, "Anticipos");
            }
            // Reached whether or not stamping succeeded.
            return true;
        }

        /// <summary>
        /// Maps the stored one-letter factor code to the word that receipts carry: C gives Cuota, T
        /// gives Tasa and E gives Exento.
        /// </summary>
        private string ConvertirFactor(string factor)
        {
            if (factor == "C")
                return "Cuota";
            if (factor == "T")
                return "Tasa";
            if (factor == "E")
                return "Exento";
            // Any other code raises a BusinessException that names the bad value. A null factor
            // fails all three comparisons, and calling ToString on it throws a
            // NullReferenceException instead.
            throw new BusinessException("Valor del tipo de factor no válido: " + factor.ToString());
        }

        #endregion

        #region instance methods (search)
        /// <summary>
        /// Returns the advances of branch idBranch that match keyword, as rows from a database
        /// function mapped to AnticipoItem by column name.
        /// </summary>
        public List<AnticipoItem> SearchAnticipos(int idBranch, string keyword)
        {
            List<AnticipoItem> list = null;
            // Any error from the query or from the mapping is wrapped in a BusinessException,
            // keeping the original as the inner exception.
            try
            {
                FunctionSQL function = new FunctionSQL("Credit", "fxAnticiposSearch", this.Connection, this.Transaction);
                function.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                function.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                DataTable dataTable = new DataTable();
                function.Fill(dataTable);
                list = DataTableUtils.ToList<AnticipoItem>(dataTable);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar los anticipos.", ex);
            }
            return list;
        }

        #endregion

        #endregion

        #region protected methods

        #region instance methods (overrides)

        /// <summary>
        /// Binds the base document service to the advances table, its document key and its identity
        /// column, then stores the connection and transaction that every helper service in this
        /// class reuses.
        /// </summary>
        public AnticipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "Anticipos", "", "CREDIT_ANTICIPO", "IdAnticipo", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Convenience overload with no transaction.
        /// </summary>
        public AnticipoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Convenience overload with no connection or transaction.
        /// </summary>
        public AnticipoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Internal overload with an empty session id.
        /// </summary>
        internal AnticipoService()
            : this(Guid.Empty)
        {
        }

        public override AnticipoInfo Create()
        {
            return new AnticipoInfo();
        }

        /// <summary>
        /// Loads the header through the base class and then copies each column from DocInfo into
        /// the typed fields. The direct casts require those columns to hold values, because
        /// unboxing DBNull to a number, date or Guid throws.
        /// </summary>
        public override AnticipoInfo GetDetail(string documentId)
        {
            AnticipoInfo info = base.GetDetail(documentId);
            info.Concepto = DocInfo["Concepto"].ToString();
            info.Importe = (decimal)DocInfo["Importe"];
            info.IdImpuesto = (int)DocInfo["IdImpuesto"];
            info.BaseImpuesto = (decimal)DocInfo["BaseImpuesto"];
            info.TipoFactor = DocInfo["TipoFactor"].ToString();
            info.TasaOCuota = (decimal)DocInfo["TasaOCuota"];
            info.ImporteImpuesto = (decimal)DocInfo["ImporteImpuesto"];
            info.IdDeudor = (int)DocInfo["IdDeudor"];
            info.IdGrupoDeudor = (int)DocInfo["IdGrupoDeudor"];
            info.IdFormaPago = (int)DocInfo["IdFormaPago"];
            info.IdBanco = (int)DocInfo["IdBanco"];
            info.Cuenta = DocInfo["Cuenta"].ToString();
            // DBNull.ToString gives an empty string, so a missing receipt id reaches the Trim
            // checks below as blank.
            info.IdComprobanteIngreso = DocInfo["IdComprobanteIngreso"].ToString();
            info.FechaComprobanteIngreso = (DateTime)DocInfo["FechaComprobanteIngreso"];
            info.IdComprobanteEgreso = DocInfo["IdComprobanteEgreso"].ToString();
            info.FechaComprobanteEgreso = (DateTime)DocInfo["FechaComprobanteEgreso"];
            info.IdCaja = (int)DocInfo["IdCaja"];
            info.IdCorte = (Guid)DocInfo["IdCorte"];
            info.Referencia = DocInfo["Referencia"].ToString();
            info.FechaReferencia = (DateTime)DocInfo["FechaReferencia"];

            //Carga de comprobante fiscal
            Contabilidad.ComprobanteFiscalFacade ComprobanteFiscalFacade = new Contabilidad.ComprobanteFiscalFacade();

            // The income receipt object is loaded only when an id is stored.
            // GenerarComprobanteEgreso depends on this to read the income receipt's stamp.
            if (info.IdComprobanteIngreso.Trim() != string.Empty)
            {
                info.ComprobanteIngreso = ComprobanteFiscalFacade.GetDetail(SessionID, info.IdComprobanteIngreso);
            }

            if (info.IdComprobanteEgreso.Trim() != string.Empty)
            {
                info.ComprobanteEgreso = ComprobanteFiscalFacade.GetDetail(SessionID, info.IdComprobanteEgreso);
            }
            return info;
        }

        /// <summary>
        /// Adds every advance column as a parameter to the base update procedure, then lets
        /// base.Update run it. The parameters must be added before that call.
        /// </summary>
        public override AnticipoInfo Update(AnticipoInfo anticipo)
        {

            SPUpdate.Parameters.Add("@Concepto", DbType.String).Value = anticipo.Concepto;
            SPUpdate.Parameters.Add("@Importe", DbType.Decimal).Value = anticipo.Importe;
            SPUpdate.Parameters.Add("@IdImpuesto", DbType.Int32).Value = anticipo.IdImpuesto;
            SPUpdate.Parameters.Add("@BaseImpuesto", DbType.Decimal).Value = anticipo.BaseImpuesto;
            SPUpdate.Parameters.Add("@TipoFactor", DbType.String).Value = anticipo.TipoFactor;
            SPUpdate.Parameters.Add("@TasaOCuota", DbType.Decimal).Value = anticipo.TasaOCuota;
            SPUpdate.Parameters.Add("@ImporteImpuesto", DbType.Decimal).Value = anticipo.ImporteImpuesto;
            SPUpdate.Parameters.Add("@IdDeudor", DbType.Int32).Value = anticipo.IdDeudor;
            SPUpdate.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = anticipo.IdGrupoDeudor;
            SPUpdate.Parameters.Add("@IdFormaPago", DbType.Int32).Value = anticipo.IdFormaPago;
            SPUpdate.Parameters.Add("@IdBanco", DbType.Int32).Value = anticipo.IdBanco;
            SPUpdate.Parameters.Add("@Cuenta", DbType.String).Value = anticipo.Cuenta;
            // Receipt ids and dates are written from the in-memory advance, so an update after
            // receipt generation keeps the ids that MarcarIngreso and MarcarEgreso stored.
            SPUpdate.Parameters.Add("@IdComprobanteIngreso", DbType.String).Value = anticipo.IdComprobanteIngreso;
            SPUpdate.Parameters.Add("@FechaComprobanteIngreso", DbType.DateTime).Value = anticipo.FechaComprobanteIngreso;
            SPUpdate.Parameters.Add("@IdComprobanteEgreso", DbType.String).Value = anticipo.IdComprobanteEgreso;
            SPUpdate.Parameters.Add("@FechaComprobanteEgreso", DbType.DateTime).Value = anticipo.FechaComprobanteEgreso;
            SPUpdate.Parameters.Add("@IdCaja", DbType.Int32).Value = anticipo.IdCaja;
            SPUpdate.Parameters.Add("@IdCorte", DbType.Guid).Value = anticipo.IdCorte;
            SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = anticipo.Referencia;
            SPUpdate.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = anticipo.FechaReferencia;

            return base.Update(anticipo);
        }

        public override AnticipoDetail CreateDetail()
        {
            return new AnticipoDetail();
        }

        protected override void UpdateDetail(AnticipoInfo document, AnticipoDetail docDetail)
        {
            StoredProcedure SP = new StoredProcedure("Credit", "UPD", Connection, Transaction);
            SP.Execute();
        }

        /// <summary>
        /// Runs receipt generation for the FACTURAR and SALDAR activity tags inside the activity's
        /// transaction, and ignores the options dictionary. The two tags differ, so at most one
        /// branch runs.
        /// </summary>
        protected override void ApplyActivity(AnticipoInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            //Acciones para actividades
            if (activity.Tag == "FACTURAR")
            {
                // Loads the accounting branch, which provides the income series id and the company
                // id passed to GenerarComprobanteIngreso.
                Miratix.Business.Contabilidad.SucursalInfo sucursal = new Contabilidad.SucursalInfo();
                Miratix.Business.Contabilidad.SucursalService SucursalService = new Contabilidad.SucursalService(this.SessionID, Connection, Transaction);
                SucursalService.GetDetail(document.IdSucursal, sucursal);
                GenerarComprobanteIngreso(sucursal.IdSerieIngreso, sucursal.IdCompany, document);
            }
            if (activity.Tag == "SALDAR")
            {
                // SALDAR uses the branch's credit series for the egress receipt. The document must
                // already hold a stamped income receipt, whose UUID the egress receipt references.
                Miratix.Business.Contabilidad.SucursalInfo sucursal = new Contabilidad.SucursalInfo();
                Miratix.Business.Contabilidad.SucursalService SucursalService = new Contabilidad.SucursalService(this.SessionID, Connection, Transaction);
                SucursalService.GetDetail(document.IdSucursal, sucursal);
                GenerarComprobanteEgreso(sucursal.IdSerieCredito, sucursal.IdCompany, document);
            }
        }

        protected override void CancelActivity(AnticipoInfo document, DocumentTypeInfo docType, Activity activity)
        {

            if (activity.Tag == "ACTION_TAG")
            {

            }
        }
        #endregion

        #endregion
    }
}
