/*
 * Exposes bank-account catalog operations by opening a database connection on each call, handing
 * it to a new CuentaBancariaService, and closing it in finally. The two reads run without a
 * transaction. The two access changes each run inside their own transaction, which is committed on
 * success or rolled back before the error goes to HandlException. Connection and Transaction are
 * inherited properties that are reassigned on every call, so each method sets them up before it
 * uses them.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Represents the remote with business description information for "CuentaBancariaInfo" Entities.
    /// </summary>
    public class CuentaBancariaFacade : CatalogFacade<CuentaBancariaInfo, CuentaBancariaService>
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public CuentaBancariaFacade() : base(new CuentaBancariaService()) { }

        /// <summary>
        /// Obtiene una lista de los elementos del cátalogo, filtrados por las sucursales del usuario.
        /// </summary>
        public DataTable LoadListByUser(Guid sessionID, int idSucursal)
        {
            // This runs outside the try block, so anything it throws reaches the caller directly
            // instead of going through HandlException or the finally.
            ValidateSession(sessionID);

            // Stays null if the service call fails and HandlException returns without throwing, so
            // callers must be ready for a null table.
            DataTable fechas = null;

            try
            {
                Connection = DataServices.OpenConnection();
                // No transaction is passed, so the query runs directly on the new connection.
                CuentaBancariaService service = new CuentaBancariaService(sessionID, Connection);
                fechas = service.LoadListByUser(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }

            return fechas;
        }

        /// <summary>
        /// Obtiene un listado de usuarios que tienen acceso a la cuenta bancaria.
        /// </summary>
        public DataTable LoadAccesos(Guid sessionID, int idCuentaBancaria)
        {
            ValidateSession(sessionID);

            DataTable fechas = null;

            try
            {
                Connection = DataServices.OpenConnection();
                CuentaBancariaService service = new CuentaBancariaService(sessionID, Connection);
                fechas = service.LoadAccesos(idCuentaBancaria);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }

            return fechas;
        }

        /// <summary>
        /// Inserta un acceso de un usuario a una cuenta bancaria.
        /// </summary>
        public void InsertarAcceso(Guid sessionID, int idCuentaBancaria, int idUsuario)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    // The transaction is opened on the same connection and passed to the service,
                    // so the insert is committed or rolled back as one unit.
                    Transaction = Connection.BeginTransaction();

                    CuentaBancariaService service = new CuentaBancariaService(sessionID, Connection, Transaction);
                    service.InsertarAcceso(idCuentaBancaria, idUsuario);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback runs before HandlException, so the pending insert is undone
                    // whatever HandlException then does with the error.
                    Transaction.Rollback();
                    HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                // This outer catch receives failures of OpenConnection, which happen before any
                // transaction exists.
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
        }

        /// <summary>
        /// Remueve el acceso de un usuario a una cuenta bancaria.
        /// </summary>
        public void RemoverAcceso(Guid sessionID, int idCuentaBancaria, int idUsuario)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    // Same pattern as InsertarAcceso: the removal only becomes permanent when
                    // Commit succeeds.
                    Transaction = Connection.BeginTransaction();

                    CuentaBancariaService service = new CuentaBancariaService(sessionID, Connection, Transaction);
                    service.RemoverAcceso(idCuentaBancaria, idUsuario);

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
        }
    }
}
