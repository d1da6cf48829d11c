/*
 * Exposes article operations to session holders: checking whether a stock entry is assigned,
 * mapping a stock entry to its article, reading and updating an article's price-list and
 * discount-group rows, and computing a price. Every public method follows the same sequence. It
 * validates the session, opens a connection, builds an ArticuloService bound to that session and
 * connection, and delegates to it. Any exception is routed to HandlException, and the connection
 * is closed in finally. The connection, and in most methods the service, are stored in the
 * inherited Connection and Service members, so each call overwrites what the previous call left
 * there. No method here opens a transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.General;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Inherits the catalog operations of CatalogFacade for ArticuloInfo. The constructor gives the
    /// base an ArticuloService with no session or connection, and the methods below build their own
    /// service for each call.
    /// </summary>
    public class ArticuloFacade : Miratix.Kernel.Business.CatalogFacade<ArticuloInfo, ArticuloService>
    {
        public ArticuloFacade()
            : base(new ArticuloService())
        {
        }

        /// <summary>
        /// Returns whether the given stock entry counts as assigned, as decided by ArticuloService.
        /// The result starts as false, so if HandlException returns instead of throwing, the caller
        /// sees false.
        /// </summary>
        public bool ArticuloAsignadoCheck(Guid SessionID, int IdArticuloStock)
        {
            // Runs before the try block, so an invalid session never reaches HandlException and no
            // connection is opened.
            ValidateSession(SessionID);
            bool asignado = false;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloService(SessionID, Connection);
                asignado = Service.ArticuloAsignadoCheck(IdArticuloStock);               
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Runs on success and on failure alike. It is the only place where the connection
                // opened above is released.
                DataServices.CloseConnection(Connection);
            }
            return asignado;
        }

        /// <summary>
        /// Looks up the article id that owns the given stock id. The value starts at 0, so a 0
        /// result can mean either that the service returned 0 or that HandlException swallowed a
        /// failure.
        /// </summary>
        public int GetArticuloByArticuloStock(Guid SessionID, int IdArticuloStock)
        {
            ValidateSession(SessionID);
            int IdArticulo = 0;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloService(SessionID, Connection);
                IdArticulo = Service.GetArticuloByArticuloStock(IdArticuloStock);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return IdArticulo;
        }
        #region Listas de precios

        /// <summary>
        /// Carga lista de precios del articulo seleccionado
        /// </summary>
        /// <param name="SessionID">Id de la sesión</param>
        /// <param name="IdArticulo">Id del articulo</param>
        /// <param name="IdEmpresa">Id de la sucursal</param>
        public DataTable LoadArticuloListaPrecios(Guid SessionID, int IdEmpresa, int IdArticulo)
        {
            ValidateSession(SessionID);
            // Starts as an empty DataTable rather than null, so if HandlException swallows a
            // failure, the caller gets a table with no rows instead of null.
            DataTable Tabla = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloService(SessionID, Connection);
                Tabla = Service.LoadArticuloListaPrecios(IdEmpresa, IdArticulo);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return Tabla;
        }

        /// <summary>
        /// Actualiza la relación de listas de precios
        /// </summary>
        /// <param name="sessionID">Id de la sesión</param>
        /// <param name="ID">Id de la relación</param>
        /// <param name="IdArticulo">Id del artículo</param>
        /// <param name="Precio">Precio</param>
        /// <param name="IdDivisa">Id de la divisa</param>
        public bool UpdateArticuloListaPrecios(Guid sessionID, int ID, int IdArticulo, decimal Precio, int IdDivisa)
        {
            // Declared before the session check. It stays false unless the service reports
            // success, including when HandlException swallows a failure.
            bool resultado = false;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloService(sessionID, Connection);
                // The row is identified by ID. IdArticulo, Precio and IdDivisa are forwarded
                // unchanged, so this facade does not check price or currency.
                resultado = Service.UpdateArticuloListaPrecios(ID, IdArticulo, Precio, IdDivisa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return resultado;
        }
        #endregion Listas de precios

        #region Grupos de descuentos
        /// <summary>
        /// Carga grupo de descuento del articulo seleccionado
        /// </summary>
        /// <param name="SessionID">Id de la sesión</param>
        /// <param name="IdArticulo">Id del articulo</param>
        /// <param name="IdEmpresa">Id de la sucursal</param>
        public DataTable LoadArticuloGrupoDescuento(Guid SessionID, int IdEmpresa, int IdArticulo)
        {
            ValidateSession(SessionID);
            // Same empty-table default as LoadArticuloListaPrecios, so a swallowed failure yields
            // zero rows, not null.
            DataTable Tabla = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloService(SessionID, Connection);
                Tabla = Service.LoadArticuloGrupoDescuento(IdEmpresa, IdArticulo);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return Tabla;
        }

        /// <summary>
        /// Actualiza la relación de grupos de descuentos
        /// </summary>
        /// <param name="sessionID">Id de la sesión</param>
        /// <param name="ID">Id de la relación</param>
        /// <param name="IdArticulo">Id del artículo</param>
        public bool UpdateArticuloGrupoDescuento(Guid sessionID, int ID, int IdArticulo, decimal porcDesc1, decimal porcDesc2, decimal porcDesc3, decimal porcDesc4, decimal porcDesc5)
        {
            // Returns the service's outcome, or false on a swallowed failure. The five percentages
            // are forwarded untouched and in order, so the order the caller passes them in is the
            // order the service receives.
            bool resultado = false;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloService(sessionID, Connection);
                resultado = Service.UpdateArticuloGrupoDescuento(ID, IdArticulo, porcDesc1, porcDesc2, porcDesc3, porcDesc4, porcDesc5);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return resultado;
        }
        #endregion

        #region Calculo de precios
        /// <summary>
        /// Computes a price for an article sold to a given client, company and sales zone; which
        /// price list and discount group apply is left to ArticuloService. Unlike the methods
        /// above, the service is a local variable, so the inherited Service member keeps its
        /// previous value.
        /// </summary>
        public PrecioInfo CalcularPrecio(Guid sessionID, int idArticulo, int idCliente, int idEmpresa, int idZonaVenta)
        {
            // Stays null if the calculation fails and HandlException returns, so callers must be
            // ready for a null PrecioInfo.
            PrecioInfo precio = null;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                ArticuloService service = new ArticuloService(sessionID, Connection);
                precio = service.CalcularPrecio(idArticulo, idCliente, idEmpresa, idZonaVenta);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return precio;
        }

        /// <summary>
        /// Overload that takes the price list and discount group ids directly instead of a client
        /// id. It otherwise follows the same steps as the other overload, with the same null
        /// default.
        /// </summary>
        public PrecioInfo CalcularPrecio(Guid sessionID, int idArticulo, int idListaPrecios, int idGrupoDescuentos, int idEmpresa, int idZonaVenta)
        {
            PrecioInfo precio = null;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                ArticuloService service = new ArticuloService(sessionID, Connection);
                precio = service.CalcularPrecio(idArticulo, idListaPrecios, idGrupoDescuentos, 
                    idEmpresa, idZonaVenta);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return precio;
        }
        #endregion Calculo de precios
    }
}
