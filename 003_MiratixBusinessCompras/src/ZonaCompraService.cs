/*
 * Serves the purchasing-zone catalog (Purchasing schema, ZonasCompra table) on the generic catalog
 * base and adds zone-specific database calls. Zone lists, searches, per-zone user access and cost
 * restrictions are read through database functions that return a DataTable or a scalar. User
 * access is granted and revoked through stored procedures that take the service's transaction, so
 * these writes can join a caller's unit of work. The paged selector pair GetTotalRecords2 and
 * Search2 build the same parameters so that a count matches its pages. Loading and saving a zone
 * moves Nombre, IdCuenta and IdRestriccionCosto between the entity and the base's ItemInfo and
 * SPUpdate.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using Miratix.Data;
using Miratix.Kernel;

namespace Miratix.Business.Compras
{
    /// <summary>
    /// Business services used to manipulate the ZonaCompraInfo Collection. Contains methods such as Add, Update, and GetList
    /// </summary>
    public class ZonaCompraService : CatalogService<ZonaCompraInfo>
    {
        #region MyCode

        /// <summary>
        /// Lists zones for a branch, limited to the session user; the read runs on the connection
        /// alone, outside any transaction, and failures surface as BusinessException with the
        /// original text appended.
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            DataTable dtt = new DataTable();            
            try
            {
                FunctionSQL fs = new FunctionSQL("Purchasing", "fxZonasCompraCBO", this.Connection);
                fs.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                fs.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                dtt = fs.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de zonas de compra" + ex);
            }
            return dtt;
        }

        /// <summary>
        /// Grants a user access to a zone on Connection and Transaction, so when the service holds
        /// a transaction, this write commits or rolls back with it.
        /// </summary>
        public void AddUser(int idUser, int IdZonaCompra)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Purchasing", "ZonasCompraAccesosUPD", Connection, Transaction);
                sp.Parameters.Add("@IdZonaCompra", DbType.Int32).Value = IdZonaCompra;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUser;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el acceso al usuario " + ex);
            }
        }

        /// <summary>
        /// Returns the access rows for one zone; unlike the list and search calls, no user filter
        /// is applied.
        /// </summary>
        public DataTable LoadZonasCompraAccess(int IdZonaCompra)
        {
            DataTable dtt = new DataTable();
            try
            {
                FunctionSQL ss = new FunctionSQL("Purchasing", "fxZonasCompraUsuarios", this.Connection);
                ss.Parameters.Add("@idZonaCompra", DbType.Int32).Value = IdZonaCompra;
                dtt = ss.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de accesos a la zona de compra" + ex);
            }
            return dtt;
        }

        /// <summary>
        /// Takes the id of the access record itself, not a user id or zone id, and deletes that
        /// record within the service's transaction.
        /// </summary>
        public void RemoveUser(int IdZonaCompraAcceso)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Purchasing", "ZonasCompraAccesosDEL", Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.Int32).Value = IdZonaCompraAcceso;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el acceso al usuario" + ex);
            }
        }

        public DataTable SearchZonaCompra(int idSucursal, string keyword, int idUsuario)
        {
            DataTable dtt = new DataTable();
            try
            {
                FunctionSQL ss = new FunctionSQL("Purchasing", "fxZonasCompraSearch", this.Connection);
                ss.Parameters.Add("@IdBranch", DbType.Int32).Value = idSucursal;
                ss.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                ss.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                dtt = ss.GetTable();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar la zona de compra" + ex);
            }
            return dtt;
        }

        /// <summary>
        /// Neither this method nor GetRestriccionCosto has a try/catch, so database errors reach
        /// the caller as raised and are not wrapped in BusinessException.
        /// </summary>
        public DataTable LoadRestriccionesCostos()
        {

            FunctionSQL ss = new FunctionSQL("Purchasing", "fxRestriccionesCostosCBO", this.Connection);
            return ss.GetTable();
        }
        public DataTable GetRestriccionCosto(int idZonaCompra)
        {
            // Unlike the other reads in this class, this function also receives the transaction,
            // so it runs inside the caller's transaction when one is set.
            FunctionSQL ss = new FunctionSQL("Purchasing", "fxGetRestriccionCosto", this.Connection,this.Transaction);
            ss.Parameters.Add("@IdZonaCompra", DbType.Int32).Value= idZonaCompra;
            return ss.GetTable();
        }
        /// <summary>
        /// Counts rows of the selector function for the session user and branch. Local caching is
        /// off, so each count goes to the database, and the parameters mirror Search2 so the totals
        /// agree with the pages it returns.
        /// </summary>
        public int GetTotalRecords2(int idBranch, SearchConditionCollection conditions)
        {
            SearchConditionCollection searchConditions = new SearchConditionCollection();
            SearchManager.SearchParameterCollection myParameters = new SearchManager.SearchParameterCollection();
            myParameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            myParameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            
            SearchManager searchManager = new SearchManager(this.SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            return searchManager.GetTotalRecords("Purchasing.fxZonasCompraSelector", myParameters, idBranch, searchConditions);
        }

            /// <summary>
            /// Returns one page of the same selector; page, pageSize and the caller's sort order go
            /// straight to SearchManager.
            /// </summary>
            public DataTable Search2(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchConditionCollection searchConditions = new SearchConditionCollection();
            SearchManager.SearchParameterCollection myParameters = new SearchManager.SearchParameterCollection();
            myParameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            myParameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            
            SearchManager searchManager = new SearchManager(this.SessionID, Connection, Transaction);
            searchManager.UseLocalCache = false;
            return searchManager.Search("Purchasing.fxZonasCompraSelector", myParameters, idBranch, searchConditions, sortOrder, page, pageSize);
        }
        
        public bool HasAccessZonaCompra(int idZonaCompra, int idUsuario)
        {
            FunctionSQL fx = new FunctionSQL("Purchasing", "fxHasAccessZonaCompra", Connection);
            fx.Parameters.Add("@IdZonaCompra", DbType.Int32).Value = idZonaCompra;
            fx.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;

            // The (bool) cast needs the function to return a boolean; a null or DBNull result
            // would throw rather than read as false.
            return (bool)fx.GetScalar();
        }

        #endregion MyCode

        #region Initialization

        /// <summary>
        /// The base is bound to the schema and table first, and the connection and transaction are
        /// assigned afterward. The shorter constructors therefore leave null whichever of the two
        /// they omit, and the internal one also uses an empty session id.
        /// </summary>
        public ZonaCompraService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Purchasing", "ZonasCompra", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public ZonaCompraService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public ZonaCompraService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal ZonaCompraService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Base methods

        /// <summary>
        /// Se sobreescribe el método GetDetail de la Clase Padre.
        /// </summary>
        /// <param name="idZonaCompra"></param>
        /// <param name="zonaCompra"></param>
        public override void GetDetail(int idZonaCompra, ZonaCompraInfo zonaCompra, bool checkStatus)
        {
            
                base.GetDetail(idZonaCompra, zonaCompra, checkStatus);

                // Fields are copied from ItemInfo after the base read; each (int) cast needs the
                // column to hold an Int32, so a null IdCuenta or IdRestriccionCosto would throw.
                zonaCompra.Nombre = this.ItemInfo["Nombre"].ToString();
                zonaCompra.IdCuenta = (int)ItemInfo["IdCuenta"];
            zonaCompra.IdRestriccionCosto = (int)ItemInfo["IdRestriccionCosto"];
        }

        public override ZonaCompraInfo Update(ZonaCompraInfo zonaCompra)
        {            
            // The three values are attached before the base call so they are already on SPUpdate
            // when base.Update runs.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = zonaCompra.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = zonaCompra.IdCuenta;
            SPUpdate.Parameters.Add("@IdRestriccionCosto", DbType.Int32).Value = zonaCompra.IdRestriccionCosto;

            return base.Update(zonaCompra);
        }

        protected override bool ValidateInfo(ZonaCompraInfo zonaCompra)
        {
            return base.ValidateInfo(zonaCompra);
        }

        public override ZonaCompraInfo Create()
        {
            return new ZonaCompraInfo();
        }
        #endregion

    }
}
