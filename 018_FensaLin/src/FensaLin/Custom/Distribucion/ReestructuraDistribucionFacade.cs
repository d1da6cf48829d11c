/*
 * Exposes distribution restructuring through session-checked entry points. Each public method
 * validates the session, opens a connection into the inherited Connection property, builds a
 * ReestructuraDistribucionService on it and delegates the work. EncolarTranspiler and
 * ActualizarReestructura wrap the service call in a transaction that is committed on success and
 * rolled back and rethrown on failure. The read methods pass the inherited Transaction through as
 * it is. Exceptions end in HandlException and the connection is closed in finally, so a read
 * method returns its initial empty list, zero or null only when HandlException does not throw.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Kernel;
using System.Data;
using Miratix.Kernel.Common;
using Miratix.Business.Translator;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Security;
using Miratix.Kernel.Queue.Services;
using Miratix.Kernel.Queue;
using Miratix.Kernel.BPM;
using Newtonsoft.Json.Linq;
using Miratix.Business.RH;
using Newtonsoft.Json;

using Miratix.Kernel.Tracing;

namespace FensaLin.Custom.Distribucion
{
    /// <summary>
    /// Every method here reassigns the inherited Connection member, and the writing methods also
    /// reassign Transaction, before either is used.
    /// </summary>
    public class ReestructuraDistribucionFacade : Facade
    {
        #region Public 

         /// <summary>
        /// Encolamos los datos importados en el response del translator
        /// </summary>
        /// <param name="infoReestructura"></param>
        public void EncolarTranspiler(Guid sessionID, ReestructuraDistribucionFormato infoReestructura)
        {
            // Validation sits outside the try, so an invalid session fails before any connection
            // is opened and without passing through HandlException.
            ValidateSession(sessionID);

            try
            {
                // Apertura de conexiones
                Connection = DataServices.OpenConnection();
                // Privilegios Globales o remotos
                try
                {
                    // Comienza transacción
                    Transaction = Connection.BeginTransaction();

                    // The service shares this connection and transaction, so everything
                    // EncolarTranspiler writes commits or rolls back as one unit.
                    ReestructuraDistribucionService service = new ReestructuraDistribucionService(sessionID, Connection, Transaction);
                    service.EncolarTranspiler(infoReestructura);

                    // Finalizar transaccion
                    Transaction.Commit();
                }
                catch(Exception ex)
                {
                    // The rollback runs before the exception reaches the outer catch, which then
                    // passes it to HandlException.
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Returns the restructuring headers in the date range as built by the service. The empty
        /// list created above is what the caller receives if HandlException returns instead of
        /// throwing.
        /// </summary>
        public List<ReestructuraDistributionInfo> ReestructuraTituloGET(Guid sessionID, DateTime fechaInicial, DateTime fechaFinal)
        {
            // Validación de seguridad
            ValidateSession(sessionID);

            // Objeto template
            List<ReestructuraDistributionInfo> templates = new List<ReestructuraDistributionInfo>();

            try
            {
                // Abre conexión
                Connection = DataServices.OpenConnection();

                // Privilegios Globales o remotos
                ReestructuraDistribucionService service = new ReestructuraDistribucionService(sessionID, Connection, this.Transaction);
                templates = service.ReestructuraTituloGET(fechaInicial, fechaFinal);
            }
            // Control de excepciones
            catch (Exception ex)
            {
                HandlException(ex);
            }
            // Cierre de conexión
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return templates;
        }

        /// <summary>
        /// Loads the detail rows of one restructuring by id. No transaction is opened here, so the
        /// service receives whatever Transaction the facade currently holds.
        /// </summary>
        public List<ReestructuraDistribucionDetail> ReestructuraDetalleGET(Guid sessionID, int id)
        {
            // Validación de seguridad
            ValidateSession(sessionID);

            // Objeto template
            List<ReestructuraDistribucionDetail> customers = new List<ReestructuraDistribucionDetail>();

            try
            {
                // Abre conexión
                Connection = DataServices.OpenConnection();

                // Privilegios Globales o remotos
                ReestructuraDistribucionService service = new ReestructuraDistribucionService(sessionID, Connection, this.Transaction);
                customers = service.ReestructuraDetalleGET(id);
            }
            // Control de excepciones
            catch (Exception ex)
            {
                HandlException(ex);
            }
            // Cierre de conexión
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return customers;
        }

        /// <summary>
        /// Applies every detail in resInfo inside one transaction. If any update throws, the
        /// updates already made in this call are undone along with it. An empty list commits a
        /// transaction with no work.
        /// </summary>
        public void ActualizarReestructura(Guid sessionID, List<ReestructuraDistribucionDetail> resInfo)
        {
            // Validación de seguridad
            ValidateSession(sessionID);

            try
            {
                // Abre conexión
                Connection = DataServices.OpenConnection();
            
                try
                {                
                    // Comienza transacción
                    Transaction = Connection.BeginTransaction();
                    ReestructuraDistribucionService service = new ReestructuraDistribucionService(sessionID, Connection, Transaction);
                    // Updates run in list order. Nothing here removes duplicates, so a detail that
                    // appears twice is sent to the service twice.
                    foreach (ReestructuraDistribucionDetail detailReestructura in resInfo)
                    {
                        service.ActualizarReestructuraDetalle(detailReestructura);
                    }
                    // Finaliza transacción
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

        /// <summary>
        /// Counts the jobs of one branch that meet the search conditions by delegating to the
        /// service. The result stays 0 when the call fails and HandlException returns.
        /// </summary>
        public int GetTotalRecorsJobs(Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            // Validación de sesión
            ValidateSession(sessionID);

            // Objeto a retornar
            int total = 0;

            try
            {
                // Apertura de conexiones
                Connection = DataServices.OpenConnection();
                ReestructuraDistribucionService service = new ReestructuraDistribucionService(sessionID, Connection, this.Transaction);
                total = service.GetTotalRecorsJobs(idBranch, conditions);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return total;
        }

        /// <summary>
        /// Returns one page of jobs as a DataTable. The page, pageSize and sortOrder values pass
        /// through untouched, so their meaning, such as whether pages start at 0 or 1, is decided
        /// by the service.
        /// </summary>
        public DataTable SearchJobs(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            // Validación de sesión
            ValidateSession(sessionID);

            // Objeto a retornar
            DataTable dt = null;

            try
            {
                Connection = DataServices.OpenConnection();
                ReestructuraDistribucionService service = new ReestructuraDistribucionService(sessionID, Connection, this.Transaction);
                dt = service.SearchJobs(idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return dt;
        }
        #endregion
    }
}
