/*
 * Exposes article queries for purchasing: provider-scoped record counts, page counts and paged
 * search, the tax assignments of an article, and a cost calculation. Each public method validates
 * the session, opens a connection into the inherited Connection member, builds an ArticuloService
 * for that session and connection, forwards its arguments unchanged, and closes the connection in
 * a finally block. Exceptions go to HandlException, and if it returns instead of throwing, the
 * caller gets the starting value of 0 or null. None of these methods begins a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix;
using Miratix.Kernel.Search;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Compras
{
    public class ArticuloFacade : CatalogFacade<ArticuloInfo, ArticuloService>
    {
        /// <summary>
        /// The ArticuloService passed to the base class is constructed without session or
        /// connection arguments, while the methods below construct per-call instances with them.
        /// </summary>
        public ArticuloFacade() : base(new ArticuloService())
        {
        }

        #region Consultas
        /// <summary>
        /// Forwards provider, branch and conditions to the service unchanged, and the facade adds
        /// no filtering of its own.
        /// </summary>
        public int GetTotalRecordsArticulosProveedor(Guid sessionID, int idProveedor, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);

            // Stays 0 if the service call throws and HandlException returns, so a result of 0 can
            // mean no matches or a handled failure.
            int Data = 0;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloService(sessionID, Connection, Transaction);
                Data = Service.GetTotalRecordsArticulosProveedor(idProveedor, idBranch, conditions);
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return Data;
        }

        /// <summary>
        /// No page size reaches the service, so whatever size the page count is based on is set on
        /// the service side and not by the caller.
        /// </summary>
        public int GetNumberOfPagesArticulosProveedor(Guid sessionID, int idProveedor, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);

            int Data = 0;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloService(sessionID, Connection, Transaction);
                Data = Service.GetNumberOfPagesArticulosProveedor(idProveedor, idBranch, conditions);
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return Data;
        }

        /// <summary>
        /// page and pageSize go to the service untouched, so whether pages start at zero or one,
        /// and what happens out of range, are the service's rules. Null after a handled failure.
        /// </summary>
        public DataTable SearchArticulosProveedor(Guid sessionID, int idProveedor, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloService(sessionID, Connection, Transaction);
                Data = Service.SearchArticulosProveedor(idProveedor, idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return Data;
        }

        /// <summary>
        /// Uses a local service variable instead of the inherited Service member, so this call
        /// leaves that member as it was.
        /// </summary>
        public List<ImpuestoAsignacionInfo> LoadImpuestos(Guid sessionID, int idArticulo)
        {
            ValidateSession(sessionID);

            List<ImpuestoAsignacionInfo> data = null;

            try
            {
                Connection = DataServices.OpenConnection();
                ArticuloService service = new ArticuloService(sessionID, Connection, Transaction);
                data = service.LoadImpuestos(idArticulo);
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return data;
        }

        public CostoInfo CalcularCosto(Guid sessionID, int idArticulo, int idUnidadMedida, int idProveedor, int idEmpresa)
        {
            CostoInfo costo = null;
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                // Built without the Transaction argument that the other methods in this class
                // pass.
                ArticuloService service = new ArticuloService(sessionID, Connection);
                costo = service.CalcularCosto(idArticulo, idUnidadMedida, idProveedor, idEmpresa);
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return costo;
        }
        #endregion
    }
}
