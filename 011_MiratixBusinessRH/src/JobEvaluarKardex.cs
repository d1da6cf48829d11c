/*
 * Evaluates kardex over a date range in Execute, and in Enqueue saves single-day evaluations for
 * pending employee dates. Enqueue asks ChecadorFacade for pending dates as of one day before now
 * and saves one evaluation per returned row. Execute finds the evaluation through the job's
 * Reference read as an integer, clears four service caches, processes transactions day by day from
 * FechaIni to FechaFin, then sets the status from the details' errors and saves it. Both methods
 * let BusinessException through and wrap any other exception in a BusinessException.
 */
using System;
using System.Data;
using System.Linq;
using Miratix.Kernel.Queue;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;

namespace Miratix.Business.RH
{
    public class JobEvaluarKardex : IQueueable
    {
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                int idEvaluacion = 0;
                // A Reference that is not a number, or is "0", leaves idEvaluacion at 0, and the
                // job is rejected with a BusinessException.
                int.TryParse(job.Reference, out idEvaluacion);
                if (idEvaluacion == 0) throw new BusinessException("Evaluación de kardex no identificada bajo la referencia " + job.Reference);

                var evaluacionService = new EvaluacionKardexFacade();
                var evaluacion = evaluacionService.GetDetail(job.Session.SessionID, idEvaluacion);

                //Limpiar cache
                var empleadoSvc = new EmpleadoService();
                // All four caches are cleared before the first day is processed, each through its
                // own new service instance.
                empleadoSvc.ClearCache();

                var turnoSvc = new TurnoService();
                turnoSvc.ClearCache();

                var horarioSvc = new HorarioService();
                horarioSvc.ClearCache();

                var empresaSvc = new EmpresaService();
                empresaSvc.ClearCache();

                var fechaAProcesar = evaluacion.FechaIni.Date;
                var lastFecha = evaluacion.FechaFin.Date;
                DateTime nextfecha;

                // Because this is a do-while, the start day is processed even when FechaFin is
                // earlier than FechaIni. Example: FechaIni day 1 and FechaFin day 3 process days
                // 1, 2 and 3; after day 3 nextfecha is day 4, which is past day 3, so the loop
                // stops.
                do
                {
                    //Procesar transacciones del empleados
                    evaluacionService.ProcesarTransacciones(job.Session.SessionID, evaluacion, fechaAProcesar);

                    nextfecha = fechaAProcesar.AddDays(1);
                    fechaAProcesar = nextfecha;

                } while (nextfecha <= lastFecha);

                // Details are read from the same evaluacion object that was passed to every
                // ProcesarTransacciones call; a single detail with Error set makes the status "E",
                // otherwise it is "T".
                var errorsFound = evaluacion.Details.Where(d => d.Error).Count();
                evaluacion.Estatus = errorsFound > 0 ? "E" : "T"; //Si se encontraron errores en las fechas a procesar se de deja un estatus erroneo
                evaluacionService.Update(job.Session.SessionID, evaluacion);
            }
            catch (BusinessException ex)
            {
                // Business errors are rethrown as BusinessException; only other exceptions get the
                // generic wrapping below.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al procesar la evaluación del kardex", ex);
            }
        }

        public const string TAG = "RH_EVALAUCION_KARDEX";
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            try
            {
                SessionInfo session = Miratix.Kernel.Server.Sessions.GetSystemSession();
                var checadorFacade = new ChecadorFacade();
                // Rows must carry a DateTime "Fecha" and an int "IdEmpleado"; a failed cast
                // reaches the generic catch and is wrapped.
                var datesToProcess = checadorFacade.GetFechaPendientes(session.SessionID, DateTime.Now.AddDays(-1));

                if (datesToProcess != null)
                {
                    var evaluacionService = new EvaluacionKardexFacade();
                    foreach (DataRow r in datesToProcess.Rows)
                    {
                        // Each row becomes a one-day evaluation (FechaIni equals FechaFin) with
                        // checada and kardex regeneration turned on. A null table saves nothing.
                        var evaluacion = new EvaluacionKardexInfo();
                        evaluacion.FechaIni = (DateTime)r["Fecha"];
                        evaluacion.FechaFin = (DateTime)r["Fecha"];
                        evaluacion.IdEmpleado = (int)r["IdEmpleado"];
                        evaluacion.RegenerarChecada = true;
                        evaluacion.RegenerarKardex = true;

                        evaluacionService.Update(session.SessionID, evaluacion);
                    }
                }
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la tarea de procesamiento de transacciones", ex);
            }
        }
    }
}
