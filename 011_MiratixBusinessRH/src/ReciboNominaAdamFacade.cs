/*
 * Builds payroll receipts from ADAM payroll data and drives them through stamping, sending and
 * cancelling. GenerarRecibo reads receipt header and detail tables from a per-company ADAM data
 * source registered by LoadConnectionAdam. Then, on the default connection and in one transaction,
 * it creates one or more ReciboNomina documents, links them as details of a ReciboNominaAdamInfo
 * and starts its workflow. TimbrarRecibo later stamps each linked ReciboNomina in its own
 * transaction and records the outcome. The remaining methods open a connection, delegate to
 * ReciboNominaAdamService and close the connection.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.IO;
using Miratix.Kernel.Common;
using Microsoft.Reporting.WebForms;
using System.Data;
using System.Linq;
using System.Collections.Generic;

namespace Miratix.Business.RH
{
    public class ReciboNominaAdamFacade : DocumentFacade<ReciboNominaAdamInfo, ReciboNominaAdamDetail, ReciboNominaAdamService>
    {
        public ReciboNominaAdamFacade() : base(new ReciboNominaAdamService()) { }

        /// <summary>
        /// Opens no connection; the service is built from the current Connection and Transaction
        /// member values and is only asked to create a NominaAdamInfo.
        /// </summary>
        public NominaAdamInfo CreateNominaAdam(Guid sessionID)
        {
            ValidateSession(sessionID);
            NominaAdamInfo nomina = null;
            try
            {
                Service = new ReciboNominaAdamService(sessionID, Connection, Transaction);
                nomina = Service.CreateNominaAdam();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            return nomina;
        }

        /// <summary>
        /// Registers a SQL data source under name, with the given connection string and a page size
        /// of 15, so that DataServices.OpenConnection(name) can reach it. Any exception from
        /// building or adding the source is discarded, and the caller goes on to open the
        /// connection anyway.
        /// </summary>
        private void LoadConnectionAdam(string name, string cadenaConexion)
        {
            try
            {

                DataSource ds = new DataSource(name);
                ds.Provider = DataProvider.Sql;
                ds.ConnectionString = cadenaConexion;
                ds.PageSize = 15;
                DataServices.AddDataSource(ds);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Turns one employee's ADAM payroll data into stored receipts. Tipo R yields one
        /// ReciboNomina; any other Tipo splits the detail rows into indemnización, deduction and
        /// debt tables, yields up to two receipts and applies the debts against them. nominaAdam is
        /// modified in place: its tables, Compania and DataTiposPerDed are filled, ClaseNomina is
        /// cleared for F, and dtReciboDet ends up holding the last subset used.
        /// </summary>
        public ReciboNominaAdamInfo GenerarRecibo(Guid sessionID, int idSucursal, NominaAdamInfo nominaAdam)
        {
            ValidateSession(sessionID);
            ReciboNominaAdamInfo recibo = null;
            try
            {
                // The ADAM read runs only when no header rows are loaded yet, so a caller can pass
                // tables it already filled and skip the second data source entirely.
                if (nominaAdam.dtReciboTit == null || nominaAdam.dtReciboTit.Rows.Count == 0)
                {
                    EmpresaAdamFacade facade = new EmpresaAdamFacade();
                    EmpresaAdamInfo empresaAdam = facade.GetDetail(sessionID, nominaAdam.Nomina.IdEmpresaAdam, true);
                    LoadConnectionAdam(empresaAdam.Nombre, empresaAdam.CadenaConexion);
                    var Service = new ADAMService(sessionID, Connection, Transaction);
                    // Opens the named ADAM source, not the default one; this connection has no
                    // transaction and is closed before the default connection is opened below.
                    Connection = DataServices.OpenConnection(empresaAdam.Nombre);
                    ReciboNominaAdamService nmService = new ReciboNominaAdamService(sessionID, Connection);
                    // Only R and F load tables; any other Tipo leaves dtReciboTit and dtReciboDet
                    // as they were.
                    if (nominaAdam.Tipo == "R")
                    {
                        nominaAdam.dtReciboTit = nmService.LoadReciboTit(
                            nominaAdam.Nomina.Compania, nominaAdam.Nomina.ClaseNomina, nominaAdam.Nomina.TipoNomina, nominaAdam.Nomina.Anio, nominaAdam.Nomina.Periodo, nominaAdam.Empleado);
                        nominaAdam.dtReciboDet = nmService.LoadReciboDet(
                            nominaAdam.Nomina.Compania, nominaAdam.Nomina.ClaseNomina, nominaAdam.Nomina.TipoNomina, nominaAdam.Nomina.Anio, nominaAdam.Nomina.Periodo, nominaAdam.Empleado);
                    }
                    else if (nominaAdam.Tipo == "F")
                    {
                        // For F the class is emptied, and recibo.ClaseNomina below copies that
                        // empty value; the finiquito loads use Fecha and NoLiquidacion in place of
                        // Anio and Periodo.
                        nominaAdam.Nomina.ClaseNomina = string.Empty;
                        nominaAdam.dtReciboTit = nmService.LoadFiniquitoTit(nominaAdam.Nomina.Compania, nominaAdam.Nomina.TipoNomina, nominaAdam.Fecha, nominaAdam.Empleado, nominaAdam.NoLiquidacion);
                        nominaAdam.dtReciboDet = nmService.LoadFinquitoDet(nominaAdam.Nomina.Compania, nominaAdam.Nomina.TipoNomina, nominaAdam.Fecha, nominaAdam.Empleado, nominaAdam.NoLiquidacion);
                    }
                    DataServices.CloseConnection(Connection);
                }
                // From here all writes go to the default connection in a single transaction. Any
                // exception below, including the BusinessExceptions for unpaid debt, rolls back
                // every receipt created in this call.
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new ReciboNominaAdamService(sessionID, Connection, Transaction);
                    // Compania and its DataTiposPerDed are cached on nominaAdam, so only the first
                    // call with a given object looks them up; a later call reuses them even if
                    // idSucursal differs.
                    if (nominaAdam.Compania == null)
                    {
                        CompaniaService companiaService = new CompaniaService(sessionID, Connection, Transaction);
                        nominaAdam.Compania = companiaService.Create();
                        companiaService.GetDetail(idSucursal, nominaAdam.Nomina.Compania, nominaAdam.Compania, true);
                        TipoPerDedService tperdedService = new TipoPerDedService(sessionID, Connection, Transaction);
                        nominaAdam.DataTiposPerDed = tperdedService.LoadByCompania(nominaAdam.Compania.Identity, idSucursal);
                    }
                      
                    recibo = new ReciboNominaAdamInfo();
                    recibo.Compania = nominaAdam.Nomina.Compania;
                    recibo.ClaseNomina = nominaAdam.Nomina.ClaseNomina;
                    recibo.TipoNomina = nominaAdam.Nomina.TipoNomina;
                    recibo.Anio = nominaAdam.Nomina.Anio;
                    recibo.Periodo = nominaAdam.Nomina.Periodo;
                    recibo.NumTrabajador = nominaAdam.Empleado;
                    recibo.FechaLiquidacion = nominaAdam.Fecha;
                    recibo.NumeroLiquidacion = nominaAdam.NoLiquidacion;
                    recibo.TipoRecibo = nominaAdam.Tipo;
                    recibo.IdSucursal = idSucursal;
                    // Regular payroll: the whole detail table becomes one receipt, with false as
                    // the third GenerarComprobante argument. The saved receipt's Identity and
                    // FechaSys are then linked as an added detail.
                    if (nominaAdam.Tipo == "R")
                    {
                        ReciboNominaService reciboService = new ReciboNominaService(sessionID, Connection, Transaction);
                        ReciboNominaInfo reciboNomina = reciboService.Create();
                        Service.GenerarComprobante(reciboNomina, nominaAdam, false);
                        recibo.Trabajador = reciboNomina.Trabajador;
                        reciboNomina = reciboService.Update(reciboNomina);
                        ReciboNominaAdamDetail detail = new ReciboNominaAdamDetail();
                        detail.SetAdded();
                        detail.IdReciboNomina = reciboNomina.Identity;
                        detail.FechaReciboNomina = reciboNomina.FechaSys;
                        recibo.Details.Add(detail);
                    }
                    else 
                    {
                        // These two concept lists decide which table each detail row goes to; they
                        // are loaded once per call for the compania and sucursal.
                        ConceptoAdamService cService = new ConceptoAdamService(sessionID, Connection, Transaction);
                        List<ConceptoAdamInfo> cIndemnizacion = cService.GetConceptoIndemnizacion(nominaAdam.Compania.Identity, idSucursal);
                        List<ConceptoAdamInfo> cDeudorInterno = cService.GetConceptoDeudorInterno(nominaAdam.Compania.Identity, idSucursal);

                        DataTable dtPercepcion = nominaAdam.dtReciboDet.Clone();
                        DataTable dtDeduccion = nominaAdam.dtReciboDet.Clone();
                        DataTable dtAdeudo = nominaAdam.dtReciboDet.Clone();
                        // A concept found in the deudor list goes to dtAdeudo even if it is also
                        // an indemnización; otherwise indemnización rows go to dtPercepcion and
                        // all other rows to dtDeduccion. Example: with concepts 10, 20 and 30,
                        // where 10 is indemnización and 20 is deudor, the rows land in percepción,
                        // adeudo and deducción respectively.
                        foreach (DataRow row in nominaAdam.dtReciboDet.Rows)
                        {
                            // int.Parse throws on a NumConcepto that is not a whole number, and
                            // that exception rolls back the whole call.
                            int numConcepto = int.Parse(row["NumConcepto"].ToString());
                            ConceptoAdamInfo concepto = cIndemnizacion.Where(r => r.Concepto == numConcepto).FirstOrDefault();
                            ConceptoAdamInfo conceptoDeudor = cDeudorInterno.Where(r => r.Concepto == numConcepto).FirstOrDefault();
                            DataRow newRow = null;
                            if (conceptoDeudor != null)
                            {
                                newRow = dtAdeudo.NewRow();
                                // The row is added first and its values are copied in by CloneRow
                                // afterwards; this runs for every source row, so the three tables
                                // together hold each detail row exactly once.
                                dtAdeudo.Rows.Add(newRow);
                            }
                            else if (concepto != null)
                            {
                                newRow = dtPercepcion.NewRow();
                                dtPercepcion.Rows.Add(newRow);
                            }
                            else
                            {
                                newRow = dtDeduccion.NewRow();
                                dtDeduccion.Rows.Add(newRow);
                            }
                            DataTableUtils.CloneRow(nominaAdam.dtReciboDet, row, ref newRow);
                        }

                        // The indemnización receipt is built with true as the third argument, and
                        // debts are applied only when GenerarComprobante produced at least one
                        // detail.
                        if (dtPercepcion.Rows.Count > 0)
                        {
                            nominaAdam.dtReciboDet = dtPercepcion;
                            ReciboNominaService reciboService = new ReciboNominaService(sessionID, Connection, Transaction);
                            ReciboNominaInfo reciboPercepcion = reciboService.Create();
                            reciboPercepcion.IdSucursal = idSucursal;
                            Service.GenerarComprobante(reciboPercepcion, nominaAdam, true);
                            if (reciboPercepcion.Details.Count > 0)
                            {
                                DataTable dtIndemnizacion = dtAdeudo.Clone();
                                decimal total = 0;
                                // Debts are taken in row order until they reach the receipt total.
                                // Example: with a total of 1000 and debts of 300, 500 and 400, the
                                // first two are copied whole and zeroed in dtAdeudo, for a running
                                // total of 800. The third would overflow, so 200 is copied, 1200 -
                                // 1000 = 200 stays in dtAdeudo, and the loop stops.
                                foreach (DataRow row in dtAdeudo.Rows)
                                {
                                    if ((total + (decimal)row["Importe"]) <= reciboPercepcion.Total)
                                    {
                                        total = total + (decimal)row["Importe"];
                                        DataRow newRow = dtIndemnizacion.NewRow();
                                        // The copy is made before the source is zeroed, so the new
                                        // row keeps the full amount while dtAdeudo is left with 0.
                                        // The (decimal) unboxing requires Importe to be a decimal
                                        // column.
                                        DataTableUtils.CloneRow(dtIndemnizacion, row, ref newRow);
                                        row["Importe"] = 0m;
                                        dtIndemnizacion.Rows.Add(newRow);
                                    }
                                    else
                                    {
                                        DataRow newRow = dtIndemnizacion.NewRow();
                                        DataTableUtils.CloneRow(dtIndemnizacion, row, ref newRow);
                                        // The copied part is whatever still fits under the total;
                                        // the source row keeps the remainder for the deduction
                                        // receipt or for the leftover check below.
                                        newRow["Importe"] = reciboPercepcion.Total - total;
                                        row["Importe"] = (total + (decimal)row["Importe"]) - reciboPercepcion.Total;
                                        dtIndemnizacion.Rows.Add(newRow);
                                        break;
                                    }
                                }
                                // Only the applied part goes into this receipt; dtAdeudo keeps the
                                // leftovers, including zeroed rows.
                                Service.LoadDeducciones(reciboPercepcion, dtIndemnizacion, nominaAdam.Empleado, nominaAdam);
                                recibo.Trabajador = reciboPercepcion.Trabajador;
                                reciboPercepcion = reciboService.Update(reciboPercepcion);
                                ReciboNominaAdamDetail detail = new ReciboNominaAdamDetail();
                                detail.SetAdded();
                                detail.IdReciboNomina = reciboPercepcion.Identity;
                                detail.FechaReciboNomina = reciboPercepcion.FechaSys;
                                recibo.Details.Add(detail);
                            }
                        }

                        // With no deduction rows, nothing else can absorb the debt, so any
                        // leftover Importe above zero aborts the whole call. Sum over no rows
                        // returns DBNull, which is treated as nothing owed.
                        if (dtDeduccion.Rows.Count == 0)
                        {
                            object sumAdeudo = dtAdeudo.Compute("Sum(Importe)", string.Empty);
                            if (sumAdeudo != System.DBNull.Value && (decimal)sumAdeudo > 0)
                                throw new BusinessException("Importe adeudo pendiente por saldar");
                        }

                        // The deduction receipt takes everything still in dtAdeudo, including rows
                        // zeroed above; if it ends up with no details, the same leftover check
                        // applies.
                        if (dtDeduccion.Rows.Count > 0)
                        {
                            nominaAdam.dtReciboDet = dtDeduccion;
                            ReciboNominaService reciboService = new ReciboNominaService(sessionID, Connection, Transaction);
                            ReciboNominaInfo reciboDeduccion = reciboService.Create();
                            reciboDeduccion.IdSucursal = idSucursal;
                            Service.GenerarComprobante(reciboDeduccion, nominaAdam, false);
                            if (reciboDeduccion.Details.Count > 0)
                            {
                                Service.LoadDeducciones(reciboDeduccion, dtAdeudo, nominaAdam.Empleado, nominaAdam);
                                recibo.Trabajador = reciboDeduccion.Trabajador;
                                reciboDeduccion = reciboService.Update(reciboDeduccion);
                                ReciboNominaAdamDetail detail = new ReciboNominaAdamDetail();
                                detail.SetAdded();
                                detail.IdReciboNomina = reciboDeduccion.Identity;
                                detail.FechaReciboNomina = reciboDeduccion.FechaSys;
                                recibo.Details.Add(detail);
                            }
                            else
                            {                                
                                object sumObject;
                                sumObject = dtAdeudo.Compute("Sum(Importe)", string.Empty);
                                if (sumObject != System.DBNull.Value && (decimal)sumObject > 0)
                                    throw new BusinessException("Importe adeudo pendiente por saldar");
                            }
                        }                        
                    }

                    // Saves the header with its linked details, activates it and moves it to the
                    // document type's start step, all before the single commit.
                    recibo = Service.Update(recibo);
                    Service.Activate(recibo.Identity);
                    Service.NextStep(recibo.Identity, Service.GetDocumentType().StartStep.IdWorkflowStep);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return recibo;
        }

        /// <summary>
        /// Reads ADAM header rows for a payroll period without a transaction, passing null where
        /// GenerarRecibo passes an employee. The empty default table is returned if the read does
        /// not complete.
        /// </summary>
        public DataTable LoadReciboTit(Guid sessionID, int idEmpresaAdam, string compania, string claseNomina, string tipoNomina, int anio, int periodo)
        {
            DataTable tit = new DataTable();
            try
            {
                EmpresaAdamFacade facade = new EmpresaAdamFacade();
                EmpresaAdamInfo empresaAdam = facade.GetDetail(sessionID, idEmpresaAdam, true);
                LoadConnectionAdam(empresaAdam.Nombre, empresaAdam.CadenaConexion);
                Connection = DataServices.OpenConnection(empresaAdam.Nombre);
                ReciboNominaAdamService nmService = new ReciboNominaAdamService(sessionID, Connection);
                tit = nmService.LoadReciboTit(compania, claseNomina, tipoNomina, anio, periodo, null);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tit;
        }

        /// <summary>
        /// Counterpart of LoadReciboTit for detail rows, with the same data source setup and a null
        /// employee.
        /// </summary>
        public DataTable LoadReciboDet(Guid sessionID, int idEmpresaAdam, string compania, string claseNomina, string tipoNomina, int anio, int periodo)
        {
            DataTable det = new DataTable();
            try
            {
                EmpresaAdamFacade facade = new EmpresaAdamFacade();
                EmpresaAdamInfo empresaAdam = facade.GetDetail(sessionID, idEmpresaAdam, true);
                LoadConnectionAdam(empresaAdam.Nombre, empresaAdam.CadenaConexion);
                Connection = DataServices.OpenConnection(empresaAdam.Nombre);
                ReciboNominaAdamService nmService = new ReciboNominaAdamService(sessionID, Connection);
                det = nmService.LoadReciboDet(compania, claseNomina, tipoNomina, anio, periodo, null);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return det;
        }

        /// <summary>
        /// Stamps each ReciboNomina linked as a detail, each in its own transaction, then records
        /// the outcome on the ADAM receipt.
        /// </summary>
        public void TimbrarRecibo(Guid sessionID, string idReciboNominaAdam)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                bool ok = false;
                string error = string.Empty;
                try
                {
                    ReciboNominaAdamService service = new ReciboNominaAdamService(sessionID, Connection, Transaction);
                    ReciboNominaAdamInfo reciboNominaAdam = service.GetDetail(idReciboNominaAdam);
                    // A failure ends ForEach: receipts already committed stay stamped, the failing
                    // one is rolled back and later ones are not attempted. Example: three details
                    // with the second one failing leave one receipt stamped and ok still false.
                    reciboNominaAdam.Details.ForEach(item =>
                    {
                        Transaction = Connection.BeginTransaction();
                        var rnService = new ReciboNominaService(sessionID, Connection, Transaction);
                        var rnInfo = rnService.GetDetail(item.IdReciboNomina);
                        rnService.TimbrarRecibo(rnInfo);
                        Transaction.Commit();
                    });
                    ok = true;
                }
                catch (Exception ex)
                {
                    // The full exception text, including the stack trace, is what gets passed to
                    // UpdateTimbrado.
                    error = ex.ToString();
                    Transaction.Rollback();
                    throw ex;
                }
                finally 
                {
                    // Runs on both success and failure, before the outer catch. It uses a service
                    // without a transaction, after any rollback, so the recorded status sits
                    // outside the rolled-back work.
                    Service = new ReciboNominaAdamService(sessionID, Connection);
                    Service.UpdateTimbrado(idReciboNominaAdam, ok, error);
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Delegates sending to the service on a connection with no transaction begun here.
        /// </summary>
        public void EnviarRecibo(Guid sessionID, string idReciboNominaAdam, int idSucursal)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ReciboNominaAdamService(sessionID, Connection, Transaction);
                Service.EnviarRecibo(idReciboNominaAdam);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// The service's cancellation changes commit together, or are all rolled back if it throws.
        /// </summary>
        public void CancelarRecibo(Guid sessionID, string idReciboNominaAdam)
        {
            ValidateSession(sessionID);
            string error = string.Empty;
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new ReciboNominaAdamService(sessionID, Connection, Transaction);
                    Service.CancelarReciboNominaAdam(idReciboNominaAdam);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Looks up an employee entry by payroll keys, worker number and liquidation number;
        /// returns null if the lookup does not complete.
        /// </summary>
        public ReciboNominaAdamEmpleado GetReciboNominaAdamEmpleado(Guid sessionID, string compania, string claseNomina, string tipoNomina, int anio, int periodo, string numTrabajador, int numeroLiquidacion)
        {
            ValidateSession(sessionID);
            ReciboNominaAdamEmpleado empleado = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ReciboNominaAdamService(sessionID, Connection, Transaction);
                empleado = Service.GetReciboNominaAdamEmpleado(compania, claseNomina, tipoNomina, anio, periodo, numTrabajador, numeroLiquidacion);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return empleado;
        }

        /// <summary>
        /// Asks the service for a receipt id from the payroll keys alone, with no employee; returns
        /// an empty string by default.
        /// </summary>
        public string DownloadRecibo(Guid sessionID, string compania, string claseNomina, string tipoNomina, int anio, int periodo)
        {
            ValidateSession(sessionID);
            string idRecibo = string.Empty;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ReciboNominaAdamService(sessionID, Connection, Transaction);
                idRecibo = Service.DownloadRecibo(compania, claseNomina, tipoNomina, anio, periodo);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return idRecibo;
        }

        /// <summary>
        /// Reads receipt data by employee number and date on the default connection; tabla stays
        /// null if the read does not complete.
        /// </summary>
        public System.Data.DataTable LoadComprobanteEmpleado(Guid sessionID, string numEmpleado, DateTime fecha)
        {
            ValidateSession(sessionID);
            DataTable tabla = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ReciboNominaAdamService(sessionID, Connection, Transaction);
                tabla = Service.LoadComprobanteEmpleado(numEmpleado, fecha);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tabla;
        }
    }
}
