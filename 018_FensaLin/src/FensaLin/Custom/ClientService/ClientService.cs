/*
 * Runs the job-queue stored procedures behind ClientFacade, always on the connection and
 * transaction passed to the base Service, so the facade decides when they commit. LoadTareas reads
 * the jobs for one device name, EnqueueComprobante inserts a job, and UpdateJob writes every field
 * of a job back and reads its id. The inserted job names IntermediarioService as its class and
 * carries a JSON payload whose keys match the ones IntermediarioService.ExecuteTask parses. Each
 * failure is wrapped in a BusinessException carrying a Spanish message, with the original
 * exception inside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Newtonsoft.Json;
using Miratix.Kernel;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace FensaLin.Custom.ClientService
{
    public class ClientService : Miratix.Kernel.Service
    {
        public ClientService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction)
        {

        }

        public List<JobClientServiceInfo> LoadTareas(string deviceName)
        {
            try
            {
                // The ClientsServiceDevice procedure filters by the device name given as its only
                // parameter.
                StoredProcedure spLoadTareas = new StoredProcedure("dbo", "ClientsServiceDevice", base.Connection, base.Transaction);
                spLoadTareas.Parameters.Add("@DeviceName", DbType.String).Value = deviceName;
                DataTable table = spLoadTareas.GetTable();

                // Each row of the returned table becomes one JobClientServiceInfo.
                return table.ToList<JobClientServiceInfo>();
            }
            catch (Exception ex) { throw new BusinessException("Error al cargar las tareas", ex); }
        }

        public void EnqueueComprobante(string serie, int folio, int idServidorSmpt, string correo)
        {
            try
            {
                // The keys must match the lookups in IntermediarioService.ExecuteTask; for serie
                // "A", folio 15 and server 2 the JSON is
                // {"Serie":"A","Folio":15,"IdServidorSMTP":2,"Correo":...}.
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("Serie", serie);
                data.Add("Folio", folio);
                data.Add("IdServidorSMTP", idServidorSmpt);
                data.Add("Correo", correo);

                StoredProcedure spInsertJobClientService = new StoredProcedure("dbo", "JobClientsServiceINS", base.Connection, base.Transaction);
                // A new GUID on each call gives every job a distinct Reference, so enqueueing the
                // same serie and folio twice creates two jobs.
                spInsertJobClientService.Parameters.Add("@Reference", DbType.String).Value = Guid.NewGuid().ToString();
                // The assembly and type names are stored as data on the job row; DeviceName is not
                // passed on insert.
                spInsertJobClientService.Parameters.Add("@Assembly", DbType.String).Value = "FensaLin.Custom";
                spInsertJobClientService.Parameters.Add("@ClassName", DbType.String).Value = "FensaLin.Custom.Contabilidad.IntermediarioService";
                spInsertJobClientService.Parameters.Add("@Parameters", DbType.String).Value = JsonConvert.SerializeObject(data);
                spInsertJobClientService.Execute();
            }
            catch (Exception ex) { throw new BusinessException("Error al encolar el envio del comprobante", ex); }
        }

        public JobClientServiceInfo UpdateJob(JobClientServiceInfo info)
        {
            try
            {
                StoredProcedure spUpdateJobClientsService = new StoredProcedure("dbo", "JobClientsServiceUPD", base.Connection, base.Transaction);
                // InputOutput lets the procedure return an id, which is read back once Execute has
                // run.
                spUpdateJobClientsService.Parameters.Add("@IdJobClientService", DbType.Int32, ParameterDirection.InputOutput).Value = info.IdJobClientService;
                spUpdateJobClientsService.Parameters.Add("@DeviceName", DbType.String).Value = info.DeviceName;
                spUpdateJobClientsService.Parameters.Add("@Reference", DbType.String).Value = info.Reference;
                spUpdateJobClientsService.Parameters.Add("@Assembly", DbType.String).Value = info.Assembly;
                spUpdateJobClientsService.Parameters.Add("@ClassName", DbType.String).Value = info.ClassName;
                spUpdateJobClientsService.Parameters.Add("@Completed", DbType.Boolean).Value = info.Completed;
                spUpdateJobClientsService.Parameters.Add("@Parameters", DbType.String).Value = info.Parameters;
                spUpdateJobClientsService.Parameters.Add("@Error", DbType.Boolean).Value = info.Error;
                spUpdateJobClientsService.Parameters.Add("@ErrorText", DbType.String).Value = info.ErrorText;
                spUpdateJobClientsService.Parameters.Add("@TimeStart", DbType.DateTimeOffset).Value = info.TimeStart;
                spUpdateJobClientsService.Parameters.Add("@TimeEnd", DbType.DateTimeOffset).Value = info.TimeEnd;
                spUpdateJobClientsService.Execute();

                // The output value is cast straight to int, so the procedure must return an Int32
                // here.
                info.IdJobClientService = (int)spUpdateJobClientsService.Parameters["@IdJobClientService"].Value;

                return info;
            }
            catch (BusinessException ex) { throw ex; }
            catch (Exception ex) { throw new BusinessException("Error al actualizar el job", ex); }
        }
    }
}
