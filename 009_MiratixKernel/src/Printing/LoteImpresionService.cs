/*
 * Records print batches in the database, links each one to a queued job, and reads batches back
 * with their status and file list. Create inserts the batch header and stores the new ID on the
 * caller's parameters. It then serializes those parameters to JSON as a job through JobService,
 * links the job's ID back to the batch, and rereads the batch with GetDetail. SetFiles and
 * GetFiles store and recover file names as one pipe-separated string, so names must not contain
 * '|'. Every call uses the service's Connection and Transaction, and each public method rethrows
 * any failure as a BusinessException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Queue;
using Newtonsoft.Json;

namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Maneja Lotes de impresión
    /// </summary>
    public class LoteImpresionService : Service
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        public LoteImpresionService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base(sessionID, connection, transaction)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="connection"></param>
        public LoteImpresionService(Guid sessionID, System.Data.IDbConnection connection) 
            : this(sessionID, connection, null) {}

        /// <summary>
        /// Crea un nuevo lote de impresión
        /// </summary>
        /// <param name="jobSourceTag">Etiqueta del tipo de origen del trabajo</param>
        /// <param name="parameters">Parámetros</param>
        /// <returns></returns>
        public LoteImpresionInfo Create(string jobSourceTag, LoteImpresionParameters parameters)
        {
            // The steps must run in this order. The job's JSON and reference need the batch ID,
            // and the link procedure needs both IDs. Every step is given the same Connection and
            // Transaction.
            try
            {                
                // guardar cabecera
                StoredProcedure sp = new StoredProcedure("dbo", "LotesImpresionINS", Connection, Transaction);
                // The parameter is sent as InputOutput starting at 0 so the procedure can return
                // the new batch ID in it. The ID is read back after Execute.
                sp.Parameters.Add("@IdLoteImpresion", System.Data.DbType.Int32, System.Data.ParameterDirection.InputOutput).Value = 0;
                sp.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = parameters.IdSucursal;
                sp.Parameters.Add("@IdEmpresa", System.Data.DbType.Int32).Value = parameters.IdEmpresa;
                // The creating user comes from the current session, not from parameters.
                sp.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = Session.User.Identity;
                sp.Parameters.Add("@Referencia", System.Data.DbType.String).Value = parameters.Referencia;                
                sp.Execute();

                // actualizar el Id del lote
                parameters.IdLoteImpresion = (int)sp.Parameters["@IdLoteImpresion"].Value;

                // serializar parámetros
                JobService jobService = new JobService(this.SessionID, this.Connection, this.Transaction);
                Job jobInfo = new Job();
                jobInfo.ReferenceDate = DateTime.Now;
                // Serialization happens after IdLoteImpresion is set, so the job's JSON includes
                // the new batch ID. The caller's parameters object is also left holding that ID.
                jobInfo.Parameters = JsonConvert.SerializeObject(parameters);
                // For a batch ID of 42 the job reference is "Lote-42".
                jobInfo.Reference = "Lote-" + parameters.IdLoteImpresion;
                jobInfo.ScheduleDate = DateTimeOffset.Now;

                // registrarlo en la cola de impresión
                Job job = jobService.EnqueueJob(jobSourceTag, jobInfo);

                // actualizar el trabajo en la cola
                StoredProcedure sp2 = new StoredProcedure("dbo", "LoteImpresionSetJob", Connection, Transaction);
                sp2.Parameters.Add("@IdLoteImpresion", System.Data.DbType.Int32).Value = parameters.IdLoteImpresion;
                // job.ID is the ID assigned when the job was enqueued; storing it against the
                // batch ties the batch to its queue entry.
                sp2.Parameters.Add("@IdJobQueue", System.Data.DbType.Int32).Value = job.ID;
                sp2.Execute();

                // Rereading means the returned object reflects what the database now holds,
                // including the job link just written.
                LoteImpresionInfo ret = GetDetail(parameters.IdLoteImpresion);
                return ret;

            }
            catch(Exception ex)
            {
                // Failures raised by GetDetail are already BusinessExceptions and are wrapped a
                // second time here.
                throw new BusinessException("Error al crear el lote de impresión.", ex);
            }

        }

        /// <summary>
        /// Obtiene los datos de un lote
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public LoteImpresionInfo GetDetail(int id)
        {
            try
            {
                // The function is read as a table. Only the first mapped row is returned, so any
                // extra rows are ignored.
                FunctionSQL func = new FunctionSQL("dbo", "fxLoteImpresion", Connection, Transaction);
                func.Parameters.Add("@ID", System.Data.DbType.Int32).Value = id;                
                System.Data.DataTable dataTable = func.GetTable();
                // The not-found exception is thrown inside the try. Callers therefore receive it
                // as the inner exception of a BusinessException, never as a plain Exception.
                if (dataTable.Rows.Count > 0)
                {
                    List<LoteImpresionInfo> lista = DataTableUtils.ToList<LoteImpresionInfo>(dataTable);
                    return lista.First(); ;
                }
                else
                    throw new Exception("No se encontró un lote con ID:" + id.ToString());

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el detalle del lote de impresión: " + id, ex);
            }
        }

        /// <summary>
        /// Guarda la lista de archivos
        /// </summary>
        /// <param name="idLote"></param>
        /// <param name="fileList"></param>
        public void SetFiles(int idLote, List<string> fileList)
        {
            try
            {
                // ["a.pdf", "b.pdf"] becomes "a.pdf|b.pdf". An empty list gives an empty string,
                // and a null list throws before the procedure runs.
                string listaArchivos = String.Join("|", fileList);

                StoredProcedure sp = new StoredProcedure("dbo", "LoteImpresionArchivos", Connection, Transaction);
                sp.Parameters.Add("@IdLoteImpresion", System.Data.DbType.Int32).Value = idLote;
                sp.Parameters.Add("@Archivos", System.Data.DbType.String).Value = listaArchivos;
                sp.Execute();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar la lista de archivos del lote.", ex);
            }
        }

        /// <summary>
        /// Obtiene el estatus de un lote de impresión
        /// </summary>
        /// <param name="idLote"></param>
        /// <returns></returns>
        public string GetStatus(int idLote)
        {
            try
            {
                FunctionSQL func = new FunctionSQL("dbo", "fxLoteImpresionStatus", Connection, Transaction);
                func.Parameters.Add("@IdLote", System.Data.DbType.Int32).Value = idLote;                
                // The status is returned exactly as the function's scalar value, with no mapping.
                string status = (string)func.GetScalar();
                return status;

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el estatus del lote de impresión: " + idLote, ex);
            }
        }

        /// <summary>
        /// Obtiene los archivos asociados a un lote de impresión
        /// </summary>
        /// <param name="idLote"></param>
        /// <returns></returns>
        public string[] GetFiles(int idLote)
        {
            try
            {
                FunctionSQL func = new FunctionSQL("dbo", "fxLoteImpresionArchivos", Connection, Transaction);
                func.Parameters.Add("@IdLote", System.Data.DbType.Int32).Value = idLote;
                string filesString = (string)func.GetScalar();
                // This reverses SetFiles: "a.pdf|b.pdf" splits into two names, while an empty
                // string yields one empty entry. A null scalar makes Split throw and a non-string
                // value makes the cast throw; both surface through the catch.
                return filesString.Split("|".ToCharArray());

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los archivos del lote de impresión.", ex);
            }
        }

    }
}
