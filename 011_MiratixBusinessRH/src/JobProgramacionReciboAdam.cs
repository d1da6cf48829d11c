/*
 * Runs a programación of ADAM receipts identified by the job's Reference, on a connection it opens
 * itself and always closes in finally. For type "R" it loads the period's header and detail
 * receipt tables, activates a draft programación with its receipt count, then for each header row
 * imports the employee, builds a NominaAdamInfo and, depending on the programación's flags,
 * generates, stamps, sends and cancels that employee's receipt. Failures for one employee or one
 * step are saved with UpdateError and the loop moves on. Any other type downloads receipts and
 * stores the output as the observation. Cancelled programaciones are skipped.
 */
using Miratix.Kernel.Queue;
using System;
using System.Collections.Generic;
using System.Linq;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.RH
{
    public class JobProgramacionReciboAdam : IQueueable
    {
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            // The programación service works on this separately opened connection. The finally
            // block closes it whether the run completes, returns early or throws.
            IDbConnection conn = null;
            try
            {
                conn = DataServices.OpenConnection();
                var programacionService = new ProgramacionReciboAdamService(job.Session.SessionID, conn);
                var programacion = programacionService.GetDetail(job.Reference);

                // A cancelled programación ends the job without work; the finally still closes the
                // connection.
                if (programacion.Status == DocumentStatus.CANCELADO)
                    return;

                if (programacion.Tipo == "R")
                {
                    var empleadoSvc = new EmpleadoFacade();
                    var reciboSvc = new ReciboNominaAdamFacade();
                    // Header and detail tables are loaded once for the whole period; the detail
                    // rows are filtered per employee inside the loop.
                    var dtTit = reciboSvc.LoadReciboTit(job.Session.SessionID, programacion.IdEmpresaAdam, programacion.Compania, programacion.ClaseNomina, programacion.TipoNomina, programacion.Anio, programacion.Periodo);
                    var dtDet = reciboSvc.LoadReciboDet(job.Session.SessionID, programacion.IdEmpresaAdam, programacion.Compania, programacion.ClaseNomina, programacion.TipoNomina, programacion.Anio, programacion.Periodo);

                    // Only a draft gets its Recibos count set and is activated, so a rerun of an
                    // already active programación keeps its count but still processes every header
                    // row.
                    if (programacion.Status == DocumentStatus.BORRADOR)
                    {
                        programacion.Recibos = dtTit.Rows.Count;
                        programacionService.Update(programacion);
                        programacionService.Activate(programacion.Identity);
                    }
                    foreach (DataRow dr in dtTit.Rows)
                    {
                        // Any exception in this employee's block that is not caught by one of the
                        // step handlers below lands in the outer catch, which records it with
                        // employee id 0 and step "G" and continues with the next row.
                        try
                        {
                            //Importar Trabajador Desde ADAM
                            empleadoSvc.ImportarEmpleado(job.Session.SessionID, programacion.IdEmpresaAdam, programacion.Compania, dr["NumEmpleado"].ToString().Trim());
                            var empleado = empleadoSvc.GetDetailByCode(job.Session.SessionID, dr["NumEmpleado"].ToString(), programacion.IdSucursal);

                            var nominaInfo = new NominaAdamInfo();
                            nominaInfo.Fecha = DateTime.Now;
                            nominaInfo.Empleado = dr["NumEmpleado"].ToString();
                            nominaInfo.IdSucursal = programacion.IdSucursal;
                            nominaInfo.IdEmpleado = empleado.Identity;
                            nominaInfo.Nomina.IdEmpresaAdam = programacion.IdEmpresaAdam;
                            nominaInfo.Nomina.Compania = programacion.Compania;
                            nominaInfo.Nomina.ClaseNomina = programacion.ClaseNomina;
                            nominaInfo.Nomina.TipoNomina = programacion.TipoNomina;
                            nominaInfo.Nomina.Anio = programacion.Anio;
                            nominaInfo.Nomina.Periodo = programacion.Periodo;
                            nominaInfo.Tipo = "R";

                            // Substitutions are queried again for each employee with the same
                            // programación arguments. Sustituciones stays null when no rows come
                            // back.
                            var dtSustituciones = programacionService.GetProgramacionRecibosAdamSustitucion(programacion.Identity, programacion.FechaSys);
                            foreach (DataRow drS in dtSustituciones.Rows)
                            {
                                var sustitucion = new SustitucionInfo();
                                sustitucion.IdReciboNominaAdam = drS["IdReciboNominaAdam"].ToString();
                                sustitucion.Empleado = drS["Empleado"].ToString();

                                nominaInfo.Sustituciones = nominaInfo.Sustituciones ?? new List<SustitucionInfo>();
                                nominaInfo.Sustituciones.Add(sustitucion);
                            }

                            // Clone copies only the schema, so after ImportRow dtReciboTit holds
                            // just this employee's header row.
                            nominaInfo.dtReciboTit = dtTit.Clone();
                            nominaInfo.dtReciboTit.ImportRow(dr);
                            var trrDet = dtDet.AsEnumerable().Where(r => r["NumEmpleado"].ToString() == dr["NumEmpleado"].ToString());
                            // CopyToDataTable throws when the employee has no matching detail
                            // rows, which sends this employee to the outer catch.
                            nominaInfo.dtReciboDet = trrDet.CopyToDataTable();


                            //Generar el recibo
                            ReciboNominaAdamInfo iRecibo = null;

                            //Verificar si existe en localinfo
                            ReciboNominaAdamEmpleado ReciboEmpleado = reciboSvc.GetReciboNominaAdamEmpleado(job.Session.SessionID, programacion.Compania, programacion.ClaseNomina, programacion.TipoNomina, programacion.Anio, programacion.Periodo, empleado.Code, 0);
                            // When a receipt already exists for the employee and the employee
                            // appears among the substitutions, iRecibo stays null so a new receipt
                            // can be generated. Otherwise the existing receipt is loaded, and
                            // generation is skipped unless it is cancelled. Example: an existing,
                            // non-cancelled, non-substituted receipt is not regenerated, but the
                            // stamp, send and cancel steps still act on it when their flags are
                            // set.
                            if(ReciboEmpleado != null)
                            {
                                if (nominaInfo.Sustituciones?.Where(r => r.Empleado == ReciboEmpleado.NumTrabajador).Count() > 0) //si el recibo ya existente se estaa sustituyendo
                                {
                                    iRecibo = null;
                                }
                                else
                                {
                                    iRecibo = reciboSvc.GetDetail(job.Session.SessionID, ReciboEmpleado.IdReciboNominaAdam);
                                }
                            }
                        //Si ya existe el recibo no se genera
                        if ((iRecibo == null || iRecibo.Status == DocumentStatus.CANCELADO) && programacion.Generar)
                            {
                                // Generation runs only when there is no receipt, it is being
                                // substituted or it is cancelled, and Generar is set. A failure is
                                // saved with step "G" and leaves iRecibo unchanged, either null or
                                // the previously loaded receipt.
                                try
                                {
                                    iRecibo = reciboSvc.GenerarRecibo(job.Session.SessionID, programacion.IdSucursal, nominaInfo);
                                }
                                catch (Exception ex)
                                {
                                    programacionService.UpdateError(programacion, empleado.Identity, "Error al generar el recibo. " + ex.ToString(), "G");
                                }
                            }
                            //Timbrar el recibo
                            if (iRecibo != null && programacion.Timbrar)
                            {
                                // Stamping, sending and cancelling run in this fixed order, each
                                // only when iRecibo is not null and its flag is set. Each step has
                                // its own catch, so a failed step does not stop the next one; the
                                // steps are recorded as "T", "E" and "C".
                                try
                                {
                                    reciboSvc.TimbrarRecibo(job.Session.SessionID, iRecibo.Identity);
                                }
                                catch (Exception ex)
                                {
                                    programacionService.UpdateError(programacion, empleado.Identity, "Error al timbrar el recibo. " + ex.ToString(), "T");
                                }
                            }
                            //Enviar el recibo
                            if (iRecibo != null && programacion.Enviar)
                            {
                                try
                                {
                                    reciboSvc.EnviarRecibo(job.Session.SessionID, iRecibo.Identity, iRecibo.IdSucursal);
                                }
                                catch (Exception ex)
                                {
                                    programacionService.UpdateError(programacion, empleado.Identity, "Error al enviar el recibo. " + ex.ToString(), "E");
                                }
                            }
                            //Cancelar el recibo
                            if (iRecibo != null && programacion.Cancelar)
                            {
                                try
                                {
                                    // A receipt that is already cancelled is not cancelled again.
                                    if (iRecibo.Status != DocumentStatus.CANCELADO)
                                        reciboSvc.CancelarRecibo(job.Session.SessionID, iRecibo.Identity);
                                }
                                catch (Exception ex)
                                {
                                    programacionService.UpdateError(programacion, empleado.Identity, "Error al enviar el recibo. " + ex.ToString(), "C");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors at this level cannot be tied to a loaded employee, so they
                            // are recorded with employee id 0 and the employee number in the
                            // message.
                            programacionService.UpdateError(programacion, 0, "Error al consultar la información del empleado  " + dr["NumEmpleado"].ToString() + ". " + ex.ToString(), "G");
                        }
                    }

                }
                else
                {
                    var reciboSvc = new ReciboNominaAdamFacade();
                    // For non-"R" types the download output becomes the observation, then the
                    // programación is updated and activated whatever its current non-cancelled
                    // status.
                    var output = reciboSvc.DownloadRecibo(job.Session.SessionID, programacion.Compania, programacion.ClaseNomina, programacion.TipoNomina, programacion.Anio, programacion.Periodo);

                    programacion.Observacion = output;
                    programacionService.Update(programacion);
                    programacionService.Activate(programacion.Identity);
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-employee handling, such as loading the programación or
                // the tables, or Update and Activate, abort the job wrapped in a
                // BusinessException.
                throw new BusinessException("Ocurrió un problema al procesar la nómina", ex);
            }
            finally
            {
                DataServices.CloseConnection(conn);
            }
        }

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }
    }
}
