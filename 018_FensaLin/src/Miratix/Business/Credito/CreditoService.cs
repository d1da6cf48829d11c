/*
 * Runs the database side of RFC deduplication. The two list methods call table-valued functions
 * with the company id (and the RFC), fill a DataTable and turn its rows into objects with
 * DataTableUtils.ToList. The merge executes a stored procedure on the service's connection and
 * transaction. Every failure is rethrown as a BusinessException with the original kept as the
 * inner exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Miratix.Data;

namespace Miratix.Business.Credito
{
    #region ContribuyentesRepetidos

    public class CreditoService : Service
    {
        public List<ContribuyentesRfcMultiplicado> ListarContribuyentesRfcMultiplicado(int idEmpresa)
        {
            List<ContribuyentesRfcMultiplicado> valor = null;
            try
            {
                // Uses only the connection given at construction; no transaction is attached to
                // this read.
                FunctionSQL fcion = new FunctionSQL("Accounting", "fxContribuyentesConRFCMultiplicadoLST", Connection);
                fcion.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;

                DataTable dt = new DataTable();
                fcion.Fill(dt);

                valor = DataTableUtils.ToList<ContribuyentesRfcMultiplicado>(dt);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al listar contribuyentes.", ex);
            }

            return valor;
        }

        public List<ContribuyenteRfcMultiplicado> ContribuyenteRFCMultiplicado(string rfc, int idEmpresa)
        {
            List<ContribuyenteRfcMultiplicado> valor = null;
            try
            {
                FunctionSQL fcion = new FunctionSQL("Credit", "fxContribuyentesConRFCMultiplicado", Connection);
                fcion.Parameters.Add("@RFC", DbType.String).Value = rfc;
                fcion.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;

                DataTable dt = new DataTable();
                fcion.Fill(dt);

                valor = DataTableUtils.ToList<ContribuyenteRfcMultiplicado>(dt);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al listar contribuyentes.", ex);
            }

            return valor;
        }

        public bool UnificarContribuyentes(int idContribuyente, int idEmpresa)
        {
            bool valor = false;

            try
            {
                // Receives Transaction, so the merge commits or rolls back together with the
                // facade's transaction.
                StoredProcedure sp = new StoredProcedure("Credit", "UnificarContribuyentePorRFC", Connection, Transaction);
                sp.CommandTimeOut = 0;
                sp.Parameters.Add("@IdContribuyente", DbType.Int32).Value = idContribuyente;
                sp.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                sp.Execute();

                // This is set only after Execute returns; a failure throws instead, so the method
                // never returns false.
                valor = true;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al unificar contribuyentes.", ex);
            }

            return valor;
        }

        /// <summary>
        /// The constructors chain to the base Service. The two shorter ones pass null for the
        /// transaction, and the session-only one also passes null for the connection.
        /// </summary>
        public CreditoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction) { }
        public CreditoService(Guid sessionID, IDbConnection connection)
            : base(sessionID, connection, null) { }
        public CreditoService(Guid sessionID)
            : base(sessionID, null, null) { }
    }

    #endregion
}
