/*
 * Manages company records in the Distribution Empresas catalog, layered over the security kernel's
 * EmpresaService. A read falls back to the kernel record when no local row exists. A save writes
 * the kernel record first, copies its identity and code onto the local record, then saves the
 * local row with its IdCuenta. All constructors chain into the three-argument one; the internal
 * one uses Guid.Empty with no connection or transaction.
 */
using System;
using Miratix.Kernel.Business;
using System.Data;
using Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Servicio para la gestión de Empresas.
    /// </summary>
    public class EmpresaService : CatalogService<EmpresaInfo>
    {
        #region Constructores

        public EmpresaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(SchemaName.Distribution, "Empresas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public EmpresaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public EmpresaService(Guid sessionID) : this(sessionID, null) { }

        internal EmpresaService() : this(Guid.Empty) { }

        #endregion
 

        #region Metodos Privados
        #endregion
        #region Metodos Publicos

        public override void GetDetail(int idEmpresa, EmpresaInfo empresa, Boolean checkStatus)
        {
            // With a local row, the base detail is loaded and IdCuenta is cast from ItemInfo,
            // which must hold an Int32. Otherwise only the kernel company is loaded into
            // EmpresaBase and only Code is copied, so IdCuenta keeps its previous value. That
            // fallback load always passes checkStatus true, whatever the caller passed.
            if (Exists(idEmpresa))
            {
                base.GetDetail(idEmpresa, empresa, checkStatus);
                empresa.IdCuenta = (Int32)ItemInfo["IdCuenta"];
            }
            else
            {
                Miratix.Kernel.Security.EmpresaService oEmpresaSvc = new Miratix.Kernel.Security.EmpresaService(this.SessionID, this.Connection, this.Transaction);
                oEmpresaSvc.GetDetail(idEmpresa, empresa.EmpresaBase, checkStatus: true);
                empresa.Code = empresa.EmpresaBase.Code;
            }
        }

        public override EmpresaInfo Update(EmpresaInfo empresa)
        {
            //BusinessRules
            Miratix.Kernel.Security.EmpresaService oEmpresaSvc = new Miratix.Kernel.Security.EmpresaService(this.SessionID, this.Connection, this.Transaction);
            // The kernel update runs first because its Identity becomes IdCompany. IdBranch is
            // forced to 0 and Code is copied, so the local record mirrors the kernel company.
            // IdCuenta is then added to SPUpdate before handing over to base.Update.
            empresa.EmpresaBase = oEmpresaSvc.Update(empresa.EmpresaBase);
            empresa.IdCompany = empresa.EmpresaBase.Identity;
            empresa.IdBranch = 0;
            empresa.Code = empresa.EmpresaBase.Code;

            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = empresa.IdCuenta;

            return base.Update(empresa);
        }

        protected override bool ValidateInfo(EmpresaInfo empresa)
        {
            return base.ValidateInfo(empresa);
        }

        public override EmpresaInfo Create()
        {
            return new EmpresaInfo();
        }
        #endregion
        #region Métodos Privados
        #endregion
    }
}
