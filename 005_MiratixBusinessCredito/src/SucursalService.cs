/*
 * Maintains the Credit-side branch record, which extends a branch defined in the security module.
 * GetDetail always loads the security branch into SucursalBase; when a Credit row exists it also
 * reads the default cash box and account, and when none exists it only copies the security
 * branch's code. Update adds those two fields to the base update procedure before delegating.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Seguridad = Miratix.Kernel.Security;
namespace Miratix.Business.Credito
{
    public class SucursalService : CatalogService<SucursalInfo>
    {


        #region Constructors

        public SucursalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "Sucursales", sessionID)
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

        internal SucursalService()
            : this(Guid.Empty)
        {
        }

        #endregion

        public override void GetDetail(int idSucursal, SucursalInfo sucursal, bool checkStatus)
        {

            // Branches without a Credit row skip base.GetDetail and are filled from the security
            // data alone.
            if (Exists(idSucursal))
            {
                base.GetDetail(idSucursal, sucursal, checkStatus);
                sucursal.IdCajaPredeterminada = (Int32)ItemInfo["IdCajaPredeterminada"];
                sucursal.IdCuenta = (Int32)ItemInfo["IdCuenta"];

                // Obtener la informacion de seguridad
                Seguridad.SucursalService sService = new Seguridad.SucursalService(this.SessionID, this.Connection, this.Transaction);
                // False skips the status check on the security branch, since checkStatus was
                // already applied by the base call.
                sService.GetDetail(idSucursal, sucursal.SucursalBase, false);
            }
            else
            {
                // Obtener la informacion de seguridad
                Seguridad.SucursalService sService = new Seguridad.SucursalService(this.SessionID, this.Connection, this.Transaction);
                sService.GetDetail(idSucursal, sucursal.SucursalBase, false);
                // Only the code is copied; IdCajaPredeterminada and IdCuenta keep whatever values
                // the object already had.
                sucursal.Code = sucursal.SucursalBase.Code;
            }
        }

        public override SucursalInfo Update(SucursalInfo sucursal)
        {
            // Both fields go onto the shared SPUpdate command before base.Update runs it.
            this.SPUpdate.Parameters.Add("@IdCajaPredeterminada", DbType.Int32).Value = sucursal.IdCajaPredeterminada;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = sucursal.IdCuenta;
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
