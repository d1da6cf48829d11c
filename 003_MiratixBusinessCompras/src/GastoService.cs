/*
 * Manages expense documents stored in the Purchasing schema: it loads and saves the header, the
 * budget lines, the fiscal receipts and their taxes, and it runs the workflow activities that turn
 * an expense into payables, receivables and contrarecibos. ApplyActivity and CancelActivity are
 * the entry points. CONTRARECIBO creates a payable from the detail lines, charges the budget and
 * issues contrarecibos. COMPROBAR stores the receipts' totals, settles the difference against
 * ImporteGasto and issues contrarecibos for any new payable. The cancel branches for these two
 * tags undo their work through the *CNL methods and NoSetCPP. Every method passes this instance's
 * Connection and Transaction to each stored procedure, function and service it creates. Links to
 * generated documents are written by stored procedures and read back only by GetDetail, so the
 * activities reload the expense between steps.
 */
using System;
using System.Data;
using System.Linq;
using Miratix.Kernel.Business;
using System.Collections.Generic;
using Miratix.Kernel.Common;
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Business.RH;
using Miratix.Business.Tesoreria;
using Miratix.Business.Credito;
using Miratix.Kernel;

namespace Miratix.Business.Compras
{
    /// <summary>
    /// Specializes the generic document service for expenses (GastoInfo header, GastoDetail lines).
    /// The base is configured in the constructor with the Gastos and GastosDet tables and IdGasto
    /// as the key column, and its SPUpdate command is extended in Update.
    /// </summary>
    public class GastoService : DocumentService<GastoInfo, GastoDetail>
    {
        /// <summary>
        /// Builds the starting detail lines for a new expense from a budget: whatever rows
        /// fxGastoDetNew returns for idPresupuesto become GastoDetail objects. An empty result
        /// gives an empty list. Any failure, including mapping errors in ToList, is rethrown as a
        /// BusinessException that wraps the original.
        /// </summary>
        public List<GastoDetail> DetailNew(string idPresupuesto)
        {
            var detail = new List<GastoDetail>();
            try
            {
                var fx = new FunctionSQL("Purchasing", "fxGastoDetNew", Connection, Transaction);
                fx.Parameters.Add("@IdPresupuesto", DbType.String).Value = idPresupuesto;
                var detailTable = new DataTable();
                fx.Fill(detailTable);
                // The list created above is replaced here, so it only matters if Fill throws, and
                // in that case the catch rethrows anyway.
                detail = detailTable.ToList<GastoDetail>();
                return detail;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar nuevo detalle de gasto.", ex);
            }
        }

        /// <summary>
        /// Returns the items still to be justified for one detail line. MapDetails calls it once
        /// per line with that line's ID, so loading an expense with many lines runs one query per
        /// line.
        /// </summary>
        private List<GastoComprobarItem> DetailToComprobar(string idGasto, int idGastoDet)
        {
            try
            {
                var data = new List<GastoComprobarItem>();
                var fx = new FunctionSQL("Purchasing", "fxGastosDetToComprobar", Connection, Transaction);
                fx.Parameters.Add("@IdGasto", DbType.String).Value = idGasto;
                fx.Parameters.Add("@IdGastoDet", DbType.Int32).Value = idGastoDet;
                var table = new DataTable();
                fx.Fill(table);
                data = table.ToList<GastoComprobarItem>();
                return data;
            }
            catch (Exception ex) { throw new BusinessException("Error al obtener gasto a comprobar.", ex); }
        }

        /// <summary>
        /// Reads the fiscal receipts attached to the expense. GetDetail stores the result in
        /// Comprobantes, which SaldandoDiferencia totals and UpdateComprobantes and
        /// UpdateComprobacion write back.
        /// </summary>
        public List<GastoComprobanteItem> DetailComprobantes(string idGasto)
        {
            try
            {
                var data = new List<GastoComprobanteItem>();
                var fx = new FunctionSQL("Purchasing", "fxGastosComprobantes", Connection, Transaction);
                fx.Parameters.Add("@IdGasto", DbType.String).Value = idGasto;
                var table = new DataTable();
                fx.Fill(table);
                data = table.ToList<GastoComprobanteItem>();

                return data;
            }
            catch (Exception ex) { throw new BusinessException("Error al obtener comprobantes del gasto.", ex); }
        }

        /// <summary>
        /// Reads the expense's links to payables, with their Origen flag and contrarecibo id.
        /// GetDetail stores them in CuentasPorPagar, which GeneraContraRecibo and both cancel paths
        /// filter.
        /// </summary>
        public List<GastoCuentaPorPagar> DetailCuentasPorPagar(string idGasto)
        {
            try
            {
                var data = new List<GastoCuentaPorPagar>();
                var fx = new FunctionSQL("Purchasing", "fxGastosCuentasPorPagar", Connection, Transaction);
                fx.Parameters.Add("@IdGasto", DbType.String).Value = idGasto;
                var table = new DataTable();
                fx.Fill(table);
                data = table.ToList<GastoCuentaPorPagar>();
                return data;
            }
            catch (Exception ex) { throw new BusinessException("Error al obtener las cuentas por pagar del gasto.", ex); }
        }

        /// <summary>
        /// Charges the budget with each detail line's full Importe under that line's budget
        /// category and the expense's IdPresupuesto. Nothing is charged when the department's
        /// TipoPresupuesto is "N". An expense with no detail lines charges nothing.
        /// </summary>
        public void AfectarPresupuesto(GastoInfo gasto)
        {
            var departamento = new DepartamentoInfo();
            var departamentoSrv = new DepartamentoService(SessionID, Connection, Transaction);
            // The DepartamentoInfo created above is discarded here. The flag is taken from the
            // cached department record.
            departamento = departamentoSrv.GetDetailFromCache(gasto.IdDepartamento);
            if (departamento.TipoPresupuesto != "N")
            {
                var presupuesto = new PresupuestosService(SessionID, Connection, Transaction);
                foreach (var det in gasto.Details)
                {
                    presupuesto.Utilizar(gasto.IdPresupuesto, det.IdCategoriaPresupuestal, det.Importe, gasto.Identity);
                }
            }
        }

        /// <summary>
        /// Charges an arbitrary amount to the budget, split across the detail lines in proportion
        /// to each line's Importe. For example, with monto 200, ImporteGasto 1000 and lines of 600
        /// and 400, the categories get 120 and 80.
        /// </summary>
        public void AfectarPresupuesto(GastoInfo gasto, decimal monto)
        {
            var departamento = new DepartamentoInfo();
            var departamentoSrv = new DepartamentoService(SessionID, Connection, Transaction);
            departamento = departamentoSrv.GetDetailFromCache(gasto.IdDepartamento);
            if (departamento.TipoPresupuesto != "N")
            {
                var presupuesto = new PresupuestosService(SessionID, Connection, Transaction);
                foreach (var det in gasto.Details)
                {
                    var montoImporte = new decimal();
                    // The share is computed in decimal. If ImporteGasto is zero, this division
                    // throws DivideByZeroException.
                    montoImporte = monto * (det.Importe / gasto.ImporteGasto);
                    presupuesto.Utilizar(gasto.IdPresupuesto, det.IdCategoriaPresupuestal, montoImporte, gasto.Identity);
                }
            }
        }

        /// <summary>
        /// Reverses AfectarPresupuesto(gasto) by calling Utilizar with each line's Importe negated.
        /// It needs the same detail lines and department flag that were in effect when the charge
        /// was made.
        /// </summary>
        public void AfectarPresupuestoCNL(GastoInfo gasto)
        {
            var departamento = new DepartamentoInfo();
            var departamentoSrv = new DepartamentoService(SessionID, Connection, Transaction);
            departamento = departamentoSrv.GetDetailFromCache(gasto.IdDepartamento);
            if (departamento.TipoPresupuesto != "N")
            {
                var presupuesto = new PresupuestosService(SessionID, Connection, Transaction);
                foreach (var det in gasto.Details)
                {
                    presupuesto.Utilizar(gasto.IdPresupuesto, det.IdCategoriaPresupuestal, -1 * det.Importe, gasto.Identity);
                }
            }
        }
        /// <summary>
        /// Proportional reversal. It uses the same split as AfectarPresupuesto(gasto, monto) but
        /// with negative amounts: with monto 180, ImporteGasto 1000 and a line of 600, that
        /// category receives -108.
        /// </summary>
        public void AfectarPresupuestoCNL(GastoInfo gasto, decimal monto)
        {
            var departamento = new DepartamentoInfo();
            var departamentoSrv = new DepartamentoService(SessionID, Connection, Transaction);
            departamento = departamentoSrv.GetDetailFromCache(gasto.IdDepartamento);
            if (departamento.TipoPresupuesto != "N")
            {
                var presupuesto = new PresupuestosService(SessionID, Connection, Transaction);
                foreach (var det in gasto.Details)
                {
                    var montoImporte = new decimal();
                    montoImporte = monto * (det.Importe / gasto.ImporteGasto);
                    // Negating the share makes Utilizar release budget instead of consuming it.
                    // The same zero-ImporteGasto division rule applies as in the positive
                    // overload.
                    presupuesto.Utilizar(gasto.IdPresupuesto, det.IdCategoriaPresupuestal, -1 * montoImporte, gasto.Identity);
                }
            }
        }

        /// <summary>
        /// Creates, activates and posts a payable to the expense's beneficiary, with one line per
        /// detail line, then links it to the expense with origin "G". CancelActivity later filters
        /// on "G" to undo exactly these payables. Any failure is wrapped in a BusinessException.
        /// </summary>
        public void GeneraCPP(GastoInfo gasto)
        {
            try
            {
                var CPP = new CuentaPorPagarInfo();
                CPP.IdBeneficiario = gasto.IdBeneficiario;
                CPP.IdDivisa = gasto.IdDivisa;
                CPP.IdDocumentoRef = gasto.Identity;
                CPP.FechaDocumentoRef = gasto.FechaSys;
                CPP.IdOperacionTipo = gasto.GastoTipo.IdOperacionTipo;
                CPP.Vencimiento = new DateTime(1901, 1, 1);
                var origen = new DocumentTypeService(SessionID, Connection, Transaction);
                // The origin id is looked up by document type and origin key, so the payable is
                // tagged as coming from an expense to be justified.
                CPP.IdOrigen = origen.OrigenId("TREASURY_CUENTAPORPAGAR", "GASTO_COMPROBAR");
                CPP.IdSucursal = gasto.IdSucursal;
                CPP.TipoCambio = gasto.TipoCambio;
                foreach (var detalle in gasto.Details)
                {
                    // Lines with zero or negative Importe are left out. If every line is left out,
                    // the count below is zero and no payable is saved or linked.
                    if (detalle.Importe > 0)
                    {
                        var det = new CuentaPorPagarDetail();
                        det.Cantidad = 1;
                        // Code, name and accounting account of each payable line come from the
                        // budget category that MapDetails attached to the detail. That property
                        // must therefore be loaded before this runs.
                        det.CodigoConcepto = detalle.CategoriaPresupuestal.Code;
                        det.CostoUnitario = detalle.Importe;
                        det.DescripcionConcepto = detalle.CategoriaPresupuestal.Nombre;
                        det.IdConcepto = 0;
                        det.IdCuenta = detalle.CategoriaPresupuestal.IdCuenta;
                        det.IdFlujo = 0;
                        CPP.Details.Add(det);
                    }
                }
                // Every line is flagged with SetModified before the document is passed to Update.
                foreach (var item in CPP.Details) { item.SetModified(); }
                var resultado = CPP.Details.Count();
                if (resultado > 0)
                {
                    var CPPNew = new CuentaPorPagarInfo();
                    var CPPSrv = new CuentaPorPagarService(SessionID, Connection, Transaction);
                    // The order matters: Update returns the saved payable with its Identity, which
                    // Activate, CargoEstadoCuenta and the link in SetCPP then need.
                    CPPNew = CPPSrv.Update(CPP);
                    CPPSrv.Activate(CPPNew.Identity);
                    CPPSrv.CargoEstadoCuenta(CPPNew);
                    SetCPP(gasto.Identity, CPPNew.Identity, "G");
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar Cuenta por Pagar.", ex);
            }
        }

        /// <summary>
        /// Creates a single-line payable for monto, which is the amount by which the receipts
        /// exceeded the expense in SaldandoDiferencia. It links the payable with origin "C", so
        /// SaldandoDiferenciaCNL can find and reverse it separately from the "G" payables.
        /// </summary>
        public void GeneraCPP(GastoInfo gasto, decimal monto)
        {
            try
            {
                var CPP = new CuentaPorPagarInfo();
                CPP.IdBeneficiario = gasto.IdBeneficiario;
                CPP.IdDivisa = gasto.IdDivisa;
                CPP.IdDocumentoRef = gasto.Identity;
                CPP.FechaDocumentoRef = gasto.FechaSys;
                CPP.IdOperacionTipo = gasto.GastoTipo.IdOperacionTipo;
                CPP.Vencimiento = new DateTime(1901, 1, 1);
                var origen = new DocumentTypeService(SessionID, Connection, Transaction);
                CPP.IdOrigen = origen.OrigenId("TREASURY_CUENTAPORPAGAR", "GASTO_COMPROBAR");
                CPP.IdSucursal = gasto.IdSucursal;
                CPP.TipoCambio = gasto.TipoCambio;
                var det = new CuentaPorPagarDetail();
                det.Cantidad = 1;
                // Unlike the per-line overload, this line has no concept code and account 0. Only
                // the amount and a fixed description identify it.
                det.CodigoConcepto = "";
                det.CostoUnitario = monto;
                det.DescripcionConcepto = "Saldo a favor en gasto a comprobar";
                det.IdConcepto = 0;
                det.IdCuenta = 0;
                det.IdFlujo = 0;
                CPP.Details.Add(det);

                foreach (var item in CPP.Details) { item.SetModified(); }
                // Exactly one line was added above, so the count is always 1 and this branch
                // always runs.
                var resultado = CPP.Details.Count();
                if (resultado > 0)
                {
                    var CPPNew = new CuentaPorPagarInfo();
                    var CPPSrv = new CuentaPorPagarService(SessionID, Connection, Transaction);
                    CPPNew = CPPSrv.Update(CPP);
                    CPPSrv.Activate(CPPNew.Identity);
                    CPPSrv.CargoEstadoCuenta(CPPNew);
                    SetCPP(gasto.Identity, CPPNew.Identity, "C");
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar Cuenta por Pagar.", ex);
            }
        }
        /// <summary>
        /// Creates a receivable for monto, which is the part of ImporteGasto not covered by
        /// receipts, and links it to the expense through SetCPC. The debtor comes from the employee
        /// record behind the beneficiary.
        /// </summary>
        public void GenerarCPC(GastoInfo gasto, decimal monto)
        {
            try
            {
                var CPC = new CuentaPorCobrarInfo();
                var beneficiarioSvr = new BeneficiarioService(SessionID, Connection, Transaction);
                var beneficiario = beneficiarioSvr.GetDetailFromCache(gasto.IdBeneficiario);
                // For beneficiary type "E", the referenced employee must have a non-zero IdDeudor,
                // otherwise this throws. Types other than "E" and "P" continue, but no debtor is
                // assigned here.
                if (beneficiario.TipoBeneficiario == "E")
                {
                    var empleado = new EmpleadoInfo();
                    var empleadoSrv = new EmpleadoService(SessionID, Connection, Transaction);
                    empleado = empleadoSrv.GetDetailFromCache(beneficiario.IdReferencia);
                    if (empleado.IdDeudor == 0) throw new BusinessException("El empleado no tiene asignado un deudor: Codigo de empleado " + empleado.Code);
                    CPC.IdDeudor = empleado.IdDeudor;
                }
                // Beneficiaries of type "P" are rejected. The BusinessException thrown here and
                // the one above are caught by the catch below and become the inner exception of
                // its wrapper.
                if (beneficiario.TipoBeneficiario == "P") throw new BusinessException("Sólo se pueden generar gastos a comprobar para beneficiarios tipo empleado " + beneficiario.Code);
                CPC.IdDivisa = gasto.IdDivisa;
                CPC.IdDocumentoRef = gasto.Identity;
                CPC.FechaDocumentoRef = gasto.FechaSys;
                var origen = new DocumentTypeService(SessionID, Connection, Transaction);
                CPC.IdOrigen = origen.OrigenId("CREDIT_CUENTAPORCOBRAR", "GASTO_COMPROBAR");
                CPC.IdSucursal = gasto.IdSucursal;
                CPC.TipoCambio = gasto.TipoCambio;
                var det = new CuentaPorCobrarDetail();
                det.Cantidad = 1;
                det.ClaveProductoServicio = "";
                det.CodigoAgrupacion = "";
                det.CodigoConcepto = "Adeudo por gasto a comprobar";
                det.DescripcionConcepto = "Adeudo por gasto a comprobar";
                det.IdClasificacion = 0;
                det.IdConcepto = 0;
                det.IdCuenta = 0;
                det.IdFlujo = 0;
                // The single line carries the whole amount as its unit price with quantity 1. The
                // count check below therefore always passes.
                det.PrecioUnitario = monto;
                CPC.Details.Add(det);

                foreach (var item in CPC.Details) { item.SetModified(); }
                var resultado = CPC.Details.Count();
                if (resultado > 0)
                {
                    var CPCNew = new CuentaPorCobrarInfo();
                    var CPCSrv = new CuentaPorCobrarService(SessionID, Connection, Transaction);
                    CPCNew = CPCSrv.Update(CPC);
                    CPCSrv.Activate(CPCNew.Identity);
                    CPCSrv.CargoEstadoCuenta(CPCNew);
                    SetCPC(gasto.Identity, CPCNew.Identity);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar Cuenta por Pagar.", ex);
            }
        }

        /// <summary>
        /// Records a link row between the expense and a payable. The origin flag distinguishes
        /// payables built from detail lines ("G") from balance payables ("C").
        /// </summary>
        private void SetCPP(string idGasto, string idCPP, string origen)
        {
            try
            {
                var sp = new StoredProcedure("Purchasing", "GastosCuentasPorPagarINS", Connection, Transaction);
                sp.Parameters.Add("@IdGasto", DbType.String).Value = idGasto;
                sp.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = idCPP;
                sp.Parameters.Add("@Origen", DbType.String).Value = origen;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error establecer la cuenta por pagar en el gasto a comprobar", ex);
            }
        }

        /// <summary>
        /// Deletes the link row written by SetCPP. Both cancel paths call it after the payable has
        /// been deactivated.
        /// </summary>
        public void NoSetCPP(string idGasto, string idCPP)
        {
            try
            {
                var sp = new StoredProcedure("Purchasing", "GastosCuentasPorPagarDEL", Connection, Transaction);
                sp.Parameters.Add("@IdGasto", DbType.String).Value = idGasto;
                sp.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = idCPP;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error des-establecer la cuenta por pagar en el gasto a comprobar", ex);
            }
        }

        /// <summary>
        /// Stores the receivable id on the expense. After a reload, GetDetail returns it in
        /// IdCuentaPorCobrar, which SaldandoDiferenciaCNL checks.
        /// </summary>
        private void SetCPC(string idGasto, string idCPC)
        {
            try
            {
                var sp = new StoredProcedure("Purchasing", "GastosSetCPC", Connection, Transaction);
                sp.Parameters.Add("@IdGasto", DbType.String).Value = idGasto;
                sp.Parameters.Add("@IdCuentaPorCobrar", DbType.String).Value = idCPC;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error establecer la cuenta por cobrar en el gasto a comprobar", ex);
            }
        }

        /// <summary>
        /// Stores the contrarecibo id on the link between the expense and one payable. Once set,
        /// GeneraContraRecibo skips that link, and the cancel paths read it back as IdContrarecibo.
        /// </summary>
        private void SetCR(string idGasto, string idCPP, string idCR)
        {
            try
            {
                var sp = new StoredProcedure("Purchasing", "GastosSetCR", Connection, Transaction);
                sp.Parameters.Add("@IdGasto", DbType.String).Value = idGasto;
                sp.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = idCPP;
                sp.Parameters.Add("@IdContrarecibo", DbType.String).Value = idCR;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error establecer el contrarecibo en la cuenta por pagar " + idCPP, ex);
            }
        }

        /// <summary>
        /// Issues one contrarecibo for each linked payable whose link has no contrarecibo yet, so
        /// running it again on a reloaded expense skips payables already covered. It has no
        /// try/catch, so service exceptions reach the caller unwrapped.
        /// </summary>
        public void GeneraContraRecibo(GastoInfo gasto)
        {
            foreach (var CPP in gasto.CuentasPorPagar)
            {
                if (CPP.IdContrarecibo == null) 
                { 
                    var CR = new ContrareciboInfo();
                    var CPPInfo = new CuentaPorPagarInfo();
                    var CPPSrv = new CuentaPorPagarService(SessionID, Connection, Transaction);
                    // The payable is read again from its own service, because the link row does
                    // not carry its subtotal, taxes, discounts and total, and these are copied
                    // into the contrarecibo line.
                    CPPInfo = CPPSrv.GetDetail(CPP.IdCuentaPorPagar);
                    CR.IdBeneficiario = gasto.IdBeneficiario;
                    var suclSrv = new Tesoreria.SucursalService(SessionID, Connection, Transaction);
                    var suclInfo = suclSrv.GetDetailFromCache(gasto.IdSucursal);
                    // The cash box is the default one of the expense's branch, taken from the
                    // branch cache.
                    CR.IdCaja = suclInfo.IdCajaPredeterminada;
                    CR.IdDivisa = gasto.IdDivisa;
                    CR.TipoCambio = gasto.TipoCambio;
                    CR.IdDocumentoRef = gasto.Identity;
                    CR.FechaDocumentoRef = gasto.FechaSys;
                    CR.IdSucursal = gasto.IdSucursal;
                    CR.Vencimiento = new DateTime(1901, 1, 1);
                    var det = new ContrareciboDetail();
                    det.Descuentos = CPPInfo.Descuentos;
                    det.FechaCuentaPorPagar = CPPInfo.FechaSys;
                    det.IdCuentaPorPagarTit = CPPInfo.Identity;
                    det.ImpuestosRetenidos = CPPInfo.ImpuestosRetenidos;
                    det.ImpuestosTrasladados = CPPInfo.ImpuestosTrasladados;
                    det.SubTotal = CPPInfo.SubTotal;
                    det.Total = CPPInfo.Total;
                    CR.Details.Add(det);
                    foreach (var item in CR.Details) { item.SetModified(); }
                    var resultado = CR.Details.Count();
                    // One line was added just above, so this branch always runs. Save, link to the
                    // payable, activate and SetCR follow in this order so that each step has the
                    // saved Identity.
                    if (resultado > 0)
                    {
                        var CRNew = new ContrareciboInfo();
                        var CRSrv = new ContrareciboService(SessionID, Connection, Transaction);
                        CRNew = CRSrv.Update(CR);
                        CRSrv.SetCPP(CRNew);
                        CRSrv.Activate(CRNew.Identity);
                        SetCR(gasto.Identity, CPP.IdCuentaPorPagar, CRNew.Identity);

                    }
                }
            }
        }

        /// <summary>
        /// Settles the expense after the receipts are recorded. Worked example with ImporteGasto
        /// 1000: receipts totaling 1200 create a 200 payable and charge 200 more to the budget;
        /// receipts totaling 900 create a 100 receivable; receipts totaling exactly 1000 create
        /// neither.
        /// </summary>
        public void SaldandoDiferencia(GastoInfo gasto)
        {
            var monto = new decimal();
            monto = 0;
            // The sum uses the receipts' Total, including taxes, not their SubTotal.
            foreach (var item in gasto.Comprobantes) { monto = monto + item.Total; }
            if (gasto.ImporteGasto < monto)
            {
                GeneraCPP(gasto, monto - gasto.ImporteGasto);
                AfectarPresupuesto(gasto, monto - gasto.ImporteGasto);
            }
            if (gasto.ImporteGasto > monto)
            {
                GenerarCPC(gasto, gasto.ImporteGasto - monto);
            }
            // This runs in every case, including equal totals. It releases from the budget an
            // amount equal to the expense's retained plus transferred taxes, split across lines
            // like the other proportional calls. SaldandoDiferenciaCNL charges the same amount
            // back.
            AfectarPresupuestoCNL(gasto, (gasto.ImpuestosRetenidos + gasto.ImpuestosTrasladados));
        }

        /// <summary>
        /// Undoes SaldandoDiferencia. It releases and deactivates the contrarecibos of the "C"
        /// payables, cancels and deactivates those payables, removes their links and returns their
        /// SubTotal to the budget. Then it cancels any receivable and charges the tax amount back.
        /// </summary>
        public void SaldandoDiferenciaCNL(GastoInfo gasto)
        {
            var CPP = new List<GastoCuentaPorPagar>();
            CPP = gasto.CuentasPorPagar.FindAll(i => i.Origen == "C");
            foreach (var item in CPP)
            {
                var CRSrv = new ContrareciboService(SessionID, Connection, Transaction);
                // Each "C" link is expected to carry a contrarecibo id, because the apply path
                // runs GeneraContraRecibo after SaldandoDiferencia.
                CRSrv.UnSetCPP(CRSrv.GetDetail(item.IdContrarecibo));
                CRSrv.Deactivate(item.IdContrarecibo);

                var CPPSrv = new CuentaPorPagarService(SessionID, Connection, Transaction);
                var CPPInfo = new CuentaPorPagarInfo();
                CPPInfo = CPPSrv.GetDetail(item.IdCuentaPorPagar);
                CPPSrv.CancelarCargoEstadoCuenta(CPPInfo);
                CPPSrv.Deactivate(item.IdCuentaPorPagar);
                NoSetCPP(gasto.Identity, item.IdCuentaPorPagar);
                // The budget release uses the payable's stored SubTotal, not the original
                // difference passed to GeneraCPP, so the two cancel each other only when they
                // match.
                AfectarPresupuestoCNL(gasto, CPPInfo.SubTotal);
            }
            // The receivable is cancelled only when an id is present. The check covers both null
            // and an empty string.
            if (gasto.IdCuentaPorCobrar != string.Empty && gasto.IdCuentaPorCobrar != null)
            {
                var CPCSrv = new CuentaPorCobrarService(SessionID, Connection, Transaction);
                var CPCInfo = new CuentaPorCobrarInfo();
                CPCInfo = CPCSrv.GetDetail(gasto.IdCuentaPorCobrar);
                CPCSrv.CancelarCargoEstadoCuenta(CPCInfo);
                CPCSrv.Deactivate(gasto.IdCuentaPorCobrar);
            }
            AfectarPresupuesto(gasto, (gasto.ImpuestosRetenidos + gasto.ImpuestosTrasladados));
        }

        /// <summary>
        /// Actualizar los comprobantes fiscales al actualizar el gasto
        /// </summary>
        /// <param name="gasto">Gasto con los comprobantes fiscales</param>
        public void UpdateComprobantes(GastoInfo gasto)
        {
            try
            {
                // Deleted receipts are processed first. This releases their fiscal receipt before
                // any ADDED entry is marked, and MarcarComprobante throws whenever its lookup
                // returns any non-empty document id. Entries in any other state are not written
                // here.
                gasto.Comprobantes.FindAll(i => i.State == "DELETED").ForEach(i =>
                {
                    DesMarcarComprobante(gasto.Identity, i.IdComprobante);
                    var sp = new StoredProcedure("Purchasing", "GastosComprobantesDEL", Connection, Transaction);
                    sp.Parameters.Add("@IdGasto", DbType.String).Value = gasto.Identity;
                    sp.Parameters.Add("@IdGastoComprobante", DbType.Int32).Value = i.IdGastoComprobante;
                    sp.Execute();
                });
                gasto.Comprobantes.FindAll(i => i.State == "ADDED").ForEach(i =>
                {
                    //Marca el comprobante fiscal en uso
                    MarcarComprobante(gasto.Identity, i.IdComprobante);
                    var sp = new StoredProcedure("Purchasing", "GastosComprobantesINS", Connection, Transaction);
                    // @ID is input-output. The new row id read back after Execute becomes the
                    // parent key for this receipt's tax lines.
                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = i.IdGastoComprobante;
                    sp.Parameters.Add("@IdGasto", DbType.String).Value = gasto.Identity;
                    sp.Parameters.Add("@IdCategoriaPresupuestal", DbType.Int32).Value = i.IdCategoriaPresupuestal;
                    sp.Parameters.Add("@IdArticulo", DbType.Int32).Value = i.IdArticulo;
                    sp.Parameters.Add("@IdServicio", DbType.Int32).Value = i.IdServicio;
                    sp.Parameters.Add("@SubTotal", DbType.Decimal).Value = i.SubTotal;
                    sp.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = i.ImpuestosTrasladados;
                    sp.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = i.ImpuestosRetenidos;
                    sp.Parameters.Add("@Descuentos", DbType.Decimal).Value = i.Descuentos;
                    sp.Parameters.Add("@Total", DbType.Decimal).Value = i.Total;
                    sp.Parameters.Add("@ReferenciaAlf", DbType.String).Value = i.ReferenciaAlf;
                    sp.Parameters.Add("@ReferenciaNum", DbType.Int32).Value = i.ReferenciaNum;
                    sp.Parameters.Add("@IdComprobante", DbType.String).Value = i.IdComprobante;
                    sp.Parameters.Add("@IdFlujo", DbType.Int32).Value = i.IdFlujo;
                    sp.Execute();
                    // The cast assumes the procedure returns an integer in @ID. That id, not the
                    // in-memory IdGastoComprobante, is the one passed to SaveImpuestosDetail.
                    int id = (int)sp.Parameters["@ID"].Value;
                    SaveImpuestosDetail(gasto, id, i.Impuestos);
                });
            }
            catch (Exception ex) { throw new BusinessException("Error al actualizar los comprobantes del gasto.", ex); }
        }

        /// <summary>
        /// Writes the justification result: it re-saves each receipt's tax lines and the tax
        /// summary, then updates the header. Retained and transferred taxes are recomputed from the
        /// receipts, while Total, SubTotal and Descuentos are taken from the in-memory expense.
        /// </summary>
        public void UpdateComprobacion(GastoInfo gasto)
        {
            try
            {
                var impuestosRetenidosNew = new decimal();
                var impuestosTrasladadosNew = new decimal();
                impuestosRetenidosNew = 0;
                impuestosTrasladadosNew = 0;
                foreach (var item in gasto.Comprobantes)
                {
                    SaveImpuestosDetail(gasto, item.IdGastoComprobante, item.Impuestos);
                    // For example, receipts with retained taxes of 10 and 5 store 15, regardless
                    // of the value already in gasto.ImpuestosRetenidos.
                    impuestosRetenidosNew = impuestosRetenidosNew + item.ImpuestosRetenidos;
                    impuestosTrasladadosNew = impuestosTrasladadosNew + item.ImpuestosTrasladados;
                }
                SaveImpuestos(gasto, gasto.Impuestos);

                var sp = new StoredProcedure("Purchasing", "GastosUPD_Comprobacion", Connection, Transaction);
                sp.Parameters.Add("@IdGasto", DbType.String).Value = gasto.Identity;
                sp.Parameters.Add("@Total", DbType.Decimal).Value = gasto.Total;
                sp.Parameters.Add("@SubTotal", DbType.Decimal).Value = gasto.SubTotal;
                sp.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = impuestosRetenidosNew;
                sp.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = impuestosTrasladadosNew;
                sp.Parameters.Add("@Descuentos", DbType.Decimal).Value = gasto.Descuentos;
                sp.Execute();
            }
            catch (Exception ex) { throw new BusinessException("Error al actualizar el gasto en la comprobación", ex); }
        }

        /// <summary>
        /// Undoes UpdateComprobacion. It deletes all receipt tax lines and summary taxes of the
        /// expense and sets the five header amounts to zero. The receipt rows themselves are not
        /// removed here.
        /// </summary>
        public void UpdateComprobacionCNL(GastoInfo gasto)
        {
            try
            {
                var sp = new StoredProcedure("Purchasing", "GastosComprobantesImpuestosDEL", Connection, Transaction);
                sp.Parameters.Add("@IdGasto", DbType.String).Value = gasto.Identity;
                sp.Execute();
                var sp1 = new StoredProcedure("Purchasing", "GastosImpuestosDEL", Connection, Transaction);
                sp1.Parameters.Add("@IdGasto", DbType.String).Value = gasto.Identity;
                sp1.Execute();
                var sp2 = new StoredProcedure("Purchasing", "GastosUPD_Comprobacion", Connection, Transaction);
                sp2.Parameters.Add("@IdGasto", DbType.String).Value = gasto.Identity;
                sp2.Parameters.Add("@Total", DbType.Decimal).Value = 0;
                sp2.Parameters.Add("@SubTotal", DbType.Decimal).Value = 0;
                sp2.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = 0;
                sp2.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = 0;
                sp2.Parameters.Add("@Descuentos", DbType.Decimal).Value = 0;
                sp2.Execute();
            }
            catch (Exception ex) { throw new BusinessException("Error al actualizar el gasto en la comprobación", ex); }
        }

        /// <summary>
        /// Verifica si el comprobante fiscal está asociado a alguna recepción
        /// </summary>
        /// <param name="idGasto"></param>
        /// <param name="idComprobante"></param>
        public void MarcarComprobante(string idGasto, string idComprobante)
        {
            //Verificar si el comprobante ya esta asociado a otro documento
            var idGastoAsociado = string.Empty;
            var fxChk = new FunctionSQL("Purchasing", "fxComprobanteReferenciaSEL", Connection, Transaction);
            fxChk.Parameters.Add("@IdComprobante", DbType.String).Value = idComprobante;
            idGastoAsociado = fxChk.GetScalar().ToString();
            // This check is outside the try block, so its BusinessException reaches the caller
            // without the generic wrapper below.
            if (idGastoAsociado.Trim() != string.Empty) throw new BusinessException("El comprobante fiscal asociado a esta recepción ya se ha asociado al documento[" + idGastoAsociado + "]");

            //Asociar el comprobante fiscal a la recepción
            try
            {
                var sp = new StoredProcedure("Purchasing", "RecepcionComprobante", Connection, Transaction);
                // The procedure's parameter is named for a receipt, but the expense id is passed
                // in it. The same procedure pair marks and unmarks receipts for expenses.
                sp.Parameters.Add("@IdRecepcion", DbType.String).Value = idGasto;
                sp.Parameters.Add("@IdComprobante", DbType.String).Value = idComprobante;
                sp.Execute();
            }
            catch (Exception ex) { throw new BusinessException("Error al marcar los comprobantes", ex); }
        }

        /// <summary>
        /// Desmarcar un comprobante (desasociarlo de un documento de inventario)
        /// </summary>
        /// <param name="idGasto"></param>
        /// <param name="idComprobante"></param>
        public void DesMarcarComprobante(string idGasto, string idComprobante)
        {
            try
            {
                var sp = new StoredProcedure("Purchasing", "RecepcionComprobanteCNL", Connection, Transaction);
                sp.Parameters.Add("@IdRecepcion", DbType.String).Value = idGasto;
                sp.Parameters.Add("@IdComprobante", DbType.String).Value = idComprobante;
                sp.Execute();
            }
            catch (Exception ex) { throw new BusinessException("Error al desmarcar los comprobantes", ex); }
        }

        private void SaveImpuestosDetail(GastoInfo document, int idGastoComprobante, List<ImpuestoDetailInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(i =>
                {
                    var sp = new StoredProcedure("Purchasing", "GastosComprobantesImpuestosUPD", Connection, Transaction);
                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    sp.Parameters.Add("@IdGastoComprobante", DbType.Int32).Value = idGastoComprobante;
                    sp.Parameters.Add("@IdGasto", DbType.String).Value = document.Identity;
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    // The tax id comes from the nested Impuesto object, so every tax line must
                    // have it set; LoadImpuestosDetail fills it when the expense is read.
                    sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    sp.Parameters.Add("@Base", DbType.Decimal).Value = i.Base;
                    sp.Parameters.Add("@TipoFactor", DbType.String).Value = i.TipoFactor;
                    sp.Parameters.Add("@TasaOCuota", DbType.String).Value = i.TasaOCuota;
                    sp.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
                    sp.Execute();
                });
            }
            catch (Exception ex) { throw new BusinessException("Error al guardar los impuestos de la partida del gasto. " + document.Identity, ex); }
        }

        /// <summary>
        /// Writes the expense-level tax summary, one procedure call per entry, keyed by the expense
        /// identity and date. Update and UpdateComprobacion both call it after the header or
        /// receipts are saved.
        /// </summary>
        private void SaveImpuestos(GastoInfo document, List<ImpuestoResumenInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(i =>
                {
                    var sp = new StoredProcedure("Purchasing", "GastosImpuestosUPD", Connection, Transaction);
                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    sp.Parameters.Add("@IdGasto", DbType.String).Value = document.Identity;
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    sp.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
                    sp.Execute();
                });
            }
            catch (Exception ex) { throw new BusinessException("Error al guardar el resumen de impuestos del Gasto: " + document.Identity, ex); }
        }

        /// <summary>
        /// Loads every receipt tax line of the expense in one query, resolves each tax from the
        /// cache and distributes the lines to receipts by matching IdDetail to the receipt's ID. A
        /// receipt with no matching lines gets an empty list, not null.
        /// </summary>
        private void LoadImpuestosDetail(GastoInfo gasto)
        {
            try
            {
                var fx = new FunctionSQL("Purchasing", "fxGastosComprobantesImpuestos", Connection, Transaction);
                fx.Parameters.Add("@IdGasto", DbType.String).Value = gasto.Identity;
                fx.Parameters.Add("@FechaSys", DbType.DateTime).Value = gasto.FechaSys;
                var table = fx.GetTable();
                var Impuestos = table.ToList<ImpuestoDetailInfo>();
                Impuestos.ForEach(i =>
                {
                    var impuestoSrv = new ImpuestoService(SessionID, Connection, Transaction);
                    i.Impuesto = impuestoSrv.GetDetailFromCache(i.IdImpuesto);
                });
                // This relies on Comprobantes already being loaded, which is why GetDetail calls
                // this method last.
                gasto.Comprobantes.ForEach(detail =>
                {
                    detail.Impuestos = Impuestos.FindAll(i => i.IdDetail == detail.ID);
                });
            }
            catch (Exception ex) { throw new BusinessException("Error al cargar el detalle de impuestos del Gasto: " + gasto.Identity, ex); }
        }

        /// <summary>
        /// Configures the base with the schema, the header and detail tables, the document type key
        /// and the key column. Connection and Transaction are assigned afterward and are shared by
        /// everything this instance creates.
        /// </summary>
        public GastoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Purchasing", "Gastos", "GastosDet", "PURCHASING_GASTOS", "IdGasto", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Used when no transaction is open. Transaction stays null and is passed on as null.
        /// </summary>
        public GastoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public GastoService(Guid sessionID)
            : this(sessionID, null) { }

        /// <summary>
        /// Chains with an empty session id and no connection.
        /// </summary>
        internal GastoService()
            : this(Guid.Empty) { }

        public override GastoInfo Create()
        {
            return new GastoInfo();
        }

        /// <summary>
        /// Extends the base load with the expense-specific columns from DocInfo. The direct casts
        /// require those columns to be non-null and of exactly these types, otherwise an
        /// InvalidCastException is thrown. Then it attaches the expense type, receipts, payable
        /// links and receipt taxes.
        /// </summary>
        public override GastoInfo GetDetail(string documentId)
        {
            GastoInfo gasto = base.GetDetail(documentId);
            gasto.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            gasto.IdDepartamento = (int)DocInfo["IdDepartamento"];
            gasto.IdPresupuesto = DocInfo["IdPresupuesto"].ToString();
            gasto.FechaPresupuesto = (DateTime)DocInfo["FechaPresupuesto"];
            gasto.TipoBeneficiario = DocInfo["TipoBeneficiario"].ToString();
            gasto.IdBeneficiario = (int)DocInfo["IdBeneficiario"];
            gasto.IdGastoTipo = (int)DocInfo["IdGastoTipo"];
            gasto.IdDivisa = (int)DocInfo["IdDivisa"];
            gasto.TipoCambio = (decimal)DocInfo["TipoCambio"];
            // ToString turns the stored receivable id into a string, which SaldandoDiferenciaCNL
            // tests for null or empty.
            gasto.IdCuentaPorCobrar = DocInfo["IdCuentaPorCobrar"].ToString();
            gasto.FechaCuentaPorCobrar = (DateTime)DocInfo["FechaCuentaPorCobrar"];
            gasto.IdDocumentoRef = DocInfo["IdDocumentoRef"].ToString();
            gasto.FechaDocumentoRef = (DateTime)DocInfo["FechaDocumentoRef"];
            gasto.Observaciones = DocInfo["Observaciones"].ToString();
            gasto.ImpuestosRetenidos = (decimal)DocInfo["ImpuestosRetenidos"];
            gasto.ImpuestosTrasladados = (decimal)DocInfo["ImpuestosTrasladados"];

            var gastoTipoSrv = new GastoTipoService(SessionID, Connection, Transaction);
            // GeneraCPP reads IdOperacionTipo from this cached expense type, so an expense passed
            // to it must have been loaded through this method.
            gasto.GastoTipo = gastoTipoSrv.GetDetailFromCache(gasto.IdGastoTipo);
            gasto.Comprobantes = DetailComprobantes(documentId);
            gasto.CuentasPorPagar = DetailCuentasPorPagar(documentId);
            LoadImpuestosDetail(gasto);
            return gasto;
        }

        /// <summary>
        /// Adds the expense-specific parameters to the base SPUpdate command before base.Update
        /// executes it. The tax summary is then saved under the returned document, which supplies
        /// the Identity and FechaSys.
        /// </summary>
        public override GastoInfo Update(GastoInfo gasto)
        {
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = gasto.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdDepartamento", DbType.Int32).Value = gasto.IdDepartamento;
            SPUpdate.Parameters.Add("@IdPresupuesto", DbType.String).Value = gasto.IdPresupuesto;
            SPUpdate.Parameters.Add("@FechaPresupuesto", DbType.DateTime).Value = gasto.FechaPresupuesto;
            SPUpdate.Parameters.Add("@TipoBeneficiario", DbType.String).Value = gasto.TipoBeneficiario;
            SPUpdate.Parameters.Add("@IdBeneficiario", DbType.Int32).Value = gasto.IdBeneficiario;
            SPUpdate.Parameters.Add("@IdGastoTipo", DbType.Int32).Value = gasto.IdGastoTipo;
            SPUpdate.Parameters.Add("@ImporteGasto", DbType.Decimal).Value = gasto.ImporteGasto;
            SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = gasto.SubTotal;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = gasto.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = gasto.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = gasto.Descuentos;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = gasto.Total;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = gasto.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = gasto.TipoCambio;
            SPUpdate.Parameters.Add("@IdCuentaPorCobrar", DbType.String).Value = gasto.IdCuentaPorCobrar;
            SPUpdate.Parameters.Add("@FechaCuentaPorCobrar", DbType.DateTime).Value = gasto.FechaCuentaPorCobrar;
            SPUpdate.Parameters.Add("@IdDocumentoRef", DbType.String).Value = gasto.IdDocumentoRef;
            SPUpdate.Parameters.Add("@FechaDocumentoRef", DbType.DateTime).Value = gasto.FechaDocumentoRef;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = gasto.Observaciones;

            GastoInfo gastoNuevo = base.Update(gasto);
            // The summary list comes from the caller's object, because the returned document is
            // only used for its key and date.
            SaveImpuestos(gastoNuevo, gasto.Impuestos);
            return gastoNuevo;
        }

        public override GastoDetail CreateDetail()
        {
            return new GastoDetail();
        }

        protected override void UpdateDetail(GastoInfo document, GastoDetail docDetail)
        {
            var sp = new StoredProcedure("Purchasing", "GastosDetUPD", Connection, Transaction);
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            sp.Parameters.Add("@IdGasto", DbType.String).Value = document.Identity;
            sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            sp.Parameters.Add("@IdCategoriaPresupuestal", DbType.Int32).Value = docDetail.IdCategoriaPresupuestal;
            sp.Parameters.Add("@Importe", DbType.Decimal).Value = docDetail.Importe;
            sp.Execute();
        }

        /// <summary>
        /// After the base maps the detail rows, each line gets its budget category from the cache
        /// and its pending items from a query. GeneraCPP depends on the category being present.
        /// </summary>
        protected override void MapDetails(GastoInfo document, DataTable details)
        {
            base.MapDetails(document, details);
            foreach (GastoDetail item in document.Details)
            {
                var categoriaInfo = new CategoriasPresupuestalesInfo();
                var categoriaSrv = new CategoriasPresupuestalesService(SessionID, Connection, Transaction);
                item.CategoriaPresupuestal = categoriaSrv.GetDetailFromCache(item.IdCategoriaPresupuestal);
                item.ToComprobar = DetailToComprobar(document.Identity, item.ID);
            }
        }

        /// <summary>
        /// CONTRARECIBO and COMPROBAR do work, while APPLY and CONTABILIZAR have empty branches.
        /// Each step that depends on links written by an earlier step runs on a freshly reloaded
        /// expense.
        /// </summary>
        protected override void ApplyActivity(GastoInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "APPLY")
            {
            }

            if (activity.Tag == "CONTRARECIBO")
            {
                // The payable is created from the passed document. The expense is then reloaded so
                // the budget charge uses the stored detail lines and department.
                GeneraCPP(document);
                var gastosInfo = new GastoInfo();
                var gastosSrv = new GastoService(SessionID, Connection, Transaction);
                gastosInfo = gastosSrv.GetDetail(document.Identity);
                AfectarPresupuesto(gastosInfo);
                gastosInfo = new GastoInfo();
                gastosSrv = new GastoService(SessionID, Connection, Transaction);
                // A second reload picks up the "G" link written by GeneraCPP through SetCPP.
                // Without it, CuentasPorPagar would not include the new payable and no
                // contrarecibo would be issued.
                gastosInfo = gastosSrv.GetDetail(document.Identity);
                GeneraContraRecibo(gastosInfo);
            }

            if (activity.Tag == "COMPROBAR")
            {
                // Totals and taxes must be stored before the reload, because SaldandoDiferencia
                // works from the reloaded receipts and the header tax amounts.
                UpdateComprobacion(document);
                var gastosInfo = new GastoInfo();
                gastosInfo = GetDetail(document.Identity);
                SaldandoDiferencia(gastosInfo);
                var gastosInfoNew = new GastoInfo();
                // This reload brings in any "C" payable created while settling, so that
                // GeneraContraRecibo covers it and skips links that already have a contrarecibo.
                gastosInfoNew = GetDetail(document.Identity);
                GeneraContraRecibo(gastosInfoNew);
            }

            if (activity.Tag == "CONTABILIZAR")
            {
            }
        }

        /// <summary>
        /// Reverses the apply steps for CONTRARECIBO and COMPROBAR using the document as passed in,
        /// without reloading it. APPLY and CONTABILIZAR do nothing here either.
        /// </summary>
        protected override void CancelActivity(GastoInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "CONTABILIZAR")
            {
            }

            if (activity.Tag == "CONTRARECIBO")
            {
                //Cancelar Contrarecibo y desasociar de CPP títulos
                var CPPs = new List<GastoCuentaPorPagar>();
                // First pass: every "G" link's contrarecibo is detached from its payable and
                // deactivated, before any payable is touched in the second pass.
                CPPs = document.CuentasPorPagar.FindAll(i => i.Origen == "G");
                foreach (var item in CPPs)
                {
                    var CRSrv = new ContrareciboService(SessionID, Connection, Transaction);
                    var CRInfo = new ContrareciboInfo();
                    CRInfo = CRSrv.GetDetail(item.IdContrarecibo);
                    CRSrv.UnSetCPP(CRInfo);
                    CRSrv.Deactivate(item.IdContrarecibo);
                }

                CPPs = new List<GastoCuentaPorPagar>();
                // Second pass: each "G" payable has its statement charge cancelled, is
                // deactivated, and loses its link to the expense.
                CPPs = document.CuentasPorPagar.FindAll(i => i.Origen == "G");
                foreach (var item in CPPs)
                {
                    var CPPSrv = new CuentaPorPagarService(SessionID, Connection, Transaction);
                    var CPPInfo = new CuentaPorPagarInfo();
                    CPPInfo = CPPSrv.GetDetail(item.IdCuentaPorPagar);
                    CPPSrv.CancelarCargoEstadoCuenta(CPPInfo);
                    CPPSrv.Deactivate(item.IdCuentaPorPagar);
                    NoSetCPP(document.Identity, item.IdCuentaPorPagar);
                }
                // Releases the full per-line budget charge made by AfectarPresupuesto(gasto)
                // during the apply step.
                AfectarPresupuestoCNL(document);
            }

            if (activity.Tag == "COMPROBAR")
            {
                // The settlement is reversed first, while this in-memory document still carries
                // the tax amounts that it uses to re-charge the budget. UpdateComprobacionCNL then
                // sets those amounts to zero in the stored header.
                SaldandoDiferenciaCNL(document);
                UpdateComprobacionCNL(document);
            }

            if (activity.Tag == "APPLY")
            {
            }
        }
    }
}
