/*
 * Queued job that, for each active company returned for the job's user, calls
 * CancelacionSolicitudFacade.DownloadPeticionesPendientes. Execute lists companies through
 * Accounting.fxEmpresasLST on the job's connection, maps the rows to EmpresaInfo and calls
 * ConsultarAceptacionReachzo per company. That call receives only the session ID and company ID,
 * not the job's connection or transaction. A failure for one company is logged and the loop moves
 * on. Enqueue uses the system session to schedule a new job under TAG with empty parameters.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Tracing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace Miratix.Business.Contabilidad
{
    public class JobAceptacionRechazo : IQueueable
    {
        public const string TAG = "ACCOUNTING_ACEPTACION_RECHAZO";

        #region Interface Memnbers

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                FunctionSQL fxEmpresas = new FunctionSQL("Accounting", "fxEmpresasLST", connection, transaction);
                fxEmpresas.Parameters.Add("@IdUsuario", DbType.Int32).Value = job.Session.User.Identity;
                fxEmpresas.Parameters.Add("@IdSucursal", DbType.Int32).Value = 0;

                
                DataTable LstEmpresas = fxEmpresas.GetTable();
                List<EmpresaInfo> companyList = LstEmpresas.ToList<EmpresaInfo>();

                foreach (JobAceptacionRechazo.EmpresaInfo company in companyList)
                {
                    // Inactive companies are skipped without any log entry.
                    if (company.Activo)
                    {
                        try
                        {
                            ConsultarAceptacionReachzo(job.Session.SessionID, company.ID);
                        }
                        catch (Exception ex)
                        {
                            // Logging instead of rethrowing keeps one company's failure from
                            // stopping the rest. The entry names the company by Nombre and RFC and
                            // includes the full exception text.
                            Miratix.Kernel.Tracing.EventLog.WriteEntry("Error en la consulta de comprobantes fiscales pendientes de atuorizar o rechazar de la empresa " + company.Nombre + " con el RFC " + company.RFC + "\r\n" + ex.ToString(), EventLogType.Error);
                        }
                    }
                }


            }
            catch (BusinessException ex)
            {
                // Business errors from the listing pass through as is, while anything else is
                // wrapped in a BusinessException below.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error en la consulta de comprobantes fiscales pendientes de atuorizar o rechazar", ex);
            }
        }

        #endregion

        #region private function

        public void ConsultarAceptacionReachzo(Guid sessionID, int idCompany)
        {
            try
            {
                CancelacionSolicitudFacade jcomprobante = new CancelacionSolicitudFacade();
                jcomprobante.DownloadPeticionesPendientes(sessionID, idCompany);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los comprobantes fiscales pendientes de atuorizar o rechazar", ex);
            }
        }

       

        #endregion

        #region Encolar Job

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            try
            {
                var sessionID = SystemSession.SessionID;
                JobService jobService = new JobService(sessionID, connection, transaction);

                Job job = new Job();
                job.ReferenceDate = DateTime.Now;
                job.Parameters = string.Empty;
                // The reference is the current time formatted as yyyyMMddHHmm (twelve digits,
                // precise to the minute) followed by schedule.Identity. Two enqueues for one
                // schedule within the same minute therefore share a reference.
                job.Reference = DateTime.Now.ToString("yyyyMMddHHmm") + schedule.Identity;
                job.ScheduleDate = DateTimeOffset.Now;

                jobService.EnqueueJob(JobAceptacionRechazo.TAG, job);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {

                throw new BusinessException("Error al encolar el job ACCOUNTING_ACEPTACION_RECHAZO", ex);
            }
        }

        #endregion
        #region class

        /// <summary>
        /// Row shape for the fxEmpresasLST results, filled by ToList. Execute reads only ID,
        /// Activo, Nombre and RFC.
        /// </summary>
        public class EmpresaInfo
            {
            public int ID { get; set; }
            public string Codigo { get; set; }
            public bool Activo { get; set; }
            public string Nombre { get; set; }
            public string RFC { get; set; }
            public string RazonSocial { get; set; }
        }
        #endregion
    }
}
