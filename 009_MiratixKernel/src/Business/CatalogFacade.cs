/*
 * Wraps a catalog service so that each public call runs as one self-contained unit of work: check
 * the session, open a database connection, give the session and connection (and for writes a
 * transaction) to the shared Service instance, call the matching service method, and close the
 * connection in a finally block. Exceptions go to HandlException, and when it returns instead of
 * throwing, the caller gets the method's starting value, such as null, false, 0 or an empty
 * string. Update, Delete, Export, ChangeStatus and Sync run the service call inside a transaction
 * that is committed on success and rolled back before the exception is passed on. Each call
 * overwrites Connection, Transaction and the service's session and connection properties, so calls
 * on one facade instance must not overlap.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Custom;
using Miratix.Kernel.General;
using Miratix.Kernel.Search;

namespace Miratix.Kernel.Business
{
    /// <summary>
    /// Provides standard services for every catalog
    /// </summary>
    public abstract class CatalogFacade<info, service> : Facade, ICatalogFacade<info>, ISearchableFacade
        where info : CatalogInfo
        where service : CatalogService<info>
    {
        /// <summary>
        /// Reference to the service layer without wcf overhead
        /// </summary>
        protected service Service;

        /// <summary>
        /// Creates a new instance of the facade
        /// </summary>
        /// <param name="svc">A service instance</param>
        public CatalogFacade(service svc)
        {
            // The same service object serves every later call, and each method reassigns its
            // session and connection before using it.
            this.Service = svc;
        }

        /// <summary>
        /// Creates a new instance of the facade
        /// </summary>
        /// <param name="svc">A service instance</param>
        public CatalogFacade(service svc, Guid sessionID)
            : this(svc)
        {
        }

        /// <summary>
        /// Returns a filled info object
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        public virtual info Create(Guid sessionID)
        {
            // This call is outside the try, so an exception it throws is not passed to
            // HandlException and no connection is opened.
            this.ValidateSession(sessionID);
            info item = null;

            try
            {
                // The connection is kept on the facade so that the finally block can close it, and
                // the service is given the same object.
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                item = this.Service.Create();
            }
            catch (Exception ex)
            {
                // If HandlException returns instead of throwing, item is still null here and null
                // is returned.
                this.HandlException(ex);
            }
            finally
            {
                // Runs after both success and failure, so the connection opened above is closed
                // even when the service throws.
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return item;
        }

        /// <summary>
        /// Returns a filled info object
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        public virtual info Create(Guid sessionID, string json)
        {
            this.ValidateSession(sessionID);
            info item = null;

            try
            {
                // Unlike the other methods, this overload opens no connection and has no finally
                // block: only the session is set before the service builds the item from the JSON
                // text.
                this.Service.SessionID = sessionID;
                item = this.Service.Create(json);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }

            return item;
        }

        /// <summary>
        /// Gets the catalog options for the specified company
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        public CatalogOptions GetOptions(Guid sessionID, int idEmpresa)
        {
            // Options are read for the company given by idEmpresa, not for a branch or an item.
            this.ValidateSession(sessionID);
            CatalogOptions options = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                // As with the other reads, no transaction is begun or assigned for this call.
                options = this.Service.GetOptions(idEmpresa);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return options;
        }

        /// <summary>
        /// Updates the specified object state to the database and returns a synchronized object
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="catalogInfo"></param>
        /// <returns></returns>
        public virtual info Update(Guid sessionID, info catalogInfo)
        {
            this.ValidateSession(sessionID);
            info item = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                // This inner try exists only to roll back. Any failure after the connection opens
                // rolls back the transaction and rethrows to the outer catch, which hands the
                // exception to HandlException, and the outer finally then closes the connection.
                try
                {
                    // The transaction is begun on this call's connection and also given to the
                    // service, so the service's work joins the transaction that is committed
                    // below.
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    this.Service.SessionID = sessionID;
                    this.Service.Connection = this.Connection;
                    this.Service.Transaction = this.Transaction;

                    // The caller receives the object the service returns, not the catalogInfo
                    // passed in. For example, if Service.Update throws, the rollback runs,
                    // HandlException gets the exception, the connection closes, and item stays
                    // null.
                    item = this.Service.Update(catalogInfo);

                    // The commit is reached only if the service call returns without throwing.
                    Miratix.Data.DataServices.CommitTransaction(this.Transaction);
                }
                catch (Exception ex)
                {
                    Miratix.Data.DataServices.RollbackTransaction(this.Transaction);
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return item;
        }

        /// <summary>
        /// Gets the detailed item info
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="itemID"></param>
        /// <param name="checkStatus"></param>
        /// <returns></returns>
        public virtual info GetDetail(Guid sessionID, int itemID, bool checkStatus)
        {
            this.ValidateSession(sessionID);

            // Create opens and closes its own connection to get a blank item, so this method
            // validates the session twice and uses two connections one after the other.
            info item = this.Create(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;
                // The service fills the given item in place instead of returning one. For itemID
                // 7: Create opens connection A, gets a blank item and closes A, then connection B
                // opens, GetDetail(7, item, checkStatus) fills that item, B closes, and the same
                // item is returned.
                this.Service.GetDetail(itemID, item, checkStatus);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return item;
        }

        /// <summary>
        /// Gets item detail by code
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idBranch"></param>
        /// <param name="code"></param>
        /// <param name="checkStatus"></param>
        /// <returns></returns>
        public virtual info GetDetail(Guid sessionID, int idBranch, string code, bool checkStatus)
        {
            this.ValidateSession(sessionID);

            // Follows the same two-connection flow as the ID overload.
            info item = this.Create(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;
                // Here the item is located by its code within the branch idBranch instead of by
                // ID.
                this.Service.GetDetail(idBranch, code, item, checkStatus);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return item;
        }

        /// <summary>
        /// Gets an item from local cache
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public virtual info GetDetailFromCache(Guid sessionID, int itemID)
        {
            this.ValidateSession(sessionID);
            info item = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                // The item is looked up by ID through the service's cache method. A connection is
                // still opened and handed to the service, as in the other reads.
                item = this.Service.GetDetailFromCache(itemID);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return item;
        }

        /// <summary>
        /// Removes a single object from the database
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="itemID"></param>
        public virtual void Delete(Guid sessionID, int itemID)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    this.Service.SessionID = sessionID;
                    this.Service.Connection = this.Connection;
                    this.Service.Transaction = this.Transaction;

                    // The removal runs inside the transaction, so if it throws, the rollback
                    // undoes whatever the service did on this connection.
                    this.Service.Delete(itemID);

                    Miratix.Data.DataServices.CommitTransaction(this.Transaction);
                }
                catch (Exception ex)
                {
                    Miratix.Data.DataServices.RollbackTransaction(this.Transaction);
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }
        }

        /// <summary>
        /// Returns true if an item exists
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public virtual bool Exists(Guid sessionID, int itemID)
        {
            this.ValidateSession(sessionID);
            // If HandlException returns instead of throwing, the result stays false, the same as
            // for an item that does not exist.
            bool exists = false;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                exists = this.Service.Exists(itemID);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return exists;
        }

        /// <summary>
        /// Returns true if an item exists
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idBranch"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public virtual bool Exists(Guid sessionID, int idBranch, string code)
        {
            this.ValidateSession(sessionID);
            bool exists = false;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                // Checks by branch and code instead of by ID, and gives the same false result
                // after a handled failure.
                exists = this.Service.Exists(idBranch, code);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return exists;
        }

        /// <summary>
        /// Exports the specified item within a transaction
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="itemID"></param>
        public virtual void Export(Guid sessionID, int itemID)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    this.Service.SessionID = sessionID;
                    this.Service.Connection = this.Connection;
                    this.Service.Transaction = this.Transaction;

                    // The export runs inside the transaction, so a failure rolls back the work
                    // done on this connection before HandlException sees the exception.
                    this.Service.Export(itemID);

                    Miratix.Data.DataServices.CommitTransaction(this.Transaction);
                }
                catch (Exception ex)
                {
                    Miratix.Data.DataServices.RollbackTransaction(this.Transaction);
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }
        }

        /// <summary>
        /// Generates a new instance of the info object with the same data then the specified or creates a new instance
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="originalID"></param>
        /// <returns></returns>
        public virtual info Clone(Guid sessionID, int originalID)
        {
            this.ValidateSession(sessionID);
            info item = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                // The copy comes from the service, built from originalID. No transaction is begun
                // for this call.
                item = this.Service.Clone(originalID);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return item;
        }

        /// <summary>
        /// Activates or deactivates the specified item
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="itemID"></param>
        /// <param name="active"></param>
        public virtual void ChangeStatus(Guid sessionID, int itemID, bool active)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    this.Service.SessionID = sessionID;
                    this.Service.Connection = this.Connection;
                    this.Service.Transaction = this.Transaction;

                    // The activate or deactivate change is committed or rolled back as one unit
                    // with anything else the service does on this connection.
                    this.Service.ChangeStatus(itemID, active);

                    Miratix.Data.DataServices.CommitTransaction(this.Transaction);
                }
                catch (Exception ex)
                {
                    Miratix.Data.DataServices.RollbackTransaction(this.Transaction);
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }
        }

        /// <summary>
        /// Fetches the catalog for changes from the database
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="lastUpdate"></param>
        public virtual void Sync(Guid sessionID, DateTime lastUpdate)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                try
                {
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    this.Service.SessionID = sessionID;
                    this.Service.Connection = this.Connection;
                    this.Service.Transaction = this.Transaction;

                    // Unlike the reads, Sync runs inside a transaction, so whatever the service
                    // does for lastUpdate on this connection commits or rolls back together.
                    this.Service.Sync(lastUpdate);

                    Miratix.Data.DataServices.CommitTransaction(this.Transaction);
                }
                catch (Exception ex)
                {
                    Miratix.Data.DataServices.RollbackTransaction(this.Transaction);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }
        }

        /// <summary>
        /// Gets the search DataTable structure
        /// </summary>
        /// <returns></returns>
        public DataTable GetSearchStructure(Guid sessionID)
        {
            this.ValidateSession(sessionID);

            DataTable data = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                // This cast cannot fail. Search(keyword) below assigns Service to
                // ISearchableService without a cast, which compiles only because
                // CatalogService<info>, the constraint on service, implements that interface.
                var searchService = (ISearchableService)this.Service;
                data = searchService.GetSearchStructure();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return data;
        }

        /// <summary>
        /// Gets the search DataTable structure as a JSON string
        /// </summary>
        /// <returns></returns>
        public string GetSearchStructureJSON(Guid sessionID)
        {
            this.ValidateSession(sessionID);

            string data = string.Empty;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                // Called on Service directly instead of through ISearchableService. If
                // HandlException returns instead of throwing, the result is string.Empty rather
                // than null.
                data = this.Service.GetSearchStructureJSON();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return data;
        }

        /// <summary>
        /// Returns the number of available pages
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public int GetNumberOfPages(Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            this.ValidateSession(sessionID);

            int pages = 0;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                var searchService = (ISearchableService)this.Service;
                // No page size is passed, so the count follows whatever size the service applies.
                // It returns 0 after a handled failure.
                pages = searchService.GetNumberOfPages(idBranch, conditions);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return pages;
        }

        /// <summary>
        /// Returns the number of records the search may return
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public int GetTotalRecords(Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            this.ValidateSession(sessionID);

            int records = 0;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                var searchService = (ISearchableService)this.Service;
                // Returns 0 after a handled failure, which the caller cannot tell apart from a
                // search with no matches.
                records = searchService.GetTotalRecords(idBranch, conditions);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return records;
        }

        /// <summary>
        /// Returns a DataTable that contains the search results
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataTable Search(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            this.ValidateSession(sessionID);

            DataTable data = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                var searchService = (ISearchableService)this.Service;
                // page and pageSize reach the service unchanged, because this method checks no
                // ranges, so values such as 0 or negatives are passed as given.
                data = searchService.Search(idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return data;
        }

        /// <summary>
        /// Returns a DataTable that contains all the search results
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public DataTable Search(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder)
        {
            this.ValidateSession(sessionID);

            DataTable data = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                var searchService = (ISearchableService)this.Service;
                // This overload passes no page or page size, so the service is asked for every
                // matching row in one table.
                data = searchService.Search(idBranch, conditions, sortOrder);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return data;
        }

        /// <summary>
        /// Returns all records matching the criteria given
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public DataTable Search(Guid sessionID, int idBranch, string keyword)
        {
            this.ValidateSession(sessionID);

            DataTable data = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                ISearchableService searchService = this.Service;
                // The branch and keyword are passed unchanged, and the result is null after a
                // handled failure.
                data = searchService.Search(idBranch, keyword);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return data;
        }

        /// <summary>
        /// Loads the classifiers available for the specified branch
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idSucursal"></param>
        /// <returns></returns>
        public List<Clasificacion> LoadClassifiers(Guid sessionID, int idSucursal)
        {
            this.ValidateSession(sessionID);

            List<Clasificacion> classifiers = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                // Classifiers are loaded per branch (idSucursal), while LoadClassifications below
                // loads values per item.
                classifiers = this.Service.LoadClassifiers(idSucursal);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return classifiers;
        }

        /// <summary>
        /// Loads the classification values of the specified item
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public List<ClasificacionValor> LoadClassifications(Guid sessionID, int itemID)
        {
            this.ValidateSession(sessionID);

            List<ClasificacionValor> classifications = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                // The item's classification values come back as the service's list, or null after
                // a handled failure.
                classifications = this.Service.LoadClassifications(itemID);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return classifications;
        }

        /// <summary>
        /// Loads the parameter values of the specified item
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public List<ParametroValor> LoadParametrosValores(Guid sessionID, int itemID)
        {
            this.ValidateSession(sessionID);

            List<ParametroValor> values = null;

            try
            {
                this.Connection = Miratix.Data.DataServices.OpenConnection();

                this.Service.SessionID = sessionID;
                this.Service.Connection = this.Connection;

                // Follows the same read pattern as the other loaders: one connection, no
                // transaction, and either the service's list or null.
                values = this.Service.LoadParametrosValores(itemID);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                Miratix.Data.DataServices.CloseConnection(this.Connection);
            }

            return values;
        }
    }
}
