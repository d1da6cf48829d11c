/*
 * Reads and maintains price lists for the sales module. The list's name and account go through the
 * catalog base class, while the price of each article and service and the clients assigned to the
 * list are handled by separate database routines. Listings come in pairs, a paged Load method and
 * a GetTotal method, built on the same database function and parameters so a pager's count agrees
 * with the rows. All commands run on the Connection and Transaction given to the constructor.
 * Writes record the session user and workstation, and any failure surfaces as a BusinessException
 * that wraps the original error.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Extends CatalogService with the Sales schema and ListasPrecios table given in the
    /// constructor. The overrides at the end add Nombre and IdCuenta to the base detail and update
    /// steps.
    /// </summary>
    public  class ListaPreciosService:CatalogService<ListaPreciosInfo>
    {
        /// <summary>
        /// Pages through the articles of a price list for one branch. The branch goes in both as a
        /// function parameter and as the search's third argument, while conditions, order and page
        /// size come straight from the request.
        /// </summary>
        public DataTable LoadArticulos(int idListaPrecios, int idSucursal, SearchRequest request)
        {
            DataTable dtbl = new DataTable();
            try
            {
                SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
                parameters.Add("@IdListaPrecios", DbType.Int32).Value = idListaPrecios;
                parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
                // Each search in this class runs with the manager's local cache turned off.
                mngr.UseLocalCache = false;
                // Unpaged requests pass 0, and paged ones add one to the caller's index. With
                // Paged set, PageIndex 2 is requested as page 3.
                int pageIndex = 0;
                if (request.Paged)
                    pageIndex = request.PageIndex + 1;
                dtbl = mngr.Search("Sales.fxListasPreciosArticulos", parameters, idSucursal, request.Conditions, request.Order, pageIndex, request.PageSize);
            }
            catch (Exception ex)
            {
                // This always rethrows, so the empty table created above is never returned after a
                // failure. The original exception is kept as the inner exception.
                throw new BusinessException("Error al cargar los artículos de la lista de precios", ex);
            }
            return dtbl;
        }

        /// <summary>
        /// Returns the price lists available to one branch. Unlike the discount-group list, it
        /// sends only the branch and no user identity.
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            DataTable dtbl = new DataTable();
            try
            {
                FunctionSQL cmd = new FunctionSQL("Sales", "fxListasPreciosCBO", this.Connection, this.Transaction);
                cmd.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = idSucursal;
                dtbl = cmd.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de lista de precios.", ex);
            }
            return dtbl;
        }

        /// <summary>
        /// Counts the rows LoadArticulos pages through. Keep its function name, parameters and
        /// third argument identical to that method, or the totals and the pages will disagree.
        /// </summary>
        public int GetTotalArticulos(int idListaPrecios, int idSucursal, SearchConditionCollection condiciones)
        {
            try
            {
                SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
                parameters.Add("@IdListaPrecios", DbType.Int32).Value = idListaPrecios;
                parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
                mngr.UseLocalCache = false;
                return mngr.GetTotalRecords("Sales.fxListasPreciosArticulos", parameters, idSucursal, condiciones);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al determinar la cantidad total de artículos de la lista de precios", ex);
            }
        }

        /// <summary>
        /// Writes one article's price and currency for the list, along with the session user and
        /// workstation. The price goes as Decimal and the currency as an Int32 id, and neither is
        /// checked before the call.
        /// </summary>
        public void UpdateArticulo(int idListaPrecios, ArticuloListaPrecios articulo)
        {
            try
            {
                StoredProcedure cmd = new StoredProcedure("Sales", "ListasPreciosArticulosINS", this.Connection, this.Transaction);
                cmd.Parameters.Add("@IdListaPrecios", System.Data.DbType.Int32).Value = idListaPrecios;
                cmd.Parameters.Add("@IdArticulo", System.Data.DbType.Int32).Value = articulo.ID;
                cmd.Parameters.Add("@Precio", System.Data.DbType.Decimal).Value = articulo.Precio;
                cmd.Parameters.Add("@IdDivisa", System.Data.DbType.Int32).Value = articulo.IdDivisa;
                cmd.Parameters.Add("@UserUpdate", System.Data.DbType.Int32).Value = this.Session.User.Identity;
                cmd.Parameters.Add("@PCUpdate", System.Data.DbType.String).Value = this.Session.WorkStation;
                cmd.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actulizar el precio del artículo.", ex);
            }
        }

        /// <summary>
        /// Same flow as LoadArticulos over the services function, including the shift of one on the
        /// page index when Paged is set.
        /// </summary>
        public DataTable LoadServicios(int idListaPrecios, int idSucursal, SearchRequest request)
        {
            DataTable dtbl = new DataTable();
            try
            {
                SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
                parameters.Add("@IdListaPrecios", DbType.Int32).Value = idListaPrecios;
                parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
                mngr.UseLocalCache = false;
                int pageIndex = 0;
                if (request.Paged)
                    pageIndex = request.PageIndex + 1;
                dtbl = mngr.Search("Sales.fxListasPreciosServicios", parameters, idSucursal, request.Conditions, request.Order, pageIndex, request.PageSize);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los servicios de la lista de precios", ex);
            }
            return dtbl;
        }

        /// <summary>
        /// Paired with LoadServicios; both must use the same function and parameters for the count
        /// to match the loaded pages.
        /// </summary>
        public int GetTotalServicios(int idListaPrecios, int idSucursal, SearchConditionCollection condiciones)
        {
            try
            {
                SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
                parameters.Add("@IdListaPrecios", DbType.Int32).Value = idListaPrecios;
                parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

                SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
                mngr.UseLocalCache = false;
                return mngr.GetTotalRecords("Sales.fxListasPreciosServicios", parameters, idSucursal, condiciones);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al determinar la cantidad total de artículos de la lista de precios", ex);
            }
        }

        public void UpdateServicio(int idListaPrecio, ServicioListaPrecios servicio)
        {
            try
            {
                StoredProcedure cmd = new StoredProcedure("[Sales]", "[ListasPreciosServiciosINS]", this.Connection, this.Transaction);
                cmd.Parameters.Add("@IdListaPrecios", System.Data.DbType.Int32).Value = idListaPrecio;
                cmd.Parameters.Add("@IdServicio", System.Data.DbType.Int32).Value = servicio.ID;
                cmd.Parameters.Add("@Precio", System.Data.DbType.Decimal).Value = servicio.Precio;
                cmd.Parameters.Add("@IdDivisa", System.Data.DbType.Int32).Value = servicio.IdDivisa;
                
                cmd.Parameters.Add("@UserUpdate", System.Data.DbType.Int32).Value = this.Session.User.Identity;
                cmd.Parameters.Add("@PCUpdate", System.Data.DbType.String).Value = this.Session.WorkStation;
                cmd.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actulizar el precio del servicio.", ex);
            }
        }

        /// <summary>
        /// Pages through the clients of the price list, filtered by a company and by a user id that
        /// the caller passes rather than one taken from the session. The search's third argument is
        /// 0 here, where the article and service lists pass the branch.
        /// </summary>
        public DataTable LoadClientes(int idListaPrecios, int idEmpresa, int idUsuario, SearchRequest request)
        {
            DataTable dtbl = new DataTable();
            try
            {
                SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
                parameters.Add("@IdListaPrecios", DbType.Int32).Value = idListaPrecios;
                parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
                mngr.UseLocalCache = false;
                int pageIndex = 0;
                if (request.Paged)
                    pageIndex = request.PageIndex + 1;
                dtbl = mngr.Search("Sales.fxListaPreciosClientes", parameters, 0, request.Conditions, request.Order, pageIndex, request.PageSize);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los clientes de la lista de precios", ex);
            }
            return dtbl;
        }

        /// <summary>
        /// Counts what LoadClientes returns, using the same function, the same three parameters and
        /// the same 0 third argument.
        /// </summary>
        public int GetTotalClientes(int idListaPrecios, int idEmpresa, int idUsuario, SearchConditionCollection condiciones)
        {
            try
            {
                SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
                parameters.Add("@IdListaPrecios", DbType.Int32).Value = idListaPrecios;
                parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
                mngr.UseLocalCache = false;
                return mngr.GetTotalRecords("Sales.fxListaPreciosClientes", parameters, 0, condiciones);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al determinar la cantidad total de artículos de la lista de precios", ex);
            }
        }

        /// <summary>
        /// Assigns one client to the price list with a single procedure call, stamping the session
        /// user and workstation. Nothing here checks for an existing assignment first.
        /// </summary>
        public void AddCliente(int idListaPrecios, int idCliente)
        {
            try
            {
                StoredProcedure cmd = new StoredProcedure("Sales", "ListasPreciosClientesINS", this.Connection, this.Transaction);
                cmd.Parameters.Add("@IdCliente", System.Data.DbType.Int32).Value = idCliente;
                cmd.Parameters.Add("@IdListaPrecios", System.Data.DbType.Int32).Value = idListaPrecios;
                cmd.Parameters.Add("@UserUpdate", System.Data.DbType.Int32).Value = this.Session.User.Identity;
                cmd.Parameters.Add("@PCUpdate", System.Data.DbType.String).Value = this.Session.WorkStation;
                cmd.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la lista de precios del cliente.", ex);
            }
        }

        #region 	CatalogService

        /// <summary>
        /// Creates a new instance of the ListaPreciosService class.
        /// </summary>
        public ListaPreciosService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Sales", "ListasPrecios", sessionID)
        {
            // The connection and transaction stored here are shared by every command and search
            // manager this service creates. The shorter overloads reach this constructor with null
            // for whichever they omit.
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Creates a new instance of the ListaPreciosService class.
        /// </summary>
        public ListaPreciosService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Creates a new instance of the ListaPreciosService class.
        /// </summary>
        public ListaPreciosService(Guid sessionID) : this(sessionID, null)
        {
        }

        /// <summary>
        /// Chains to the session-only overload with Guid.Empty, which leaves both the connection
        /// and the transaction null.
        /// </summary>
        internal ListaPreciosService() : this(System.Guid.Empty)
        {
        }

        /// <summary>
        /// Lets the base lookup run first and only then reads Nombre and IdCuenta from ItemInfo. A
        /// DBNull name turns into an empty string through ToString, while a DBNull IdCuenta makes
        /// the int cast throw InvalidCastException.
        /// </summary>
        public override void GetDetail(int idListaPrecios, ListaPreciosInfo listaPrecios, bool checkStatus)
        {
            base.GetDetail(idListaPrecios, listaPrecios, checkStatus);
			
			listaPrecios.Nombre = this.ItemInfo["Nombre"].ToString();
            listaPrecios.IdCuenta = (int)this.ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// Puts the list's name and account on SPUpdate before handing off to base.Update, so both
        /// parameters are present when the base method runs. The base result is returned as is.
        /// </summary>
        public override ListaPreciosInfo Update(ListaPreciosInfo listaPrecios)
        {
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = listaPrecios.Nombre;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = listaPrecios.IdCuenta;

            
			ListaPreciosInfo updatedInfo = base.Update(listaPrecios);
			return updatedInfo;
		}

        /// <summary>
        /// Adds no checks of its own; the outcome is whatever the base validation returns.
        /// </summary>
        protected override bool ValidateInfo(ListaPreciosInfo listaPrecios)
		{
            return base.ValidateInfo(listaPrecios);
		}

        /// <summary>
        /// Returns a new ListaPreciosInfo from its parameterless constructor; nothing is read from
        /// or saved to the database here.
        /// </summary>
        public override ListaPreciosInfo Create()
        {
            return new ListaPreciosInfo();
        }

        #endregion
    }
}
