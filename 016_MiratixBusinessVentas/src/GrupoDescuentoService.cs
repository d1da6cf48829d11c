/*
 * Reads and maintains discount groups for the sales module. The group's own name and account go
 * through the catalog base class, while its articles, services and clients are listed, counted and
 * written through separate database routines. Each listing is a pair of methods, a paged Load
 * method and a GetTotal method, and both must call the same database function with the same
 * parameters so the count matches the pages a caller walks. Every method uses the Connection and
 * Transaction set by the constructor, and every write records the session user and workstation.
 * Any failure is rethrown as a BusinessException that carries the original exception.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Builds on CatalogService using the schema and table names given in the constructor. The
    /// detail, update, validate and create overrides at the end extend the base catalog steps for
    /// the Nombre and IdCuenta fields.
    /// </summary>
    public class GrupoDescuentoService:CatalogService<GrupoDescuentoInfo>
    {
		/// <summary>
		/// Returns the groups offered for one branch. The database function receives the session
		/// user's identity as well as the branch, so the caller only supplies the branch.
		/// </summary>
		public DataTable LoadList(int idSucursal)
		{
			DataTable dtbl = new DataTable();
			try
			{
				FunctionSQL cmd = new FunctionSQL("Sales", "fxGruposDescuentosLST", this.Connection, this.Transaction);
				cmd.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = this.Session.User.Identity;
				cmd.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = idSucursal;
				dtbl = cmd.GetTable();
			}
			catch (Exception ex)
			{
				// The catch always throws, so a failure never returns the empty table created
				// above; callers get a BusinessException whose inner exception is the underlying
				// error.
				throw new BusinessException("Error al obtener la lista de grupos de descuentos.", ex);
			}
			return dtbl;
		}
        
		/// <summary>
		/// Pages through a group's articles for one branch. The group and branch go in as function
		/// parameters, and the branch is also passed as the search's separate third argument. The
		/// request supplies the filter conditions, sort order and page size.
		/// </summary>
		public DataTable LoadArticulos(int idGrupoDescuentos, int idSucursal, SearchRequest request)
		{
			DataTable dtbl = new DataTable();
			try
			{
				SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
				parameters.Add("@IdGrupoDescuentos", DbType.Int32).Value = idGrupoDescuentos;
                parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
				SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
				// Local caching is switched off before every search in this class, so each call
				// runs without the manager's local cache.
				mngr.UseLocalCache = false;
				// An unpaged request passes page 0, while a paged one shifts its index up by one.
				// For example, PageIndex 0 with Paged set goes out as page 1, and PageIndex 4 goes
				// out as page 5.
				int pageIndex = 0;
				if (request.Paged)
					pageIndex = request.PageIndex + 1;
                dtbl = mngr.Search("Sales.fxGruposDescuentosArticulos", parameters, idSucursal, request.Conditions, request.Order, pageIndex, request.PageSize);
            }
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar los artículos del grupo de descuentos", ex);
			}
			return dtbl;
		}

		/// <summary>
		/// Counts the rows LoadArticulos pages through, without order or page size. It must keep
		/// the same function name, parameters and third argument as LoadArticulos, or a pager built
		/// from this total will not match the rows actually loaded.
		/// </summary>
		public int GetTotalArticulos(int idGrupoDescuentos, int idSucursal, SearchConditionCollection condiciones)
		{
			try
			{
				SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
				parameters.Add("@IdGrupoDescuentos", DbType.Int32).Value = idGrupoDescuentos;
                parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
				SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
				mngr.UseLocalCache = false;
				return mngr.GetTotalRecords("Sales.fxGruposDescuentosArticulos", parameters,idSucursal, condiciones);
            }
			catch (Exception ex)
			{
				throw new BusinessException("Error al determinar la cantidad total de artículos del grupo de descuentos", ex);
			}
		}

		/// <summary>
		/// Writes the five discount percentages of one article in the group, from
		/// PorcentajeDescuento1 to PorcentajeDescuento5. The session user and workstation are sent
		/// with them. The values are passed as given, with no range check before the call.
		/// </summary>
		public void UpdateArticulo(int idGrupoDescuentos, ArticuloGrupoDescuentos articulo)
		{
			try
			{
				StoredProcedure cmd = new StoredProcedure("Sales", "GruposDescuentosArticulosINS", this.Connection, this.Transaction);
				cmd.Parameters.Add("@IdGrupoDescuentos", System.Data.DbType.Int32).Value = idGrupoDescuentos;
				cmd.Parameters.Add("@IdArticulo", System.Data.DbType.Int32).Value = articulo.ID;
				cmd.Parameters.Add("@PorcDescuento1", System.Data.DbType.Decimal).Value = articulo.PorcentajeDescuento1;
				cmd.Parameters.Add("@PorcDescuento2", System.Data.DbType.Decimal).Value = articulo.PorcentajeDescuento2;
				cmd.Parameters.Add("@PorcDescuento3", System.Data.DbType.Decimal).Value = articulo.PorcentajeDescuento3;
				cmd.Parameters.Add("@PorcDescuento4", System.Data.DbType.Decimal).Value = articulo.PorcentajeDescuento4;
				cmd.Parameters.Add("@PorcDescuento5", System.Data.DbType.Decimal).Value = articulo.PorcentajeDescuento5;
				cmd.Parameters.Add("@UserUpdate", System.Data.DbType.Int32).Value = this.Session.User.Identity;
				cmd.Parameters.Add("@PCUpdate", System.Data.DbType.String).Value = this.Session.WorkStation;
				cmd.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al actulizar los descuentos del artículo.", ex);
			}
		}

		/// <summary>
		/// Follows the same steps as LoadArticulos but over the group's services function,
		/// including the shift of one on the page index when Paged is set.
		/// </summary>
		public DataTable LoadServicios(int idGrupoDescuentos, int idSucursal, SearchRequest request)
		{
			DataTable dtbl = new DataTable();
			try
			{
				SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
				parameters.Add("@IdGrupoDescuentos", DbType.Int32).Value = idGrupoDescuentos;
                parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
				SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
				mngr.UseLocalCache = false;
				int pageIndex = 0;
				if (request.Paged)
					pageIndex = request.PageIndex + 1;
				dtbl = mngr.Search("Sales.fxGruposDescuentosServicios", parameters,  idSucursal, request.Conditions, request.Order, pageIndex, request.PageSize);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar los servicios del grupo de descuentos", ex);
			}
			return dtbl;
		}

		/// <summary>
		/// Paired with LoadServicios: it uses the same function and parameters so that the total
		/// agrees with the pages that method returns.
		/// </summary>
		public int GetTotalServicios(int idGrupoDescuentos, int idSucursal, SearchConditionCollection condiciones)
		{
			try
			{
				SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
				parameters.Add("@IdGrupoDescuentos", DbType.Int32).Value = idGrupoDescuentos;
                parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

				SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
				mngr.UseLocalCache = false;
				return mngr.GetTotalRecords("Sales.fxGruposDescuentosServicios", parameters, idSucursal, condiciones);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al determinar la cantidad total de servicios en el grupo de descuentos.", ex);
			}
		}

		public void UpdateServicio(int idGrupoDescuentos, ServicioGrupoDescuentos servicio)
		{
			try
			{
				StoredProcedure cmd = new StoredProcedure("Sales", "GruposDescuentosServiciosINS", this.Connection, this.Transaction);
				cmd.Parameters.Add("@IdGrupoDescuentos", System.Data.DbType.Int32).Value = idGrupoDescuentos;
				cmd.Parameters.Add("@IdServicio", System.Data.DbType.Int32).Value = servicio.ID;
				cmd.Parameters.Add("@PorcDescuento1", System.Data.DbType.Decimal).Value = servicio.PorcentajeDescuento1;
				cmd.Parameters.Add("@PorcDescuento2", System.Data.DbType.Decimal).Value = servicio.PorcentajeDescuento2;
				cmd.Parameters.Add("@PorcDescuento3", System.Data.DbType.Decimal).Value = servicio.PorcentajeDescuento3;
				cmd.Parameters.Add("@PorcDescuento4", System.Data.DbType.Decimal).Value = servicio.PorcentajeDescuento4;
				cmd.Parameters.Add("@PorcDescuento5", System.Data.DbType.Decimal).Value = servicio.PorcentajeDescuento5;
                cmd.Parameters.Add("@UserUpdate", System.Data.DbType.Int32).Value = this.Session.User.Identity;
				cmd.Parameters.Add("@PCUpdate", System.Data.DbType.String).Value = this.Session.WorkStation;
				cmd.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al actulizar los descuentos del servicio.", ex);
			}
		}

		/// <summary>
		/// Pages through the clients of the group. Unlike the article and service lists, it takes a
		/// company and an explicit user id instead of a branch. It passes 0 as the search's third
		/// argument, where those lists pass the branch.
		/// </summary>
		public DataTable LoadClientes(int idGrupoDescuentos, int idEmpresa, int idUsuario, SearchRequest request)
		{
			DataTable dtbl = new DataTable();
			try
			{
				SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
				parameters.Add("@IdGrupoDescuentos", DbType.Int32).Value = idGrupoDescuentos;
				parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
				SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
				mngr.UseLocalCache = false;
				int pageIndex = 0;
				if (request.Paged)
					pageIndex = request.PageIndex + 1;
				dtbl = mngr.Search("Sales.fxGruposDescuentosClientes", parameters,  0, request.Conditions, request.Order, pageIndex, request.PageSize);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar los clientes del grupo de descuentos.", ex);
			}
			return dtbl;
		}

		/// <summary>
		/// Counts what LoadClientes pages through, using the same function, the same three
		/// parameters and the same 0 third argument.
		/// </summary>
		public int GetTotalClientes(int idGrupoDescuentos, int idEmpresa, int idUsuario, SearchConditionCollection condiciones)
		{
			try
			{
				SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
				parameters.Add("@IdGrupoDescuentos", DbType.Int32).Value = idGrupoDescuentos;
				parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;

				SearchManager mngr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
				mngr.UseLocalCache = false;
				return mngr.GetTotalRecords("Sales.fxGruposDescuentosClientes", parameters, 0, condiciones);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al determinar la cantidad total de artículos del grupo de descuentos.", ex);
			}
		}

		/// <summary>
		/// Links one client to the group with a single procedure call. Nothing here checks whether
		/// the client is already linked before the call.
		/// </summary>
		public void AddCliente(int idGrupoDescuentos, int idCliente)
		{
			try
			{
				StoredProcedure cmd = new StoredProcedure("Sales", "GruposDescuentosClientesINS", this.Connection, this.Transaction);
				cmd.Parameters.Add("@IdCliente", System.Data.DbType.Int32).Value = idCliente;
				cmd.Parameters.Add("@IdGrupoDescuentos", System.Data.DbType.Int32).Value = idGrupoDescuentos;
                cmd.Parameters.Add("@UserUpdate", System.Data.DbType.Int32).Value = this.Session.User.Identity;
                cmd.Parameters.Add("@PCUpdate", System.Data.DbType.String).Value = this.Session.WorkStation;
                cmd.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al actualizar el grupo de descuentos del cliente.", ex);
			}
		}

		#region 	CatalogService


		/// <summary>
		/// Passes the catalog's schema and table to the base class and stores the connection and
		/// transaction. Every method here hands these to its commands and search managers. The
		/// shorter overloads chain to this one with null for whatever they omit.
		/// </summary>
		public GrupoDescuentoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Sales", "GruposDescuentos", sessionID)
        {
			this.Connection = connection;
			this.Transaction = transaction;
		}

		public GrupoDescuentoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection,null)
        {
		}

		public GrupoDescuentoService(Guid sessionID) : this( sessionID,null)
        {
		}

		internal GrupoDescuentoService() : this(System.Guid.Empty)
        {
		}

		/// <summary>
		/// Runs the base lookup first and only then reads Nombre and IdCuenta from ItemInfo. A
		/// DBNull name becomes an empty string through ToString, while a DBNull or non-Int32
		/// IdCuenta makes the cast throw InvalidCastException.
		/// </summary>
		public override void GetDetail(int idArticulo, GrupoDescuentoInfo grupoDescuentos, bool checkStatus)
        {
			base.GetDetail(idArticulo, grupoDescuentos, checkStatus);
			
			grupoDescuentos.Nombre = this.ItemInfo["Nombre"].ToString();
			grupoDescuentos.IdCuenta = (int)this.ItemInfo["IdCuenta"];
		}

		/// <summary>
		/// Adds the two group-specific parameters to SPUpdate before calling base.Update, so they
		/// are already on the command when the base method runs. The base result is returned
		/// unchanged.
		/// </summary>
		public override GrupoDescuentoInfo Update(GrupoDescuentoInfo grupoDescuentos)
        {
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = grupoDescuentos.Nombre;
			this.SPUpdate.Parameters.Add("@IdCuenta", DbType.String).Value = grupoDescuentos.IdCuenta;
			
			GrupoDescuentoInfo updatedInfo = base.Update(grupoDescuentos);
			return updatedInfo;
		}

		/// <summary>
		/// A name equal to string.Empty is rejected by throwing a BusinessException rather than
		/// returning false. Only a name that passes this check goes on to the base checks.
		/// </summary>
		protected override bool ValidateInfo(GrupoDescuentoInfo grupoDescuento)
		{
			if (grupoDescuento.Nombre == string.Empty)
				throw new BusinessException("El nombre del grupo de descuento no puede estar vacío.");
		
			return base.ValidateInfo (grupoDescuento);
		}

		/// <summary>
		/// Returns a GrupoDescuentoInfo built by its parameterless constructor; nothing is read
		/// from or written to the database here.
		/// </summary>
		public override GrupoDescuentoInfo Create()
        {
			GrupoDescuentoInfo item = new GrupoDescuentoInfo();
			return item;
		}
    }
    #endregion
}
