/*
 * Writes one spooler entry to the database by calling the SpoolerINS procedure with the fields of
 * a SpoolerInfo, using the service's Connection and Transaction. The creating user is taken from
 * the current session rather than from the SpoolerInfo. Any failure is rethrown as a
 * BusinessException that carries the original as its inner exception.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// SPooler
    /// </summary>
    public class SpoolerService : Service
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        public SpoolerService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base(sessionID, connection, transaction)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="connection"></param>
        public SpoolerService(Guid sessionID, System.Data.IDbConnection connection) 
            : this(sessionID, connection, null) {}

        /// <summary>
        /// Inserta o actualiza un spooler
        /// </summary>
        /// <param name="spooler"></param>
        public void Update(SpoolerInfo spooler)
        {
            // The spooler argument is not checked before use. A null argument fails on the first
            // property read and is reported through the catch.
            try
            {
                // guardar cabecera
                StoredProcedure sp = new StoredProcedure("dbo", "SpoolerINS", Connection, Transaction);
                sp.Parameters.Add("@Referencia", System.Data.DbType.String).Value = spooler.Referencia;
                sp.Parameters.Add("@FechaReferencia", System.Data.DbType.DateTime).Value = spooler.FechaReferencia;
                sp.Parameters.Add("@IdFormato", System.Data.DbType.Int32).Value = spooler.IdFormato;
                sp.Parameters.Add("@Observaciones", System.Data.DbType.String).Value = spooler.Observaciones;                
                sp.Parameters.Add("@Contenido", System.Data.DbType.String).Value = spooler.Contenido;
                sp.Parameters.Add("@UserCreate", System.Data.DbType.Int32).Value = Session.User.Identity;
                // Nothing is read back after Execute, so Update returns no ID or status to the
                // caller.
                sp.Execute();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al onsertar en el spooler.", ex);
            }
        }

    }
}
