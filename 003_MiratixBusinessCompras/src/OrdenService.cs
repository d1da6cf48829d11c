/*
 * Manages purchase orders on top of the generic DocumentService: it reads and writes the order
 * header, its article and service lines, their discounts and taxes, and the order-level tax
 * summary through 'Purchasing' stored procedures and SQL functions. When the document workflow
 * applies or cancels a 'BUDGET' activity, the order's line totals are reserved against or released
 * from budgets, and then the linked requisitions are marked or unmarked. Both incoming JSON and
 * database rows become typed lines by checking for a positive article id first and a positive
 * service id second. Each service, procedure and function created here is handed this instance's
 * session, connection and transaction.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Miratix.Business.Compras;
using Miratix.Business.Compras.Informes;
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
using Miratix.Business.Tesoreria;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using System.IO;
using Microsoft.Reporting.WebForms;

namespace Miratix.Business.Compras
{
    /// <summary>
    /// Specializes DocumentService for OrdenInfo headers and OrdenDetail lines; the overrides below
    /// supply the order-specific columns, typed lines, taxes and activity handling.
    /// </summary>
    public class OrdenService : DocumentService<OrdenInfo, OrdenDetail>
    {
        #region Documentos relacionados

        /// <summary>
        /// Builds an order from client JSON in two passes: ToObject fills the header, then the
        /// generic Details it produced are discarded and rebuilt from the raw 'details' array so
        /// each line gets its concrete type. A line with a positive 'idArticulo' becomes an
        /// OrdenDetailArticulo, otherwise one with a positive 'idServicio' becomes an
        /// OrdenDetailServicio, and a line with neither is dropped. The camel-case keys here differ
        /// from the Pascal-case column names read in MapDetails.
        /// </summary>
        public OrdenInfo Deserialize(JObject ordenJson)
        {
            OrdenInfo orden = ordenJson.ToObject<OrdenInfo>();

            try
            {
                // Cleared because ToObject already filled Details from the same array without
                // knowing which subclass each line needs.
                orden.Details.Clear();
                JArray details = (JArray)ordenJson["details"];
                foreach (JObject item in details)
                {
                    // The article id is checked first, so a line carrying both ids is treated as
                    // an article. Example: {idArticulo: 0, idServicio: 12} fails this test and
                    // becomes a service line.
                    if (item["idArticulo"] != null && (int)item["idArticulo"] > 0 )
                    {
                        OrdenDetailArticulo detail = item.ToObject<OrdenDetailArticulo>();
                        orden.Details.Add(detail);
                    }
                    else if ( item["idServicio"] != null && (int)item["idServicio"] > 0)
                    {
                        OrdenDetailServicio detail = item.ToObject<OrdenDetailServicio>();
                        orden.Details.Add(detail);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing 'details' array or an id that cannot convert to
                // int, is rethrown as BusinessException with the original as inner exception.
                throw new BusinessException("Error al deserializar el documento de recepcion.", ex);
            }

            return orden;
        }
        #endregion

        #region Documentos Relacionados

        #region Apartar presupuestos
        /// <summary>
        /// Reserves the order's spending against budgets. Lines are grouped by department, budget
        /// and budget category, each group totals Cantidad × CostoUnitario (discounts and taxes are
        /// not included), groups whose budget id is blank after trimming are skipped, and one
        /// Apartar call is made per remaining group under the order's identity.
        /// </summary>
        public void ApartarPresupuesto(OrdenInfo Orden)
        {
            try
            {
                //-> se trata de los presupuestos como apartado y se desglosan los organismos de la compra
                var presupuestos = from d in Orden.Details
                                   group d by new { d.IdDepartamento, d.IdPresupuesto, d.IdCategoriaPresupuestal } into g
                                   select new
                                   {
                                       // Example: two lines for department 5, budget 'P1',
                                       // category 3 with 2 × 100 and 1 × 50 form one group
                                       // totalling 250.
                                       Currency = g.Key,
                                       Total = g.Sum(s => s.Cantidad * s.CostoUnitario)
                                   } into x
                                   where x.Currency.IdPresupuesto.Trim() != ""
                                   select x;

                // One budget service serves every group; the query is deferred and only runs when
                // the loop below enumerates it.
                PresupuestosService svc = new PresupuestosService(this.SessionID, this.Connection, this.Transaction);

                foreach (var p in presupuestos)
                {
                    DepartamentoInfo Dpto = new DepartamentoInfo();
                    DepartamentoService DSvc = new DepartamentoService(this.SessionID, this.Connection, this.Transaction);
                    // Each group's department is read from cache to decide whether its budget is
                    // touched at all.
                    Dpto = DSvc.GetDetailFromCache(p.Currency.IdDepartamento);

                    // Departments whose TipoPresupuesto is 'N' are skipped, so their lines never
                    // reserve budget.
                    if (Dpto.TipoPresupuesto != "N")
                        svc.Apartar(p.Currency.IdPresupuesto, p.Currency.IdCategoriaPresupuestal, p.Total, Orden.Identity);
                }
            }
            catch (BusinessException ex)
            {
                // A BusinessException is rewrapped with its inner exception's message when there
                // is one, so the caller sees the underlying cause text.
                throw new BusinessException(ex.InnerException != null ? ex.InnerException.Message : ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Cancelar apartado de presupuestos

        /// <summary>
        /// Reverses ApartarPresupuesto for a cancelled order after two guards. It refuses when any
        /// quantity has already been received, measured as total Cantidad above total Saldo, and
        /// when an advance payment is linked; otherwise it repeats the same grouping and calls
        /// Apartar with each total negated.
        /// </summary>
        public void ApartarPresupuestoCNL(OrdenInfo Orden)
        {
            // Grouping by a constant folds all lines into one group so both sums come from one
            // pass; with no lines there is no group and Single throws InvalidOperationException.
            var sumatotal = (from q in Orden.Details
                             group q by 1 into g
                             select new
                             {
                                 Cantidad = g.Sum(q => q.Cantidad),
                                 Saldo = g.Sum(q => q.Saldo)
                             }).Single();

            // Example: lines totalling Cantidad 10 and Saldo 7 leave a gap of 3, so cancellation
            // is rejected; totals of 10 and 10 pass.
            if (sumatotal.Cantidad > sumatotal.Saldo)
                throw new BusinessException("No es posible cancelar ordenes que ya tienen recepciones afectadas. Debe cancelar antes estos movimientos");

            // A non-blank IdAnticipo blocks cancellation and is appended in brackets to the
            // message; because of Trim, an id of only spaces counts as blank.
            if (Orden.IdAnticipo.Trim() != "")
                throw new BusinessException("No es posible cancelar ordenes que tienen relacionados Anticipos. Debe cancelar el anticipo para poder continuar." + "[" + Orden.IdAnticipo + "]");


            PresupuestosService svc = new PresupuestosService(this.SessionID, this.Connection, this.Transaction);

            // Must group and filter exactly like ApartarPresupuesto so each reversal matches an
            // earlier reservation by budget, category and identity.
            var presupuestos = from d in Orden.Details
                               group d by new { d.IdDepartamento, d.IdPresupuesto, d.IdCategoriaPresupuestal } into g
                               select new
                               {
                                   Currency = g.Key,
                                   Total = g.Sum(s => s.Cantidad * s.CostoUnitario)
                               } into x
                               where x.Currency.IdPresupuesto.Trim() != ""
                               select x;

            foreach (var p in presupuestos)
            {
                DepartamentoInfo Dpto = new DepartamentoInfo();
                DepartamentoService DSvc = new DepartamentoService(this.SessionID, this.Connection, this.Transaction);
                Dpto = DSvc.GetDetailFromCache(p.Currency.IdDepartamento);
                // Same 'N' exclusion as the reservation; the negated total, e.g. -250 for a group
                // reserved at 250, releases the amount.
                if (Dpto.TipoPresupuesto != "N")
                    svc.Apartar(p.Currency.IdPresupuesto, p.Currency.IdCategoriaPresupuestal, (p.Total * -1), Orden.Identity);
            }
        }
        #endregion

        #region Reporte PDF

        /// <summary>
        /// Renders the order to PDF, stores the bytes as a temporary file through FileService, and
        /// returns a link named after the order id with the URI the saved record reports. A failure
        /// in rendering or saving surfaces as a BusinessException naming the order.
        /// </summary>
        public FileLink GenerarPdf(string idOrden)
        {
            try
            {
                FileLink file = new FileLink();
                Byte[] content = this.GenerarPdfFormato(idOrden);
                FileService svc = new FileService(this.SessionID, this.Connection, this.Transaction);
                TemporaryFileInfo info = new TemporaryFileInfo();
                info.Content = content;
                info.ContentType = "pdf";
                info.Extension = "pdf";
                // The URI comes from the saved record; the file name is built from idOrden, so an
                // id of 'OC-1' yields 'OC-1.pdf'.
                TemporaryFileInfo res = svc.Save(info);
                //Se completan los datos del resultado
                file.FileName = idOrden + ".pdf";
                file.Uri = res.FileUri;
                return file;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar el archivo PDF temporal de la orden: " + idOrden, ex);
            }
        }

        /// <summary>
        /// Produces the PDF bytes from a report definition chosen per company. The order's report
        /// rows come from fxOrdenesRPT, the branch from the first row's IdSucursal, the company
        /// from that branch, and the format file from the company's IdFormatoOrden; the file
        /// content is decoded as UTF-8 and loaded as the LocalReport definition.
        /// </summary>
        protected byte[] GenerarPdfFormato(string IdOrden)
        {
            //Se cargan los datos del informe
            FunctionSQL fx = new FunctionSQL("Purchasing", "fxOrdenesRPT", Connection, Transaction);
            fx.Parameters.Add("@IdOrdenTit", System.Data.DbType.String).Value = IdOrden;
            System.Data.DataTable dtInforme = fx.GetTable();

            //Se busca la sucursal
            int idSucursal = 0;
            // With no rows the branch id stays 0 and the cache is asked for branch 0; the report
            // then renders from an empty OrdenesRPT table.
            if (dtInforme.Rows.Count > 0) idSucursal = (int)dtInforme.Rows[0]["IdSucursal"];
            SucursalService sucSvc = new SucursalService(this.SessionID, this.Connection, this.Transaction);
            SucursalInfo Suc = sucSvc.GetDetailFromCache(idSucursal);

            //Se busca la empresa
            EmpresaService empSvc = new EmpresaService(this.SessionID, this.Connection, this.Transaction);
            EmpresaInfo Emp = empSvc.GetDetailFromCache(Suc.SucursalBase.IdCompany);
            LocalReport r = new LocalReport();
            // Lets the loaded definition reference images that live outside the report itself.
            r.EnableExternalImages = true;

            //Se carga el formato
            FormatoService fSvc = new FormatoService(this.SessionID, this.Connection, this.Transaction);
            FormatoInfo Formato = fSvc.GetDetailFromCache(Emp.IdFormatoOrden);

            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
            // The format file's bytes are read as UTF-8 text and fed through a StringReader to
            // LoadReportDefinition.
            string stream = enc.GetString(Formato.Archivo.Content);

            //Se prepara y carga el reporte
            var sr = new StringReader(stream);
            r.LoadReportDefinition(sr);

            // This table gets its single row only when the company has a logo; without one it
            // stays empty, so the company and branch names do not reach the report either.
            InformesDS.SystemInfoDataTable sysInfo = new InformesDS.SystemInfoDataTable();

            //Se prepara la imagen de la empresa (membrete)
            if (Emp.EmpresaBase.Logo.ID != Guid.Empty)
            {
                FileService fileSvc = new FileService(this.SessionID, this.Connection, this.Transaction);
                InformesDS.SystemInfoRow infoRow = sysInfo.NewSystemInfoRow();
                infoRow.Empresa = Emp.EmpresaBase.Nombre;
                infoRow.Sucursal = Suc.SucursalBase.Nombre;
                infoRow.Logo = fileSvc.GetContent(Emp.EmpresaBase.Logo.ID);

                sysInfo.AddSystemInfoRow(infoRow);
            }

            //Be prepara el detalle del reporte en un datatable
            r.DataSources.Add(new ReportDataSource("SystemInfo", sysInfo));
            // The names 'SystemInfo' and 'OrdenesRPT' must match the dataset names declared in the
            // loaded definition for the report to bind its data.
            r.DataSources.Add(new ReportDataSource("OrdenesRPT", dtInforme));

            List<ReportParameter> RP_ = new List<ReportParameter>();
            RP_.Add(new ReportParameter("IdOrdenTit", IdOrden));
            r.SetParameters(RP_);
            r.Refresh();

            //Se prepara la respuesta
            string mimeType;
            string encoding;
            string extension;
            // Render's warnings, MIME type, encoding, extension and stream ids are received but
            // not used; only the bytes are returned.
            Warning[] warning = null;
            string[] streamids;

            // Letter-size page, 8.5 by 11 inches, with half-inch margins on every side.
            string deviceInfo = "<DeviceInfo>" +
                "  <OutputFormat>PDF</OutputFormat>" +
                "  <PageWidth>8.5in</PageWidth>" +
                "  <PageHeight>11in</PageHeight>" +
                "  <MarginTop>0.5in</MarginTop>" +
                "  <MarginLeft>0.5in</MarginLeft>" +
                "  <MarginRight>0.5in</MarginRight>" +
                "  <MarginBottom>0.5in</MarginBottom>" +
            "</DeviceInfo>";

            byte[] bytes = r.Render("PDF", deviceInfo, out mimeType, out encoding, out extension, out streamids, out warning);

            return bytes;
        }

        #endregion

        #region Requisiciones

        /// <summary>
        /// Lists requisition lines pending for a purchasing central between two dates through
        /// fxRequisicionesPendientesList, mapping the rows into OrdenRequisicionDetail. Only lines
        /// with a positive IdArticulo get their UnidadMedida resolved from cache; service lines
        /// keep it unset.
        /// </summary>
        public List<OrdenRequisicionDetail> RequisicionesPendientesList(int IdCentral, DateTime FechaIni, DateTime FechaFin)
        {
            List <OrdenRequisicionDetail> rslt = new List<OrdenRequisicionDetail>();

            try
            {
                System.Data.DataTable Req = new System.Data.DataTable();
                FunctionSQL fx = new FunctionSQL("Purchasing", "fxRequisicionesPendientesList", Connection, Transaction);
                fx.Parameters.Add("@IdCentral", System.Data.DbType.Int32).Value = IdCentral;
                fx.Parameters.Add("@FechaIni", System.Data.DbType.DateTime).Value = FechaIni;
                fx.Parameters.Add("@FechaFin", System.Data.DbType.DateTime).Value = FechaFin;

                fx.Fill(Req);
                
                rslt = DataTableUtils.ToList<OrdenRequisicionDetail>(Req);

                UnidadMedidaService UMSvc = new UnidadMedidaService(this.SessionID, this.Connection, this.Transaction);
                // FindAll copies the matching lines into a new list, but the objects are shared,
                // so setting UnidadMedida on them updates the items in rslt.
                rslt.FindAll(art => art.IdArticulo > 0).ForEach(req =>
                {
                    UMSvc = new UnidadMedidaService(this.SessionID, this.Connection, this.Transaction);
                    req.UnidadMedida = UMSvc.GetDetailFromCache(req.IdUnidadMedida);
                }
                );
            }
            catch (Exception Exp)
            {
                // The original exception's text is appended to the message instead of being kept
                // as an inner exception.
                throw new BusinessException("Error al cargar la informacion" + Exp);
            }

            return rslt;
        }
        #endregion

        #region Requisiciones

        /// <summary>
        /// Runs OrdenRequisicionesRel for the order; ApplyActivity calls it after reserving budget.
        /// FechaSys is passed as a short date string, so its time part is dropped.
        /// </summary>
        public void MarcarRequisiciones(string IdOrden, DateTime FechaSys)
        {
            StoredProcedure spMarca = new StoredProcedure("Purchasing", "OrdenRequisicionesRel", Connection, Transaction);
            spMarca.Parameters.Add("@IdOrden", System.Data.DbType.String).Value = IdOrden;
            spMarca.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = FechaSys.ToShortDateString();
            spMarca.Execute();
        }

        /// <summary>
        /// Counterpart of MarcarRequisiciones, called from CancelActivity; here FechaSys is passed
        /// as a full DateTime.
        /// </summary>
        public void DesmarcarRequisiciones(string IdOrden, DateTime FechaSys)
        {
            StoredProcedure spMarca = new StoredProcedure("Purchasing", "OrdenRequisicionesRelCNL", Connection, Transaction);
            spMarca.Parameters.Add("@IdOrden", System.Data.DbType.String).Value = IdOrden;
            spMarca.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = FechaSys;
            spMarca.Execute();
        }
        #endregion

        #region Comprobantes fiscales y Anticipos
        /// <summary>
        /// Looks up the fiscal voucher linked to an order through fxGetOrdenComprobanteRel and
        /// loads it in full. When the scalar comes back empty the method returns a new, empty
        /// ComprobanteFiscalInfo rather than null, so callers must test its contents.
        /// </summary>
        public ComprobanteFiscalInfo GetComprobanteRelacionado(string IdOrden)
        {
            try
            {
                ComprobanteFiscalInfo Comprobante = new ComprobanteFiscalInfo();
                FunctionSQL fSvc = new FunctionSQL(
                    "[Purchasing]",
                    "fxGetOrdenComprobanteRel",
                    Connection,
                    Transaction);

                fSvc.Parameters.Add("@IdOrden", System.Data.DbType.String).Value = IdOrden;
                string IdComprobante = fSvc.GetScalar().ToString();

                if (IdComprobante != null && IdComprobante != "")
                {
                    ComprobanteFiscalService cfSvc = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
                    Comprobante = cfSvc.GetDetail(IdComprobante);
                }

                return Comprobante;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la relacion de esta orden con algun comprobante fiscal: " + IdOrden, ex);
            }
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Passes fixed names to DocumentService; the 'Purchasing' schema and 'IdOrdenTit' name
        /// also appear in the procedures and functions called in this class. The connection and
        /// transaction are stored so every helper and service created later reuses them.
        /// </summary>
        public OrdenService(Guid sessionID, IDbConnection connection, IDbTransaction transaction): base(
            "Purchasing",
            "OrdenesTit",
            "OrdenesDet", 
            "PURCHASING_ORDER",
            "IdOrdenTit", 
            sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// The shorter constructors chain down with a null transaction, then a null connection; the
        /// internal one also uses Guid.Empty as the session.
        /// </summary>
        public OrdenService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        public OrdenService(Guid sessionID) : this(sessionID, null)
        {
        }

        internal OrdenService(): this(Guid.Empty)
        {
        }

        #endregion

        #region OrdenInfo

        /// <summary>
        /// Create an OrdenInfo instance
        /// </summary>
        public override OrdenInfo Create()
        {
            return new OrdenInfo();
        }

        /// <summary>
        /// Gets an OrdenInfo
        /// </summary>
        /// <param name="documentId">Orden identifier</param>
        /// <returns>Orden instance</returns>
        public override OrdenInfo GetDetail(string documentId)
        {
            // The header columns are read from DocInfo after base.GetDetail returns; each cast
            // needs the column to hold exactly that type, so a DBNull in a value-typed column
            // throws InvalidCastException.
            OrdenInfo document = base.GetDetail(documentId);
            document.FechaAfectacion = (DateTimeOffset)this.DocInfo["FechaAfectacion"];
            document.IdDepartamento = (int)this.DocInfo["IdDepartamento"];
            document.IdProveedor = (int)this.DocInfo["IdProveedor"];
            document.IdCentroRecepcion = (int)this.DocInfo["IdCentroRecepcion"];
            document.IdCentralCompras = (int)this.DocInfo["IdCentralCompras"];
            document.FechaEntrega = (DateTimeOffset)this.DocInfo["FechaEntrega"];
            document.IdDocumentoRef = this.DocInfo["IdDocumentoRef"].ToString();
            document.FechaDocumentoRef = (DateTime)this.DocInfo["FechaDocumentoRef"];
            document.IdAnticipo = this.DocInfo["IdAnticipo"].ToString();
            document.FechaAnticipo = (DateTime)this.DocInfo["FechaAnticipo"];
            document.IdRecepcionSinOC = this.DocInfo["IdRecepcionSinOC"].ToString();
            document.FechaRecepcionSinOC = (DateTime)this.DocInfo["FechaRecepcionSinOC"];
            document.IdDivisa = (int)this.DocInfo["IdDivisa"];
            document.TipoCambio = (decimal)this.DocInfo["TipoCambio"];
            document.Flete = (decimal)this.DocInfo["Flete"];
            document.Observaciones = this.DocInfo["Observaciones"].ToString();
            ProveedorService provSvc = new ProveedorService(this.SessionID, this.Connection, this.Transaction);
            // The supplier is looked up only when IdProveedor is positive, with document.Proveedor
            // passed in to receive it.
            if (document.IdProveedor > 0)
                provSvc.GetDetail(document.IdProveedor, document.Proveedor, false);
            // Matches taxes against the lines document.Details holds at this point, so it has to
            // run after the lines are in place.
            this.LoadImpuestosDetail(document);
            return document;
        }

        /// <summary>
        /// Update an OrdenInfo
        /// </summary>
        /// <param name="orden">Orden instance</param>
        /// <returns>Orden new instance</returns>
        public override OrdenInfo Update(OrdenInfo orden)
        {
            // These header-specific parameters are added to SPUpdate before base.Update is called,
            // so they are in place when the base class uses it.
            this.SPUpdate.Parameters.Add("@FechaAfectacion", System.Data.DbType.DateTimeOffset).Value = orden.FechaAfectacion;
            this.SPUpdate.Parameters.Add("@IdDepartamento", System.Data.DbType.Int32).Value = orden.IdDepartamento;
            this.SPUpdate.Parameters.Add("@IdProveedor", System.Data.DbType.Int32).Value = orden.IdProveedor;
            this.SPUpdate.Parameters.Add("@IdCentroRecepcion", System.Data.DbType.Int32).Value = orden.IdCentroRecepcion;
            this.SPUpdate.Parameters.Add("@IdCentralCompras", System.Data.DbType.Int32).Value = orden.IdCentralCompras;
            this.SPUpdate.Parameters.Add("@FechaEntrega", System.Data.DbType.DateTimeOffset).Value = orden.FechaEntrega;
            this.SPUpdate.Parameters.Add("@IdDocumentoRef", System.Data.DbType.String).Value = orden.IdDocumentoRef;
            this.SPUpdate.Parameters.Add("@FechaDocumentoRef", System.Data.DbType.DateTime).Value = orden.FechaDocumentoRef;
            this.SPUpdate.Parameters.Add("@IdAnticipo", System.Data.DbType.String).Value = orden.IdAnticipo;
            this.SPUpdate.Parameters.Add("@FechaAnticipo", System.Data.DbType.DateTime).Value = orden.FechaAnticipo;
            this.SPUpdate.Parameters.Add("@IdRecepcionSinOC", System.Data.DbType.String).Value = orden.IdRecepcionSinOC;
            this.SPUpdate.Parameters.Add("@FechaRecepcionSinOC", System.Data.DbType.DateTime).Value = orden.FechaRecepcionSinOC;
            this.SPUpdate.Parameters.Add("@IdDivisa", System.Data.DbType.Int32).Value = orden.IdDivisa;
            this.SPUpdate.Parameters.Add("@TipoCambio", System.Data.DbType.Decimal).Value = orden.TipoCambio;
            this.SPUpdate.Parameters.Add("@Subtotal", System.Data.DbType.Decimal).Value = orden.Subtotal;
            this.SPUpdate.Parameters.Add("@ImpuestosTrasladados", System.Data.DbType.Decimal).Value = orden.ImpuestosTrasladados;
            this.SPUpdate.Parameters.Add("@ImpuestosRetenidos", System.Data.DbType.Decimal).Value = orden.ImpuestosRetenidos;
            this.SPUpdate.Parameters.Add("@Descuentos", System.Data.DbType.Decimal).Value = orden.Descuentos;
            this.SPUpdate.Parameters.Add("@Flete", System.Data.DbType.Decimal).Value = orden.Flete;
            this.SPUpdate.Parameters.Add("@Total", System.Data.DbType.Decimal).Value = orden.Total;
            this.SPUpdate.Parameters.Add("@Observaciones", System.Data.DbType.String).Value = orden.Observaciones;
            OrdenInfo newDocument = base.Update(orden);
            // Summary taxes are saved against newDocument, so they take the identity and FechaSys
            // returned by the base update rather than those on the incoming order.
            this.SaveImpuestos(newDocument, orden.Impuestos);
            return newDocument;
        }

        #endregion

        #region OrdenDetail

        /// <summary>
        /// Create an OrdenDetail instance
        /// </summary>
        public override OrdenDetail CreateDetail()
        {
            return new OrdenDetail();
        }

        /// <summary>
        /// Update an OrdenDetail instance
        /// </summary>
        /// <param name="docDetail">OrdenDetail instance</param>
        protected override void UpdateDetail(OrdenInfo document, OrdenDetail docDetail)
        {
            // Writes one line through OrdenesDetUPD and then its taxes. @ID is input-output: the
            // line's current ID goes in, and whatever ID the procedure leaves there after Execute
            // keys the line's tax rows in SaveImpuestosDetail.
            StoredProcedure spUPD = new StoredProcedure("Purchasing", "OrdenesDetUPD", this.Connection, this.Transaction);
            spUPD.Parameters.Add("@ID", System.Data.DbType.Int32, System.Data.ParameterDirection.InputOutput).Value = docDetail.ID;
            spUPD.Parameters.Add("@IdOrdenTit", System.Data.DbType.String).Value = document.Identity;
            spUPD.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
            spUPD.Parameters.Add("@IdArticulo", System.Data.DbType.Int32).Value = docDetail.IdArticulo;
            spUPD.Parameters.Add("@IdServicio", System.Data.DbType.Int32).Value = docDetail.IdServicio;
            spUPD.Parameters.Add("@IdRequisicion", System.Data.DbType.String).Value = docDetail.IdRequisicion;
            // FechaRequisicion is sent as a short date string, dropping its time part.
            spUPD.Parameters.Add("@FechaRequisicion", System.Data.DbType.DateTime).Value = docDetail.FechaRequisicion.ToShortDateString();
            spUPD.Parameters.Add("@Cantidad", System.Data.DbType.Decimal).Value = docDetail.Cantidad;
            spUPD.Parameters.Add("@IdUnidadMedida", System.Data.DbType.Int32).Value = docDetail.IdUnidadMedida;
            spUPD.Parameters.Add("@CostoUnitario", System.Data.DbType.Decimal).Value = docDetail.CostoUnitario;
            spUPD.Parameters.Add("@IdDepartamento", System.Data.DbType.Int32).Value = docDetail.IdDepartamento;
            spUPD.Parameters.Add("@IdCentroCosto", System.Data.DbType.Int32).Value = docDetail.IdCentroCosto;
            // Trimmed, so a budget id of only spaces is sent as an empty string, the same case the
            // budget grouping skips.
            spUPD.Parameters.Add("@IdPresupuesto", System.Data.DbType.String).Value = docDetail.IdPresupuesto.Trim();
            spUPD.Parameters.Add("@IdCategoriaPresupuestal", System.Data.DbType.Int32).Value = docDetail.IdCategoriaPresupuestal;
            // The five discount percentages and five amounts use the same names ParseDescuento
            // reads back, so renaming one side breaks the other.
            spUPD.Parameters.Add("@PorcDescuento1", System.Data.DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento1;
            spUPD.Parameters.Add("@PorcDescuento2", System.Data.DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento2;
            spUPD.Parameters.Add("@PorcDescuento3", System.Data.DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento3;
            spUPD.Parameters.Add("@PorcDescuento4", System.Data.DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento4;
            spUPD.Parameters.Add("@PorcDescuento5", System.Data.DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento5;
            spUPD.Parameters.Add("@MontoDesc1", System.Data.DbType.Decimal).Value = docDetail.Descuentos.Descuento1;
            spUPD.Parameters.Add("@MontoDesc2", System.Data.DbType.Decimal).Value = docDetail.Descuentos.Descuento2;
            spUPD.Parameters.Add("@MontoDesc3", System.Data.DbType.Decimal).Value = docDetail.Descuentos.Descuento3;
            spUPD.Parameters.Add("@MontoDesc4", System.Data.DbType.Decimal).Value = docDetail.Descuentos.Descuento4;
            spUPD.Parameters.Add("@MontoDesc5", System.Data.DbType.Decimal).Value = docDetail.Descuentos.Descuento5;
            spUPD.Execute();

            // Read after Execute; the int cast requires the procedure to leave a non-null integer
            // in @ID.
            int idDetail = (int)spUPD.Parameters["@ID"].Value;
            this.SaveImpuestosDetail(document, idDetail, docDetail.Impuestos);
        }

        /// <summary>
        /// Replaces the lines the base mapping produced with typed ones. The detail DataTable is
        /// serialized by Json.NET into an array of row objects keyed by column name, and each row
        /// becomes an article line (positive IdArticulo), else a service line (positive
        /// IdServicio); rows with neither are dropped.
        /// </summary>
        protected override void MapDetails(OrdenInfo document, System.Data.DataTable details)
        {
            base.MapDetails(document, details);

            // One unit-of-measure service is reused for every article row.
            var UnidadesSvc = new UnidadMedidaService(this.SessionID, this.Connection, this.Transaction);

            //-> se lee el documento de detalles para obtener la colección de recepcionesDetail
            document.Details.Clear();
            string detailsJson = JsonConvert.SerializeObject(details);

            JArray jsonDetalle = JArray.Parse(detailsJson);

            // Position counter assigned to _clientID, starting at 1; it advances for every row,
            // skipped ones included. Example: rows article, neither, service get _clientID 1 and
            // 3.
            int ctr = 0;

            foreach (JObject jsonItem in jsonDetalle)
            {
                ctr++;
                if (jsonItem["IdArticulo"] != null && (int)jsonItem["IdArticulo"] > 0)
                {
                    OrdenDetailArticulo RecepcionDetalle = jsonItem.ToObject<OrdenDetailArticulo>();
                    ArticuloService artSvc = new ArticuloService(this.SessionID, this.Connection, this.Transaction);
                    RecepcionDetalle.Articulo = artSvc.GetDetailFromCache(RecepcionDetalle.IdArticulo);
                    // Only article lines get a unit of measure; service lines get their Servicio
                    // and discounts but no UnidadMedida.
                    RecepcionDetalle.UnidadMedida = UnidadesSvc.GetDetailFromCache(RecepcionDetalle.IdUnidadMedida);
                    RecepcionDetalle.Descuentos = ParseDescuento(jsonItem);
                    RecepcionDetalle._clientID = ctr;
                    document.Details.Add(RecepcionDetalle);
                }
                else if (jsonItem["IdServicio"] != null && (int)jsonItem["IdServicio"] > 0)
                {
                    OrdenDetailServicio RecepcionDetalle = jsonItem.ToObject<OrdenDetailServicio>();
                    ServicioService srvSvc = new ServicioService(this.SessionID, this.Connection, this.Transaction);
                    RecepcionDetalle.Servicio = srvSvc.GetDetailFromCache(RecepcionDetalle.IdServicio);
                    RecepcionDetalle.Descuentos = ParseDescuento(jsonItem);
                    RecepcionDetalle._clientID = ctr;
                    document.Details.Add(RecepcionDetalle);
                }
            }
        }

        /// <summary>
        /// Rebuilds the discount block from the row's PorcDescuento1-5 and MontoDesc1-5 fields, the
        /// counterparts of the parameters written in UpdateDetail. Each field must be present and
        /// convertible to decimal, or the conversion throws.
        /// </summary>
        private DescuentosInfo ParseDescuento(JObject jsonItem)
        {
            DescuentosInfo descuentos = new DescuentosInfo();
            descuentos.PorcentajeDescuento1 = (decimal)jsonItem["PorcDescuento1"];
            descuentos.PorcentajeDescuento2 = (decimal)jsonItem["PorcDescuento2"];
            descuentos.PorcentajeDescuento3 = (decimal)jsonItem["PorcDescuento3"];
            descuentos.PorcentajeDescuento4 = (decimal)jsonItem["PorcDescuento4"];
            descuentos.PorcentajeDescuento5 = (decimal)jsonItem["PorcDescuento5"];
            descuentos.Descuento1 = (decimal)jsonItem["MontoDesc1"];
            descuentos.Descuento2 = (decimal)jsonItem["MontoDesc2"];
            descuentos.Descuento3 = (decimal)jsonItem["MontoDesc3"];
            descuentos.Descuento4 = (decimal)jsonItem["MontoDesc4"];
            descuentos.Descuento5 = (decimal)jsonItem["MontoDesc5"];
            return descuentos;
        }

        /// <summary>
        /// Apply activities for given document
        /// </summary>
        /// <param name="document">Document instance</param>
        /// <param name="docType">DocumentType instance</param>
        /// <param name="activity">Activity instance</param>
        protected override void ApplyActivity(OrdenInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            // Only the 'BUDGET' tag does work; any other tag is ignored. Budget is reserved before
            // requisitions are marked, so if the reservation throws, the requisitions stay
            // unmarked.
            switch (activity.Tag)
            {
                case "BUDGET":
                    //Se apartan los gastos en los presupuestos
                    this.ApartarPresupuesto(document);

                    //Se marcan las requisiciones para que ya no aparezcan en lista y así no se repitan en otra recepcion
                    this.MarcarRequisiciones(document.Identity, document.FechaSys);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Cancel activities for given document
        /// </summary>
        /// <param name="document">Document instance</param>
        /// <param name="docType">DocumentType instance</param>
        /// <param name="activity">Activity instance</param>
        protected override void CancelActivity(OrdenInfo document, DocumentTypeInfo docType, Activity activity)
        {
            // Mirror of ApplyActivity for 'BUDGET'. The cancellation guards in
            // ApartarPresupuestoCNL run first, so a rejected cancellation leaves the requisitions
            // marked.
            switch (activity.Tag)
            {
                case "BUDGET":
                    //Se cancela el apartado de los gastos en los presupuestos
                    this.ApartarPresupuestoCNL(document);

                    //Se desmarcan las requisiciones para que vuelvan a aparecer en lista
                    this.DesmarcarRequisiciones(document.Identity, document.FechaSys);
                    break;
                default: break;
            }
        }

        #endregion

        #region Impuestos

        private void SaveImpuestosDetail(OrdenInfo document, int idDetail, List<ImpuestoDetailInfo> impuestos)
        {
            try
            {
				impuestos.ForEach(i =>
				{
					StoredProcedure sp = new StoredProcedure("purchasing", "OrdenesImpuestosDetUPD", this.Connection, this.Transaction);
					sp.Parameters.Add("@ID", System.Data.DbType.Int32, System.Data.ParameterDirection.InputOutput).Value = 0;
					sp.Parameters.Add("@IdOrdenDet", System.Data.DbType.Int32).Value = idDetail;
					sp.Parameters.Add("@IdOrden", System.Data.DbType.String).Value = document.Identity;
					sp.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
					sp.Parameters.Add("@IdImpuesto", System.Data.DbType.Int32).Value = i.Impuesto.Identity;
					sp.Parameters.Add("@Base", System.Data.DbType.Decimal).Value = i.Base;
					sp.Parameters.Add("@TipoFactor", System.Data.DbType.String).Value = i.TipoFactor;
					sp.Parameters.Add("@TasaOCuota", System.Data.DbType.String).Value = i.TasaOCuota;
					sp.Parameters.Add("@Importe", System.Data.DbType.Decimal).Value = i.Importe;
					sp.Parameters.Add("@TipoAplicacion", System.Data.DbType.String).Value = i.TipoAplicacion;
					sp.Execute();
				});
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al guardar los impuestos de la partida de orden. " + document.Identity, ex);
            }
        }

        private void LoadImpuestosDetail(OrdenInfo document)
        {
            try
            {
                Miratix.Data.FunctionSQL fSvc = new Miratix.Data.FunctionSQL("purchasing", "fxOrdenesImpuestosDetail", this.Connection, this.Transaction);
                fSvc.Parameters.Add("@IdOrden", System.Data.DbType.String).Value = document.Identity;
                fSvc.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
                System.Data.DataTable dt = fSvc.GetTable();
                var Impuestos = DataTableUtils.ToList<ImpuestoDetailInfo>(dt);
                Impuestos.ForEach(i =>
                {
                    ImpuestoService sImp = new ImpuestoService(this.SessionID, this.Connection, this.Transaction);
                    i.Impuesto = sImp.GetDetailFromCache(i.IdImpuesto);
                });
                document.Details.ForEach(detail =>
                {
                    detail.Impuestos = Impuestos.FindAll(i => i.IdDetail == detail.ID);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el detalle de impuestos de la orden: " + document.Identity, ex);
            }
        }

        private void SaveImpuestos(OrdenInfo document, List<ImpuestoResumenInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure sp = new StoredProcedure("purchasing", "OrdenesImpuestosUPD", this.Connection, this.Transaction);
                    sp.Parameters.Add("@ID", System.Data.DbType.Int32, System.Data.ParameterDirection.InputOutput).Value = 0;
                    sp.Parameters.Add("@IdOrden", System.Data.DbType.String).Value = document.Identity;
                    sp.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
                    sp.Parameters.Add("@IdImpuesto", System.Data.DbType.Int32).Value = i.Impuesto.Identity;
                    sp.Parameters.Add("@Importe", System.Data.DbType.Decimal).Value = i.Importe;
                    sp.Parameters.Add("@TipoAplicacion", System.Data.DbType.String).Value = i.TipoAplicacion;
                    sp.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el resumen de impuestos de la orden: " + document.Identity, ex);
            }
        }

        #endregion
    }
}
