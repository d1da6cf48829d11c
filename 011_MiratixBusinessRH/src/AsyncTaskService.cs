/*
 * Stores and reads records of background tasks through database routines in the dbo schema,
 * sharing the connection and transaction given to the constructor. Update writes the record
 * through one procedure and copies the stored key back into the object. GetDetail rebuilds a
 * record from a table function. IsCompletedTask asks a separate function for the completion flag
 * alone. Dates before 1900 are written as database nulls, and null dates come back as
 * DateTime.MinValue, so an unset time survives a save and reload.
 */
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Security;
using System;
using System.Data;

namespace Miratix.Business.RH
{
    public class AsyncTaskService: Service
    {

        /// <summary>
        /// The connection and transaction go to the base Service and are also assigned here, so
        /// every routine below runs inside the caller's transaction.
        /// </summary>
        public AsyncTaskService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base(sessionID, connection, transaction)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public void Update(AsyncTaskInfo info)
        {
            StoredProcedure sp = new StoredProcedure("dbo", "AsyncTaskINS", Connection, Transaction);
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = info.IdTask;
            sp.Parameters.Add("@Fecha", DbType.Date).Value = info.Fecha;
            // Any year below 1900, including a default DateTime (year 1), counts as "not started"
            // and is sent as DBNull instead of a date.
            if(info.HoraInicio.Year < 1900)
                sp.Parameters.Add("@HoraInicio", DbType.DateTime).Value = DBNull.Value;
            else
                sp.Parameters.Add("@HoraInicio", DbType.DateTime).Value = info.HoraInicio;
            if (info.HoraFin.Year < 1900)
                sp.Parameters.Add("@HoraFin", DbType.DateTime).Value = DBNull.Value;
            else
                sp.Parameters.Add("@HoraFin", DbType.DateTime).Value = info.HoraFin;
            sp.Parameters.Add("@Referencia", DbType.String).Value = info.Referencia;
            sp.Parameters.Add("@Completo", DbType.Boolean).Value = info.Completo;
            sp.Parameters.Add("@Ejecutando", DbType.Boolean).Value = info.Ejecutando;
            sp.Parameters.Add("@Error", DbType.Boolean).Value = info.Error;
            sp.Parameters.Add("@ErrorEjecucion", DbType.String).Value = info.ErrorEjecucion;
            sp.Parameters.Add("@Result", DbType.String).Value = info.Result;
            sp.Execute();
            // The cast assumes the procedure always leaves an integer in @ID; a null there would
            // throw here.
            info.IdTask = (int)sp.Parameters["@ID"].Value;
        }

        public AsyncTaskInfo GetDetail(int idTask)
        {
            // Stays null when the function returns no row, so callers must check for null on an
            // unknown idTask.
            AsyncTaskInfo retVal = null;
            FunctionSQL fn = new FunctionSQL("dbo", "fxAsyncTaskSEL", Connection, Transaction);
            fn.Parameters.Add("@IdTask", DbType.Int32).Value = idTask;
            IDataReader reader = null;
            try
            {
                reader = fn.GetReader();
                if (reader.Read())
                {
                    retVal = new AsyncTaskInfo();
                    retVal.IdTask = (int)reader["IdTask"];
                    retVal.Fecha = (DateTime)reader["Fecha"];
                    // A null HoraInicio or HoraFin leaves the property at its default DateTime,
                    // which Update will write back as null.
                    if(reader["HoraInicio"] != DBNull.Value)
                        retVal.HoraInicio = (DateTime)reader["HoraInicio"];
                    if(reader["HoraFin"] != DBNull.Value)
                        retVal.HoraFin = (DateTime)reader["HoraFin"];
                    retVal.Referencia = reader["Referencia"].ToString();
                    retVal.Completo = (bool)reader["Completo"];
                    retVal.Ejecutando = (bool)reader["Ejecutando"];
                    retVal.Error = (bool)reader["Error"];
                    retVal.ErrorEjecucion = reader["ErrorEjecucion"].ToString();
                    retVal.Result = reader["Result"].ToString();
                }
            }
            catch (Exception ex)
            {                
                // Every failure, including a bad cast from an unexpected column type, is rethrown
                // as a plain Exception that keeps the original as InnerException.
                throw new Exception("Error al consultar la tarea", ex);
            }
            finally
            {
                // Closes the reader on both success and failure so the shared connection can run
                // the next command.
                if (reader != null && !reader.IsClosed) reader.Close();
            }
            return retVal;
        }

        public bool IsCompletedTask(int idTask)
        {
            FunctionSQL fn = new FunctionSQL("dbo", "fxAsyncTaskCompleted", Connection, Transaction);
            fn.Parameters.Add("@ID", DbType.Int32).Value = idTask;
            // The cast requires the function to return a non-null boolean scalar.
            return (bool)fn.GetScalar();
        }

    }
}
