/*
 * Maps the distribution-side branch catalog onto a generic catalog base bound to the Distribution
 * schema and Sucursales table, adding the columns that base does not handle. Detail loading pairs
 * each branch with its security-kernel record, read through a second service on the same
 * connection and transaction. When no distribution row exists, it falls back to that record alone.
 * Update stages the extra columns on the base's update command and then defers to the base.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Security = Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion {
    public class SucursalService : CatalogService<SucursalInfo> {

        /// <summary>
        /// Returns the rows of fxSucursalesCBO for one company. Any failure is rethrown as a
        /// BusinessException wrapping the original, so the table created up front is returned only
        /// after a successful query has replaced it.
        /// </summary>
        public DataTable LoadList(int idEmpresa) {
            DataTable table = new DataTable();
            try {
                FunctionSQL function = new FunctionSQL("Distribution", "fxSucursalesCBO", Connection, Transaction);
                function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                table = function.GetTable();
            } catch ( Exception e ) {
                throw new BusinessException("Error al obtener la lista de sucursales de distribución.", e);
            }
            return table;
        }

        public SucursalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Distribution", "Sucursales", sessionID) {
            Connection = connection;
            Transaction = transaction;
        }

        public SucursalService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public SucursalService(Guid sessionID) : this(sessionID, null) { }

        internal SucursalService() : this(Guid.Empty) { }

		public override void GetDetail(int idSucursal, SucursalInfo sucursal, bool checkStatus) {
			// With a distribution row present, its columns are read from ItemInfo after
			// base.GetDetail has run. The int casts throw if a column holds DBNull, while a DBNull
			// AreaDistribucion becomes an empty string.
			if ( this.Exists(idSucursal) ) {
				base.GetDetail(idSucursal, sucursal, checkStatus);
				sucursal.IdUnidadNegocio = (int)ItemInfo["IdUnidadNegocio"];
                sucursal.IdEstVen = (int)ItemInfo["IdEstVen"];
                sucursal.IdAreaInventario = (int)ItemInfo["IdAreaInventario"];
                sucursal.Latitud = Convert.ToSingle(ItemInfo["Latitud"]);
                sucursal.Longitud = Convert.ToSingle(ItemInfo["Longitud"]);
                sucursal.AreaDistribucion = ItemInfo["AreaDistribucion"].ToString();
                sucursal.IdCuenta = (int)ItemInfo["IdCuenta"];
				// The kernel service shares this session, connection and transaction, and always
				// gets checkStatus false whatever the caller passed.
				Miratix.Kernel.Security.SucursalService baseService = new Miratix.Kernel.Security.SucursalService(SessionID, Connection, Transaction);
				baseService.GetDetail(idSucursal, sucursal.SucursalBase, false);
			} else {
				// Without a distribution row, only the kernel record is loaded and its Code copied
				// up. The distribution-specific fields keep whatever the passed object already
				// held.
				Miratix.Kernel.Security.SucursalService service = new Miratix.Kernel.Security.SucursalService(SessionID, Connection, Transaction);
				service.GetDetail(idSucursal, sucursal.SucursalBase, false);
				sucursal.Code = sucursal.SucursalBase.Code;
			}
		}

		public override SucursalInfo Update(SucursalInfo sucursal) {
			SPUpdate.Parameters.Add("@IdUnidadNegocio", DbType.Int32).Value = sucursal.IdUnidadNegocio;
            SPUpdate.Parameters.Add("@IdEstVen", DbType.Int32).Value = sucursal.IdEstVen;
            SPUpdate.Parameters.Add("@IdAreaInventario", DbType.Int32).Value = sucursal.IdAreaInventario;
            SPUpdate.Parameters.Add("@Latitud", DbType.Decimal).Value = sucursal.Latitud;
            SPUpdate.Parameters.Add("@Longitud", DbType.Decimal).Value = sucursal.Longitud;
            SPUpdate.Parameters.Add("@AreaDistribucion", DbType.String).Value = sucursal.AreaDistribucion;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = sucursal.IdCuenta;
            return base.Update(sucursal);
		}

        protected override bool ValidateInfo(SucursalInfo sucursal) {
            return base.ValidateInfo(sucursal);
		}

		public override SucursalInfo Create() {
			return new SucursalInfo();
		}
	}
}
