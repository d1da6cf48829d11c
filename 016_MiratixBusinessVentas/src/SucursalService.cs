/*
 * Loads and saves sales branch records through the base catalog service for the Sales schema's
 * Sucursales table. Each read or write also goes through Miratix.Kernel.Security.SucursalService
 * on the same session, connection and transaction. That keeps the sales record and its
 * SucursalBase handled together.
 */
using Miratix.Kernel.Business;
using Miratix.Ventas.Schema.Registro;
using System;
using System.Data;
using System.Runtime.InteropServices;
using Miratix.Ventas.Schema;

namespace Miratix.Business.Ventas
{
    public class SucursalService : CatalogService<SucursalInfo>
    {
        /// <summary>
        /// The shorter overloads chain here and pass null for the connection or transaction they
        /// omit.
        /// </summary>
        public SucursalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Sales", "Sucursales", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public SucursalService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public SucursalService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Chains down with Guid.Empty and null connection and transaction.
        /// </summary>
        internal SucursalService()
            : this(Guid.Empty)
        {
        }

        /// <summary>
        /// When the sales row exists, base.GetDetail fills the common fields and ItemInfo supplies
        /// the extra ones. Otherwise only the security-side branch is read and its Code copied, so
        /// the sales-specific Ids on the passed object stay as they were.
        /// </summary>
        public override void GetDetail(int idSucursal, SucursalInfo sucursal, bool checkStatus)
        {
            if (Exists(idSucursal))
            {
                base.GetDetail(idSucursal, sucursal, checkStatus);
                // Each direct cast requires the column to hold an Int32.
                sucursal.IdDivisaBase = (int)ItemInfo["IdDivisaBase"];
                sucursal.IdListaPrecioDefault = (int)ItemInfo["IdListaPrecioDefault"];
                sucursal.IdGrupoDescuentoDefault = (int)ItemInfo["IdGrupoDescuentoDefault"];
                sucursal.IdRegion = (int)ItemInfo["IdRegion"];
                sucursal.IdZonaVenta = (int)ItemInfo["IdZonaVenta"];
                sucursal.IdCuenta = (int)ItemInfo["IdCuenta"];

                // SucursalBase is read with checkStatus false whatever the caller passed.
                Miratix.Kernel.Security.SucursalService sucursalSrv = new Miratix.Kernel.Security.SucursalService(SessionID, Connection, Transaction);
                sucursalSrv.GetDetail(idSucursal, sucursal.SucursalBase, false);
            }
            else
            {
                Miratix.Kernel.Security.SucursalService sucursalSrv = new Miratix.Kernel.Security.SucursalService(SessionID, Connection, Transaction);
                sucursalSrv.GetDetail(idSucursal, sucursal.SucursalBase, false);
                sucursal.Code = sucursal.SucursalBase.Code; 
            }
        }

        /// <summary>
        /// The security-side branch is saved first because the IdCompany, Identity and Code it
        /// returns are copied into the sales record before that record is written.
        /// </summary>
        public override SucursalInfo Update(SucursalInfo sucursal)
        { 
            Miratix.Kernel.Security.SucursalService sucursalSrv = new Miratix.Kernel.Security.SucursalService(SessionID, Connection, Transaction);
            sucursal.SucursalBase = sucursalSrv.Update(sucursal.SucursalBase);
            
            sucursal.IdCompany = sucursal.SucursalBase.IdCompany;	
			sucursal.IdBranch = sucursal.SucursalBase.Identity;
			sucursal.Code = sucursal.SucursalBase.Code;	

			// Sales-only columns go onto SPUpdate so they are in place when base.Update runs.
			SPUpdate.Parameters.Add( "@IdDivisaBase",DbType.Int32).Value=sucursal.IdDivisaBase;
			SPUpdate.Parameters.Add( "@IdListaPrecioDefault",DbType.Int32).Value=sucursal.IdListaPrecioDefault;
			SPUpdate.Parameters.Add( "@IdGrupoDescuentoDefault",DbType.Int32).Value=sucursal.IdGrupoDescuentoDefault;
			SPUpdate.Parameters.Add( "@IdRegion",DbType.Int32).Value=sucursal.IdRegion;
			SPUpdate.Parameters.Add( "@IdZonaVenta",DbType.Int32).Value=sucursal.IdZonaVenta;
			SPUpdate.Parameters.Add( "@IdCuenta",DbType.Int32).Value=sucursal.IdCuenta; 

			return base.Update(sucursal);
        }

        protected override bool ValidateInfo(SucursalInfo sucursal)
        {
            return base.ValidateInfo(sucursal);
        }

        public override SucursalInfo Create()
        {
            return new SucursalInfo();
        }
    }
}
