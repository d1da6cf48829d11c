/*
 * Handles purchase credit notes, whose rows credit accounts payable and are split across budget
 * categories, with a tax summary saved alongside. DetailNew and DetailCatPresNew build fresh rows
 * for a supplier. GetDetail and MapDetails load a saved note with its fiscal receipt, supplier,
 * category rows and their budgets. Update and UpdateDetail save the header, then the rows, then
 * the category rows, so each child gets its parent's id; the first save also claims the fiscal
 * receipt for the note. The APPLY activity checks the total against the receipt, credits each
 * payable's statement and records negative budget use, and cancelling reverses both. All work runs
 * on the connection and transaction given to the constructor.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Miratix.Business.Contabilidad;
using Miratix.Business.Tesoreria;
using Miratix.Business.Inventario;

using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

using Miratix.Data;

namespace Miratix.Business.Compras
{
    public class NotaService : DocumentService<NotaInfo, NotaDetail>
    {
        /// <summary>
        /// Builds unsaved detail rows for a supplier from fxNotasDet_New, then fills each row's
        /// budget categories from its account payable. Any failure, including a BusinessException
        /// raised by DetailCatPresNew, is wrapped again with the inner exception kept.
        /// </summary>
        public List<NotaDetail> DetailNew(int idProveedor)
        {
            List<NotaDetail> list = new List<NotaDetail>();

            try
            {
                FunctionSQL sp = new FunctionSQL("Purchasing", "fxNotasDet_New", this.Connection, this.Transaction);

                sp.Parameters.Add("@idProveedor", DbType.Int32).Value = idProveedor;

                DataTable dt = new DataTable();

                sp.Fill(dt);

                list = DataTableUtils.ToList<NotaDetail>(dt);

                foreach (NotaDetail info in list)
                    info.CategoriasPresupuestales = DetailCatPresNew(info.IdCuentaPorPagar);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar nuevo detalle de nota.", ex);
            }

            return list;
        }

        /// <summary>
        /// Proposes category rows for one account payable when the detail row is not yet saved;
        /// rows that are already saved get theirs from DetailCatPres instead.
        /// </summary>
        public List<NotaDetailCategoriaPresupuestal> DetailCatPresNew(string idCuentaPorPagar)
        {
            List<NotaDetailCategoriaPresupuestal> list = new List<NotaDetailCategoriaPresupuestal>();

            try
            {
                FunctionSQL sp = new FunctionSQL("Purchasing", "fxNotasDetCatPres_New", this.Connection, this.Transaction);

                sp.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = idCuentaPorPagar;

                DataTable dt = new DataTable();

                sp.Fill(dt);

                list = DataTableUtils.ToList<NotaDetailCategoriaPresupuestal>(dt);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar nuevo detalle de nota.", ex);
            }

            return list;
        }

        /// <summary>
        /// Reads the saved category rows of one detail, keyed by the detail's database ID together
        /// with the note identity and the account payable. MapDetails calls it for every loaded
        /// row.
        /// </summary>
        private List<NotaDetailCategoriaPresupuestal> DetailCatPres(int idNotaDet, string idNota, string idCuentaPorPagar)
        {
            List<NotaDetailCategoriaPresupuestal> list = new List<NotaDetailCategoriaPresupuestal>();

            try
            {
                FunctionSQL fx = new FunctionSQL("Purchasing", "fxNotasDetCatPres", this.Connection, this.Transaction);

                fx.Parameters.Add("@IdNotaDet", DbType.Int32).Value = idNotaDet;
                fx.Parameters.Add("@IdNota", DbType.String).Value = idNota;
                fx.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = idCuentaPorPagar;

                DataTable dt = new DataTable();

                fx.Fill(dt);

                list = DataTableUtils.ToList<NotaDetailCategoriaPresupuestal>(dt);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener categorias presupuestales del detalle.", ex);
            }

            return list;
        }

        /// <summary>
        /// Saves one category row under its parent detail. idNotaDet must be the ID returned by
        /// NotasDetUPD for that detail, which is why UpdateDetail calls this only after executing
        /// the detail procedure.
        /// </summary>
        private void UpdateDetailCatPres(NotaInfo document, NotaDetail docDetail, NotaDetailCategoriaPresupuestal docDetailCatPres, int idNotaDet)
        {
            StoredProcedure sp = new StoredProcedure("Purchasing", "NotasDetCatPresUPD", this.Connection, this.Transaction);

            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetailCatPres.ID;
            sp.Parameters.Add("@IdNotaDet", DbType.Int32).Value = idNotaDet;
            sp.Parameters.Add("@IdNota", DbType.String).Value = document.Identity;
            sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            sp.Parameters.Add("@IdPresupuesto", DbType.String).Value = docDetailCatPres.IdPresupuesto;
            sp.Parameters.Add("@IdCategoriaPresupuestal", DbType.Int32).Value = docDetailCatPres.IdCategoriaPresupuestal;
            sp.Parameters.Add("@Importe", DbType.Decimal).Value = docDetailCatPres.Importe;

            sp.Execute();
        }

        public void MarcarComprobante(string idNota, string idComprobante)
        {
            string nota = string.Empty;

            FunctionSQL fx = new FunctionSQL("Purchasing", "fxComprobanteReferenciaSEL", Connection, Transaction);

            fx.Parameters.Add("@IdComprobante", DbType.String).Value = idComprobante;

            nota = fx.GetScalar().ToString();

            if (nota.Trim() != string.Empty)
                throw new BusinessException("El comprobante fiscal asociado a esta recepción ya se ha asociado al documento[" + nota + "]");
            try
            {
                StoredProcedure sp = new StoredProcedure("Purchasing", "RecepcionComprobante", Connection, Transaction);

                sp.Parameters.Add("@IdRecepcion", DbType.String).Value = idNota;
                sp.Parameters.Add("@IdComprobante", DbType.String).Value = idComprobante;

                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al marcar los comprobantes", ex);
            }
        }

        public NotaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Purchasing", "Notas", "NotasDet", "PURCHASING_NOTA", "IdNota", sessionID)
        {
            // Every nested service and procedure below gets this connection and transaction, so a
            // note's save, apply and cancel share them.
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public NotaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        public NotaService(Guid sessionID)
            : this(sessionID, null)
        { }

        internal NotaService()
            : this(Guid.Empty)
        { }

        public override NotaInfo Create()
        {
            return new NotaInfo();
        }

        public override NotaInfo GetDetail(string documentId)
        {
            NotaInfo nota = base.GetDetail(documentId);

            // The casts unbox, so a DBNull in these columns throws. IdComprobante goes through
            // ToString, so a DBNull id becomes an empty string, and that is what gets passed to
            // ComprobanteFiscalService.GetDetail.
            nota.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            nota.IdProveedor = (int)DocInfo["IdProveedor"];

			nota.IdComprobante = DocInfo["IdComprobante"].ToString();
            nota.FechaComprobante = (DateTime)DocInfo["FechaComprobante"];

            nota.IdDivisa = (int)DocInfo["IdDivisa"];
            nota.TipoCambio = (decimal)DocInfo["TipoCambio"];

			nota.ImpuestosRetenidos = (decimal)DocInfo["ImpuestosRetenidos"];
			nota.ImpuestosTrasladados = (decimal)DocInfo["ImpuestosTrasladados"];

            ComprobanteFiscalService comprobanteService = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);

            // Update and ValidaNota both read nota.Comprobante, so a note passed to them needs
            // this receipt already loaded.
            nota.Comprobante = comprobanteService.GetDetail(nota.IdComprobante);

			ProveedorService proveedorService = new ProveedorService(this.SessionID, this.Connection, this.Transaction);

			nota.Proveedor = proveedorService.GetDetailFromCache(nota.IdProveedor);

			return nota;
        }

        public override NotaInfo Update(NotaInfo nota)
        {
			// The header fields and totals go onto SPUpdate before base.Update runs it. SubTotal
			// and Total are sent as the note carries them, and ApplyActivity later scales budget
			// amounts by their ratio.
			this.SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = nota.FechaAfectacion;
			this.SPUpdate.Parameters.Add("@IdProveedor", DbType.Int32).Value = nota.IdProveedor;

			this.SPUpdate.Parameters.Add("@IdComprobante", DbType.String).Value = nota.IdComprobante;
			this.SPUpdate.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = nota.FechaComprobante;

			this.SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = nota.SubTotal;
			this.SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = nota.ImpuestosTrasladados;
			this.SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = nota.ImpuestosRetenidos;
			this.SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = nota.Total;

            this.SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = nota.IdDivisa;
            this.SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = nota.TipoCambio;

            // Identity is captured before saving. An empty value marks the note's first save, and
            // only then is the fiscal receipt claimed, using the identity the note carries after
            // base.Update.
            string id = nota.Identity;

            NotaInfo i = base.Update(nota);

            if (id == string.Empty)
                MarcarComprobante(nota.Identity, nota.IdComprobante);

            // Each retention and each transfer of every receipt concept becomes one summary entry
            // appended to nota.Impuestos, with no grouping, so two concepts with the same tax give
            // two entries. The receipt tax's TipoFactor becomes the entry's TipoAplicacion.
            foreach (ComprobanteFiscalDetail detail in nota.Comprobante.Details)
            {
                foreach(Contabilidad.ComprobanteFiscal.RetencionConceptoInfo retencion in detail.Impuestos.Retenciones)
                {
                    ImpuestoResumenInfo ir = new ImpuestoResumenInfo();

                    ir.IdImpuesto = retencion.IdImpuesto;
                    ir.Importe = retencion.Importe;
                    ir.TipoAplicacion = retencion.TipoFactor;

                    nota.Impuestos.Add(ir);
                }

                foreach (Contabilidad.ComprobanteFiscal.TrasladoConceptoInfo traslado in detail.Impuestos.Traslados)
                {
                    ImpuestoResumenInfo ir = new ImpuestoResumenInfo();

                    ir.IdImpuesto = traslado.IdImpuesto;
                    ir.Importe = traslado.Importe;
                    ir.TipoAplicacion = traslado.TipoFactor;

                    nota.Impuestos.Add(ir);
                }
            }

            // The summary is saved against the note returned by base.Update, so it uses that
            // object's identity and FechaSys.
            this.SaveImpuestos(i, nota.Impuestos);

            return i;
        }

        public override NotaDetail CreateDetail()
        {
            return new NotaDetail();
        }

        protected override void UpdateDetail(NotaInfo document, NotaDetail docDetail)
        {
            StoredProcedure sp = new StoredProcedure("Purchasing", "NotasDetUPD", this.Connection, this.Transaction);

            // @ID is input-output, and its value is read back after Execute to serve as the parent
            // key for the category rows saved next. For example, if the procedure returns 57,
            // every category of this row is written with idNotaDet 57.
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            sp.Parameters.Add("@IdNota", DbType.String).Value = document.Identity;
            sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            sp.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = docDetail.IdCuentaPorPagar;
            sp.Parameters.Add("@FechaCuentaPorPagar", DbType.DateTime).Value = docDetail.FechaCuentaPorPagar;
            sp.Parameters.Add("@IdDocumentoRef", DbType.String).Value = docDetail.IdDocumentoRef;
            sp.Parameters.Add("@FechaDocumentoRef", DbType.DateTime).Value = docDetail.FechaDocumentoRef;
            sp.Parameters.Add("@OrigenDocumentoRef", DbType.String).Value = docDetail.OrigenDocumentoRef;
            sp.Parameters.Add("@Importe", DbType.Decimal).Value = docDetail.Importe;

            sp.Execute();

            int idNotaDet = (int)sp.Parameters["@ID"].Value;

            foreach (NotaDetailCategoriaPresupuestal notaCatPres in docDetail.CategoriasPresupuestales)
            {
                UpdateDetailCatPres(document, docDetail, notaCatPres, idNotaDet);
            }
        }

        protected override void MapDetails(NotaInfo document, DataTable details)
        {
            // After the base maps the rows, each detail gets its saved category rows. Each
            // category with a real budget id also gets its budget object, which ApplyActivity and
            // CancelActivity read for the department.
            base.MapDetails(document, details);

            foreach (NotaDetail det in document.Details)
            {
                det.CategoriasPresupuestales = DetailCatPres(det.ID, document.Identity, det.IdCuentaPorPagar);

                foreach (NotaDetailCategoriaPresupuestal catPre in det.CategoriasPresupuestales)
                {
                    PresupuestosInfo presupuesto = new PresupuestosInfo();
                    PresupuestosService ps = new PresupuestosService(this.SessionID, this.Connection, this.Transaction);

                    // Blank or "0" budget ids mean no budget. Presupuesto is left null for those
                    // rows, so apply and cancel skip them.
                    if (catPre.IdPresupuesto.Trim() != "" && catPre.IdPresupuesto.Trim() != "0")
                    {
                        presupuesto = ps.GetDetail(catPre.IdPresupuesto);
                        catPre.Presupuesto = presupuesto;
                    }
                }
            }
        }

        protected override void ApplyActivity(NotaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            // Only the APPLY activity does any work. ValidaNota runs first, so a total mismatch
            // throws before any statement credit or budget change is made.
            if (activity.Tag == "APPLY")
            {
                ValidaNota(document);

                //Guarda en el estado de cuenta el importe utilizando la operacion NOTA_CRED

                foreach (NotaDetail detail in document.Details)
                {
                    OperacionTipoInfo o = new OperacionTipoInfo();
                    OperacionTipoService os = new OperacionTipoService(this.SessionID, this.Connection, this.Transaction);

                    // o is handed to the operation-type service with the note's branch and the
                    // NOTA_CRED key, and its Identity then serves as the operation for the credit.
                    os.GetDetail(document.IdSucursal, "NOTA_CRED", o, false);

                    CuentaPorPagarInfo cxp = new CuentaPorPagarInfo();
                    CuentaPorPagarService cs = new CuentaPorPagarService(this.SessionID, this.Connection, this.Transaction);

                    // The account payable supplies the beneficiary and the references for the
                    // statement credit. The amount is the detail's Importe, dated now and tagged
                    // with the note identity and FechaSys, the same pair CancelActivity later
                    // passes to CancelarAbonoEstadoCuenta.
                    cxp = cs.GetDetail(detail.IdCuentaPorPagar);

                    cs.AbonoEstadoCuenta(System.DateTime.Now, o.Identity, detail.IdCuentaPorPagar, cxp.IdBeneficiario, cxp.ReferenciaAlf, cxp.ReferenciaNum, detail.Importe, document.Identity, document.FechaSys);

                    foreach (NotaDetailCategoriaPresupuestal notaCatPre in detail.CategoriasPresupuestales)
                    {
                        if (notaCatPre.IdPresupuesto.Trim() != "" && notaCatPre.IdPresupuesto.Trim() != "0")
                        {
                            DepartamentoInfo dep = new DepartamentoInfo();
                            DepartamentoService dps = new DepartamentoService(this.SessionID, this.Connection, this.Transaction);

                            // notaCatPre.Presupuesto is set in MapDetails, so this step expects a
                            // note loaded through GetDetail. Budget use is skipped when the
                            // department's TipoPresupuesto is "N" or when the category id is not
                            // positive.
                            dep = dps.GetDetailFromCache(notaCatPre.Presupuesto.IdDepartamento);

                            if (dep.TipoPresupuesto != "N")
                            {
                                PresupuestosService ps = new PresupuestosService(this.SessionID, this.Connection, this.Transaction);

                                // The budget gets a negative use equal to the category's Importe
                                // scaled by SubTotal/Total, which removes the tax share. For
                                // example, Importe 116 with SubTotal 100 and Total 116 gives -116
                                // × (100/116) = -100.
                                if (notaCatPre.IdCategoriaPresupuestal > 0)
                                    ps.Utilizar(notaCatPre.IdPresupuesto, notaCatPre.IdCategoriaPresupuestal, -1 * notaCatPre.Importe * (document.SubTotal / document.Total), document.Identity);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the base receipt of the note's fiscal receipt again by its identity and compares
        /// totals as exact decimals. For example, 1160.00 against 1160.01 throws.
        /// </summary>
        private void ValidaNota(NotaInfo nota)
        {
            ComprobanteFiscalInfo c = new ComprobanteFiscalInfo();
            ComprobanteFiscalService cs = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);

            c = cs.GetDetail(nota.Comprobante.ComprobanteBase.Identity);

            if (c.Total != nota.Total)
            {
                throw new BusinessException("La nota de crédito seleccionada y el monto capturado en la nota no corresponden");
            }
        }
        protected override void CancelActivity(NotaInfo document, DocumentTypeInfo docType, Activity activity)
        {
            // Cancellation reverses APPLY row by row with the same note identity and FechaSys. It
            // does not re-run ValidaNota.
            if (activity.Tag == "APPLY")
            {
                //Elimina el abono a estado de cuenta

                foreach (NotaDetail detail in document.Details)
                {
                    CuentaPorPagarInfo cxp = new CuentaPorPagarInfo();
                    CuentaPorPagarService cs = new CuentaPorPagarService(this.SessionID, this.Connection, this.Transaction);

                    cxp = cs.GetDetail(detail.IdCuentaPorPagar);

                    cs.CancelarAbonoEstadoCuenta(cxp, document.Identity, document.FechaSys);

                    // Like apply, this loop skips blank or "0" budget ids, whose Presupuesto is
                    // null. It reads Presupuesto for every other category row.
                    foreach (NotaDetailCategoriaPresupuestal notaCatPre in detail.CategoriasPresupuestales)
                    {
                        if (notaCatPre.IdPresupuesto.Trim() == "" || notaCatPre.IdPresupuesto.Trim() == "0") continue;
                        DepartamentoInfo dep = new DepartamentoInfo();
                        DepartamentoService dps = new DepartamentoService(this.SessionID, this.Connection, this.Transaction);

                        dep = dps.GetDetailFromCache(notaCatPre.Presupuesto.IdDepartamento);

                        if (dep.TipoPresupuesto != "N")
                        {
                            PresupuestosService ps = new PresupuestosService(this.SessionID, this.Connection, this.Transaction);

                            // This is the same amount as on apply with the sign flipped. Importe
                            // 116 with SubTotal 100 and Total 116 gives +100, which offsets the
                            // -100 recorded on apply.
                            if (notaCatPre.IdCategoriaPresupuestal > 0)
                                ps.Utilizar(notaCatPre.IdPresupuesto, notaCatPre.IdCategoriaPresupuestal, notaCatPre.Importe * (document.SubTotal / document.Total), document.Identity);
                        }
                    }
                }
            }
        }

        private void SaveImpuestos(NotaInfo document, List<ImpuestoResumenInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure sp = new StoredProcedure("Purchasing", "NotasImpuestosUPD", this.Connection, this.Transaction);

                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    sp.Parameters.Add("@IdNota", DbType.String).Value = document.Identity;
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    sp.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;

                    sp.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el resumen de impuestos de la Nota: " + document.Identity, ex);
            }
        }
    }
}
