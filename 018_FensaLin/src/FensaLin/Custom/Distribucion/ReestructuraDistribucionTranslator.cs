/*
 * Turns an imported data set into a new distribution restructuring and schedules a follow-up job.
 * Transpiler reads the file name and schedule date from the input parameters and derives the
 * destination from the file name. It builds one detail per data row, then, under the system
 * session, inserts the restructuring and enqueues a REESTRUCTURA_UPDATE job in a single
 * transaction. The new restructuring ID is written back as the transpiler result. The Connection
 * and Transaction fields live only for one call and are disposed and reset in finally.
 */
using System;
using System.Data;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Miratix.Business.Translator;
using Miratix.Business.Ventas;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Queue.Services;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Tracing;

namespace FensaLin.Custom.Distribucion
{
    public class ReestructuraDistribucionTranslator : ITranspilator
    {
        #region Atributos
        private ReestructuraDistribucionFormato tf = new ReestructuraDistribucionFormato();
        #region Protected
        /// <summary>
        /// These are fields so that the catch and finally blocks can reach them. They are null
        /// between calls.
        /// </summary>
        protected IDbConnection Connection;
        protected IDbTransaction Transaction;
        #endregion
        #endregion


        public void Transpiler(TranspilerInfo transpiler)  
        {
            EventLog.WriteEntry("Transpiler data input Reestructura Distribucion", EventLogType.Information);
            // Validación de datos
            try
            {
                DataTable table = transpiler.DatasetInput.Data;   //Obtengo los datos del reporte
                // A missing or empty table fails before any connection is opened, so nothing is
                // written.
                if (table == null || table.Rows.Count == 0)
                {
                    throw new BusinessException("Conjunto de datos vacío");
                }
                SessionInfo sessionInfo = Server.Sessions.GetSystemSession();

                ReestructuraDistributionInfo reestructura = new ReestructuraDistributionInfo();
                DateTime fecha = DateTime.Now;
                // A field that merely contains FileName sets the name, so when several parameters
                // match, the last one wins.
                foreach (ParameterInfo item in transpiler.DatasetInput.Parameters)
                {
                    if (item.Field.Contains("FileName"))
                    {
                        reestructura.Nombre = item.Value;
                    }
    
                    if (item.Field == "Fecha")
                    {

                        // TryParse sets its out value to DateTime.MinValue on failure. An
                        // unparseable Fecha therefore schedules the job at MinValue, while a
                        // missing Fecha keeps the current time set above.
                        DateTime.TryParse(item.Value, out fecha);

                    }
                }
                // Dorrivan is checked before Onili. A name matching neither leaves Destino unset.
                if (reestructura.Nombre.IndexOf("Dorrivan", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    reestructura.Destino = "Dorrivan";
                }
                else if (reestructura.Nombre.IndexOf("Onili", StringComparison.OrdinalIgnoreCase) >= 0) 
                {
                    reestructura.Destino = "Onili";
                }

                // Datos de reestructura
                reestructura.Estatus = 'B';
                // The audit fields come from the system session's user, not from the user who
                // supplied the data.
                reestructura.UserCreate = sessionInfo.User.UserCreate;
                reestructura.UserUpdate = sessionInfo.User.UserUpdate;
                reestructura.CreateDate = DateTime.Now;
                reestructura.LastUpdate = DateTime.Now;
                reestructura.PCUpdate = sessionInfo.User.PCUpdate;

                // Datos detalle de reestructura
                foreach (DataRow row in table.Rows)
                {
                    ReestructuraDistribucionDetail resDet = new ReestructuraDistribucionDetail();

                    // Columns are read by position. Column 0 must convert to Int32, or the import
                    // stops before anything is written. Columns 1 to 4 are copied as text, and
                    // DBNull cells become empty strings through ToString.
                    resDet.IdCliente = Convert.ToInt32(row[0].ToString());
                    resDet.CodigoSucursal = row[1].ToString() == string.Empty ? string.Empty : row[1].ToString();
                    resDet.CodigoZona = row[2].ToString() == string.Empty ? string.Empty : row[2].ToString();
                    resDet.CodigoRuta = row[3].ToString() == string.Empty ? string.Empty : row[3].ToString();
                    resDet.CodigoFrecuencia = row[4].ToString() == string.Empty ? string.Empty : row[4].ToString();

                    reestructura.ReestructuraDetalle.Add(resDet);
                }
                
                // The connection and transaction open only after every row has been parsed, so a
                // bad row never reaches the database.
                Connection = DataServices.OpenConnection();
                Transaction = Connection.BeginTransaction();
                 
                ReestructuraDistribucionService service = new ReestructuraDistribucionService(sessionInfo.SessionID, Connection, Transaction);
                // The job reference and the transpiler result both read reestructura.ID after this
                // call, so the insert has to come first.
                service.ReestructuraInsert(reestructura, Connection, Transaction);

                var jobService = new JobService(sessionInfo.SessionID, Connection, Transaction);
                var parameters = new JObject();
                // The job parameter carries the current date as yyyy-MM-dd, while ScheduleDate
                // uses the imported Fecha, so the two can differ.
                parameters.Add("fecha", DateTime.Now.ToString("yyyy-MM-dd"));
                // Reference joins the current time formatted as yyyyMMddHHmm (twelve digits) with
                // the restructuring ID.
                var job = new Job
                   {
                       ReferenceDate = DateTime.Now,
                       Parameters = JsonConvert.SerializeObject(parameters),
                       Reference = DateTime.Now.ToString("yyyyMMddHHmm") + reestructura.ID.ToString(),
                       ScheduleDate = fecha
                   };
                // The job is enqueued on the same transaction, so it exists only if the
                // restructuring insert commits.
                jobService.EnqueueJob("REESTRUCTURA_UPDATE", job);

                Transaction.Commit();
               
                transpiler.Result = reestructura.ID.ToString();
            }
            catch (BusinessException ex)
            {
                // The null check covers failures that happen before the transaction is opened,
                // such as an empty table or a bad row.
                if (Transaction != null)
                    Transaction.Rollback();
                throw ex;
            }
            catch (Exception)
            {
                if (Transaction != null)
                    Transaction.Rollback();
                throw;
            }
            finally
            {
                // Disposing and then nulling both fields means the next call on this instance
                // starts with no connection or transaction.
                if (Transaction != null)
                    Transaction.Dispose();
                if (Connection != null)
                    Connection.Dispose();
                Transaction = null;
                Connection = null;
            }
        }

       
    }
}
