/*
 * Serves as the catalog service for the "ProveedoresTipos" object in the "Purchasing" schema,
 * handing nearly every operation to the base CatalogService unchanged. It adds only the Nombre and
 * IdCuenta fields, reading them on detail loads by ID and sending them as parameters on updates.
 * LoadList calls a separate database function, using the connection and transaction stored at
 * construction.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Compras
{
	public class ProveedorTipoService : Miratix.Kernel.Business.CatalogService<ProveedorTipoInfo>
    {
        /// <summary>
        /// Every other constructor chains down to this one, and LoadList uses the Connection and
        /// Transaction it stores.
        /// </summary>
        public ProveedorTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Purchasing", "ProveedoresTipos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }
        /// <summary>
        /// Chains with a null transaction, so LoadList runs its function on the connection alone.
        /// </summary>
        public ProveedorTipoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection,null)
        {
		}
        public ProveedorTipoService(Guid sessionID) : this(sessionID,null)
        {
        }
        /// <summary>
        /// Reaches the main constructor with Guid.Empty and a null connection and transaction.
        /// </summary>
        internal ProveedorTipoService() : this(Guid.Empty)
		{
		}
        public override void ChangeStatus(int itemID, bool active)
        {
            base.ChangeStatus(itemID, active);
        }
        public override ProveedorTipoInfo Clone(int originalID)
        {
            return base.Clone(originalID);
        }
        /// <summary>
        /// Returns a new empty instance instead of calling the base.
        /// </summary>
        public override ProveedorTipoInfo Create()
        {
            return new ProveedorTipoInfo();
        }
        public override ProveedorTipoInfo Create(string json)
        {
            return base.Create(json);
        }
        public override void Delete(int itemID)
        {
            base.Delete(itemID);
        }
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override bool Exists(int itemID)
        {
            return base.Exists(itemID);
        }
        public override bool Exists(int idBranch, string code)
        {
            return base.Exists(idBranch, code);
        }
        public override void Export(int itemID)
        {
            base.Export(itemID);
        }
        /// <summary>
        /// The base lookup runs first, then the two extra columns are read from ItemInfo.
        /// </summary>
        public override void GetDetail(int itemID, ProveedorTipoInfo info, bool checkStatus)
        {
            base.GetDetail(itemID, info, checkStatus);

            info.Nombre = ItemInfo["Nombre"].ToString();
            // The cast unboxes the value, so the column must hold a 32-bit integer; a DBNull or
            // other type throws InvalidCastException.
            info.IdCuenta = (int)ItemInfo["IdCuenta"];

        }
        public override void GetDetail(int idBranch, string code, ProveedorTipoInfo info, bool checkStatus)
        {
            base.GetDetail(idBranch, code, info, checkStatus);
        }
        public override ProveedorTipoInfo GetDetailFromCache(int itemID)
        {
            return base.GetDetailFromCache(itemID);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override void Sync(DateTime lastUpdate)
        {
            base.Sync(lastUpdate);
        }
        public override string ToString()
        {
            return base.ToString();
        }
        public override ProveedorTipoInfo Update(ProveedorTipoInfo info)
        {
            // Both parameters go onto SPUpdate before base.Update runs, so the base update command
            // carries the extra fields.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = info.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = info.IdCuenta; 
            return base.Update(info);
        }
        protected override int CodeToID(string code, int idBranch)
        {
            return base.CodeToID(code, idBranch);
        }
        protected override void GetDetailFromRow(System.Data.DataRow row, ProveedorTipoInfo info)
        {
            base.GetDetailFromRow(row, info);
        }
        protected override void MapData(ProveedorTipoInfo Info)
        {
            base.MapData(Info);
        }
        protected override bool ValidateInfo(ProveedorTipoInfo info)
        {
            return base.ValidateInfo(info);
        }
        public DataTable LoadList(int idSucursal)
        {
            // Connection and Transaction are whatever the constructor received, so either may be
            // null.
            FunctionSQL sqlSp = new FunctionSQL("Purchasing", "fxProveedoresTiposCBO", Connection, Transaction);

            // The function receives the user id alongside the branch id.
            sqlSp.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            sqlSp.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

            // Returns the function's result set as a DataTable.
            return sqlSp.GetTable();
        }
    }
}
