/*
 * Manages reception-center catalog records on top of the generic catalog base. On read it copies
 * extra columns into CentroRecepcionInfo. On update it adds matching parameters to the base update
 * procedure and then delegates to it. Validation checks the almacen before the base rules run. It
 * also links and unlinks users to a center through stored procedures and loads lookup tables
 * through SQL functions, all using the Connection the constructors store.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Compras
{
    public class CentroRecepcionService : CatalogService<CentroRecepcionInfo>
    {
        /// <summary>
        /// Inserts a center-user link, filling the audit parameters from the current session. Any
        /// failure, including a missing session or user, is rethrown as BusinessException with the
        /// original as its inner exception.
        /// </summary>
        public void AddUser(int idCentroRecepcion, int idUsuario)
        {
            try
            {
                // Passes the stored Transaction along, which is null when the service was built
                // through any of the shorter constructors.
                StoredProcedure SPAddUser = new StoredProcedure("Purchasing", "CentroRecepcionUsuarioINS", Connection, Transaction);
                SPAddUser.Parameters.Add("@IdCentroRecepcion", DbType.Int32).Value = idCentroRecepcion;
                SPAddUser.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                SPAddUser.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                SPAddUser.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
                SPAddUser.Execute();
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al agregar el usuario  al centro de recepcion.", e);
            }
        }

        /// <summary>
        /// Deletes the link for this pair; unlike AddUser it sends no audit user or workstation.
        /// </summary>
        public void RemoveUser(int idCentroRecepcion, int idUsuario)
        {
            try
            {
                StoredProcedure SPAddUser = new StoredProcedure("Purchasing", "CentroRecepcionUsuarioDEL", Connection, Transaction);
                SPAddUser.Parameters.Add("@IdCentroRecepcion", DbType.Int32).Value = idCentroRecepcion;
                SPAddUser.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                SPAddUser.Execute();
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al eliminar el usuario del centro de recepción.", e);
            }
        }

        /// <summary>
        /// Fills the table created above rather than replacing it. The function gets Connection
        /// only, with no Transaction.
        /// </summary>
        public DataTable LoadAccess(int idCentroRecepcion)
        {
            DataTable tableResult = new DataTable();
            try
            {
                FunctionSQL FxCpLoadAccess = new FunctionSQL("Purchasing", "fxCentrosRecepcionAccesos", Connection);
                FxCpLoadAccess.Parameters.Add("@IdCentroRecepcion", DbType.Int32).Value = idCentroRecepcion;
                FxCpLoadAccess.Fill(tableResult);
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener datos de los usuarios del centro de recepción.", e);
            }
            return tableResult;
        }

        /// <summary>
        /// Filters by the session user's identity as well as the central. The table GetTable
        /// returns replaces the empty one created first.
        /// </summary>
        public DataTable LoadListByCentral(int idCentral)
        {
            DataTable result = new DataTable();
            try
            {
                FunctionSQL FxLoadList = new FunctionSQL("Purchasing", "fxCentrosRecepcionByCentralCBO", Connection);
                FxLoadList.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
                FxLoadList.Parameters.Add("@IdCentral", DbType.Int32).Value = idCentral;
                result = FxLoadList.GetTable();

            }
            catch (Exception e)
            {
                throw new BusinessException("Error al cargar la lista de centrales de compra" + e);
            }
            return result;
        }

        /// <summary>
        /// Filters by the session user, the department and the branch. The result is whatever table
        /// GetTable returns.
        /// </summary>
        public DataTable LoadListByDepartamentoUser(int IdDepartamento, int IdSucursal)
        {
            DataTable tablaResultados = new DataTable();
            try
            {
                FunctionSQL FxLoadList = new FunctionSQL("Purchasing", "fxCentrosRecepcionByDepartamento", Connection);
                FxLoadList.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
                FxLoadList.Parameters.Add("@IdDepartamento", DbType.Int32).Value = IdDepartamento;
                FxLoadList.Parameters.Add("@IdSucursal", DbType.Int32).Value = IdSucursal;
                tablaResultados = FxLoadList.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de centros de recepcion" + ex);
            }
            return tablaResultados;
        }

        /// <summary>
        /// Each shorter constructor chains here; for example new CentroRecepcionService(id) ends
        /// with both connection and transaction null.
        /// </summary>
        public CentroRecepcionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Purchasing", "CentrosRecepcion", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public CentroRecepcionService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public CentroRecepcionService(Guid sessionID) : this(sessionID, null) { }
        /// <summary>
        /// Uses Guid.Empty as the session id.
        /// </summary>
        internal CentroRecepcionService() : this(Guid.Empty) { }
        /// <summary>
        /// Calls the base first and then copies each column from ItemInfo. ToString turns a DBNull
        /// column into an empty string, but an (int) cast on DBNull or a non-int value throws
        /// InvalidCastException.
        /// </summary>
        public override void GetDetail(int idCentroRecepcion, CentroRecepcionInfo centroRecepcion, bool checkStatus)
        {
            base.GetDetail(idCentroRecepcion, centroRecepcion, checkStatus);
            centroRecepcion.Nombre = ItemInfo["Nombre"].ToString();
            centroRecepcion.IdArea = (int)ItemInfo["IdArea"];
            centroRecepcion.IdAlmacen = (int)ItemInfo["IdAlmacen"];
            centroRecepcion.Domicilio.Calle = ItemInfo["Calle"].ToString();
            centroRecepcion.Domicilio.NumeroExterior = ItemInfo["NumExt"].ToString();
            centroRecepcion.Domicilio.NumeroInterior = ItemInfo["NumInt"].ToString();
            centroRecepcion.Domicilio.Colonia = ItemInfo["Colonia"].ToString();
            centroRecepcion.Domicilio.CodigoPostal = ItemInfo["CP"].ToString();
            centroRecepcion.Domicilio.IdPoblacion = (int)ItemInfo["IdPoblacion"];
            centroRecepcion.Tel1 = ItemInfo["Tel1"].ToString();
            centroRecepcion.Tel2 = ItemInfo["Tel2"].ToString();
            centroRecepcion.Fax = ItemInfo["Fax"].ToString();
            centroRecepcion.Correo= ItemInfo["Correo"].ToString();
            centroRecepcion.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// Adds the parameters to SPUpdate before base.Update is called, and their names must match
        /// the procedure's.
        /// </summary>
        public override CentroRecepcionInfo Update(CentroRecepcionInfo centroRecepcion)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = centroRecepcion.Nombre;
            SPUpdate.Parameters.Add("@IdAlmacen", DbType.Int32).Value = centroRecepcion.IdAlmacen;
            SPUpdate.Parameters.Add("@Calle", DbType.String).Value = centroRecepcion.Domicilio.Calle;
            SPUpdate.Parameters.Add("@NumExt", DbType.String).Value = centroRecepcion.Domicilio.NumeroExterior;
            SPUpdate.Parameters.Add("@NumInt", DbType.String).Value = centroRecepcion.Domicilio.NumeroInterior;
            SPUpdate.Parameters.Add("@Colonia", DbType.String).Value = centroRecepcion.Domicilio.Colonia;
            SPUpdate.Parameters.Add("@CP", DbType.String).Value = centroRecepcion.Domicilio.CodigoPostal;
            SPUpdate.Parameters.Add("@IdPoblacion", DbType.Int32).Value = centroRecepcion.Domicilio.IdPoblacion;
            SPUpdate.Parameters.Add("@Tel1", DbType.String).Value = centroRecepcion.Tel1;
            SPUpdate.Parameters.Add("@Tel2", DbType.String).Value = centroRecepcion.Tel2;
            SPUpdate.Parameters.Add("@Fax", DbType.String).Value = centroRecepcion.Fax;
            SPUpdate.Parameters.Add("@Correo", DbType.String).Value = centroRecepcion.Correo;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = centroRecepcion.IdCuenta;
            return base.Update(centroRecepcion);
        }

        /// <summary>
        /// An IdAlmacen of 0 throws here, so none of the base checks run for it.
        /// </summary>
        protected override bool ValidateInfo(CentroRecepcionInfo centroRecepcion)
        {
            if (centroRecepcion.IdAlmacen == 0) throw new BusinessException("El almacen no puede estar vacia.");
            return base.ValidateInfo(centroRecepcion);
        }

        /// <summary>
        /// Returns a fresh instance holding whatever defaults CentroRecepcionInfo's constructor
        /// sets.
        /// </summary>
        public override CentroRecepcionInfo Create()
        {
            return new CentroRecepcionInfo();
        }
    }
}
