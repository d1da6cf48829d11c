/*
 * Exposes the poliza profile operations to callers. Each public method checks the session, opens a
 * connection through DataServices, builds a PolizaPerfilService on that connection and delegates
 * to it, then closes the connection in a finally block whether or not the call failed. Read
 * methods return what the service returns, or their starting value (null, an empty table or zero)
 * when the call fails and HandlException returns. Write methods run their service calls inside a
 * transaction that is committed on success and rolled back on failure. Connection, Transaction and
 * Service are instance members reassigned on every call, so concurrent calls on one facade
 * instance share them.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Kernel.Configuration;
using Miratix.Kernel.Search;
using System.Data;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    public class PolizaPerfilFacade : CatalogFacade<PolizaPerfilInfo, PolizaPerfilService>
    {

        public DataTable loadPolizasTipo(Guid sessionID)
        {
            // The session is checked before any connection is opened.
            this.ValidateSession(sessionID);
            // Stays null and is returned as null if the service call fails and HandlException
            // returns without throwing.
            DataTable dtDatosPrincipales = null;

            try
            {
                // Assigned to the shared Connection member so that the finally block can close the
                // same connection.
                Connection = DataServices.OpenConnection();

                // Establece la variable que servirá de acceso a las operaciones del servicio de entidades
                this.Service = new PolizaPerfilService(sessionID, Connection);

                // The service receives no filter and returns the whole table it builds.
                dtDatosPrincipales = Service.loadPolizasTipo();

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                // Runs on both success and failure, so the connection opened for this call is not
                // left open.
                DataServices.CloseConnection(Connection);
            }

            return dtDatosPrincipales;
        }

        /// <summary>
        /// Same open, delegate and close sequence as loadPolizasTipo. The profile id is passed
        /// unchanged to the service.
        /// </summary>
        public DataTable loadRacs(Guid sessionID, int IdPolizaPerfil) 
        {
            this.ValidateSession(sessionID);
            DataTable dtDatosPrincipales = null;

            try
            {
                Connection = DataServices.OpenConnection();

                // Establece la variable que servirá de acceso a las operaciones del servicio de entidades
                this.Service = new PolizaPerfilService(sessionID, Connection);

                // Gets a fresh service bound to this call's connection, so nothing from an earlier
                // call's service is reused.
                dtDatosPrincipales = Service.loadRacs(IdPolizaPerfil);

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dtDatosPrincipales;
        }

        /// <summary>
        /// Follows the same sequence, returning the variants the service loads for the given
        /// profile id.
        /// </summary>
        public DataTable VariantesList(Guid sessionID, int IdPolizaPerfil)
        {
            this.ValidateSession(sessionID);
            DataTable dtDatosPrincipales = null;

            try
            {
                Connection = DataServices.OpenConnection();

                // Establece la variable que servirá de acceso a las operaciones del servicio de entidades
                this.Service = new PolizaPerfilService(sessionID, Connection);
                // Returns null to the caller if this call fails and HandlException returns.
                dtDatosPrincipales = Service.VariantesList(IdPolizaPerfil);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dtDatosPrincipales;
        }

        /// <summary>
        /// Follows the same sequence, returning the combinations the service loads for the given
        /// profile id.
        /// </summary>
        public DataTable CombinacionesList(Guid sessionID, int IdPolizaPerfil)
        {
            this.ValidateSession(sessionID);
            DataTable dtDatosPrincipales = null;

            try
            {
                Connection = DataServices.OpenConnection();

                // Establece la variable que servirá de acceso a las operaciones del servicio de entidades
                this.Service = new PolizaPerfilService(sessionID, Connection);

                dtDatosPrincipales = Service.CombinacionesList(IdPolizaPerfil);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dtDatosPrincipales;
        }

        /// <summary>
        /// Stores the variant rows and then the pivot for the profile inside one transaction, so a
        /// failure in either call rolls back both.
        /// </summary>
        public void VariantesUPD(Guid sessionID, int idPolizaPerfil, DataTable variantesTable)
        {
            this.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    // Kept in the shared Transaction member so that the inner catch can roll back
                    // this same transaction.
                    Transaction = DataServices.BeginTransaction(Connection);

                    // A local service bound to the transaction, so both calls below run inside it.
                    PolizaPerfilService service = new PolizaPerfilService(sessionID, Connection, Transaction);
                    service.VariantesUPD(idPolizaPerfil, variantesTable);
                    // Runs only after VariantesUPD has succeeded, and uses the same transaction,
                    // so the pivot is never saved without the variant changes.
                    service.SavePivote(idPolizaPerfil);
                    

                    // Commit is reached only if both service calls finished without throwing.
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back first and then rethrows, so the outer catch passes the error to
                    // HandlException and the finally block still closes the connection.
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Same transactional shape as VariantesUPD, but with a single service call and no pivot
        /// save.
        /// </summary>
        public void CombinacionesUPD(Guid sessionID, int idPolizaPerfil, DataTable  combinacionesTable)
        {
            this.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);

                    PolizaPerfilService service = new PolizaPerfilService(sessionID, Connection, Transaction);
                    // The caller's whole combinations table is passed to the service in one call.
                    service.CombinacionesUPD(idPolizaPerfil, combinacionesTable);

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
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
        /// <summary>
        /// Returns the profile rows for one branch and user. The result stays null if the call
        /// fails and HandlException returns.
        /// </summary>
        public DataTable loadPolizasByLote(Guid sessionID, int idSucursal, int idUsuario)
        {
            DataTable dtl = null;

            this.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();


                this.Service = new PolizaPerfilService(sessionID, Connection);

                dtl = this.Service.loadPolizasByLote(idSucursal, idUsuario);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dtl;
        }

        /// <summary>
        /// Unlike VariantesUPD, the transaction is opened with Connection.BeginTransaction instead
        /// of DataServices. The inner catch also handles the exception itself instead of rethrowing
        /// it.
        /// </summary>
        public void AddUser(Guid sessionID, int IdPolizaPerfil, int IdUsuario)
        {
            this.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    // The Service member is rebuilt on this transaction, so the AddUser call below
                    // is enlisted in it.
                    this.Transaction = Connection.BeginTransaction();
                    Service = new PolizaPerfilService(sessionID, Connection, Transaction);

                    Service.AddUser(IdPolizaPerfil, IdUsuario);

                    // Commit is reached only if the service call did not throw.
                    this.Transaction.Commit();

                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Same shape as AddUser: the transaction comes straight from the connection, and failures
        /// are handled in the inner catch.
        /// </summary>
        public void RemoveUser(Guid sessionID, int IdPolizaPerfil, int idUsuario)
        {
            this.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = Connection.BeginTransaction();
                    Service = new PolizaPerfilService(sessionID, Connection, Transaction);

                    Service.RemoveUser(IdPolizaPerfil, idUsuario);

                    this.Transaction.Commit();

                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Starts from an empty DataTable instead of null, so a failed call whose exception
        /// HandlException does not rethrow returns an empty table.
        /// </summary>
        public DataTable LoadAccess(Guid sessionID, int IdPolizaPerfil)
        {
            this.ValidateSession(sessionID);
            DataTable information = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new PolizaPerfilService(sessionID, Connection);

                information = Service.LoadAccess(IdPolizaPerfil);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return information;
        }
        /// <summary>
        /// Part of a paging trio with GetNumberOfPagesPerfilByUsaurio and SearchPerfilByUsaurio,
        /// each of which opens its own connection. The count returns 0 if the call fails and
        /// HandlException returns.
        /// </summary>
        public int GetTotalRecordsPerfilByUsaurio(Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);
            int totalRecords = 0;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new PolizaPerfilService(sessionID, Connection);
                totalRecords = Service.GetTotalRecordsPerfilByUsaurio(idBranch, conditions);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return totalRecords;
        }

        /// <summary>
        /// The service derives the page count from the branch and conditions given. This method
        /// returns 0 on a failure that HandlException does not rethrow.
        /// </summary>
        public int GetNumberOfPagesPerfilByUsaurio(Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);
            int numberOfPages = 0;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new PolizaPerfilService(sessionID, Connection);
                numberOfPages = Service.GetNumberOfPagesPerfilByUsaurio(idBranch, conditions);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return numberOfPages;
        }


        /// <summary>
        /// Passes the conditions, sort order, page and page size unchanged to the service, and
        /// returns null on a failure that HandlException does not rethrow.
        /// </summary>
        public DataTable SearchPerfilByUsaurio(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            ValidateSession(sessionID);
            DataTable searchResult = null;
            try
            {
                Connection = DataServices.OpenConnection();

                // Establece la variable que servirá de acceso a las operaciones del servicio de entidades
                Service = new PolizaPerfilService(sessionID, Connection);
                searchResult = Service.SearchPerfilByUsaurio(idBranch, conditions, sortOrder, page, pageSize);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return searchResult;
        }

        /// <summary>
        /// The base receives a service with an empty session and no connection. Each public method
        /// above replaces it with a service bound to the caller's session.
        /// </summary>
        public PolizaPerfilFacade()
            : base(new PolizaPerfilService())
        {
        }
    }
}
