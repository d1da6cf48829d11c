/*
 * Combines a kernel-level company record (EmpresaBase, saved through
 * Miratix.Kernel.Security.EmpresaService) with an RH-level Empresas row of payroll settings.
 * Loading reads both layers when the RH row exists, and only the kernel record otherwise. Saving
 * writes the kernel record first and takes its identity before writing the RH row.
 */
using System.Data.SqlClient;
using Miratix.Kernel.Business;
using System;
using Miratix.Data;
using System.Data;
using Miratix.Kernel.Security;

namespace Miratix.Business.RH
{
    public class EmpresaService : CatalogService<EmpresaInfo>
    {

        public EmpresaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "Empresas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public EmpresaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {

        }

        public EmpresaService(Guid sessionID) : this(sessionID, null)
        {

        }

        internal EmpresaService() : this(Guid.Empty)
        {
        }

        public override void GetDetail(int idEmpresa, EmpresaInfo empresa, bool checkStatus)
        {
            // When no RH row exists, only the kernel record is loaded, and its Code is copied so
            // the object still carries an identifying code.
            if (Exists(idEmpresa))
            {
                base.GetDetail(idEmpresa, empresa, checkStatus);
                empresa.IdCuenta = (int)ItemInfo["IdCuenta"];
                empresa.IdCalendario = (int)ItemInfo["IdCalendario"];
                empresa.MontoFicha = (decimal)ItemInfo["MontoFicha"];
                empresa.PorcentajeFicha = (int)ItemInfo["PorcentajeFicha"];
                empresa.PoliticaRangoVacacional = ItemInfo["PoliticaRangoVacacional"].ToString();

                // The kernel record is fetched under empresa.Identity, the key the base call just
                // loaded, and is filled into empresa.EmpresaBase.
                Miratix.Kernel.Security.EmpresaService companyService = new Miratix.Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
                companyService.GetDetail(empresa.Identity, empresa.EmpresaBase,true);
            }
            else
            {
                Miratix.Kernel.Security.EmpresaService companyService = new Miratix.Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
                companyService.GetDetail(idEmpresa, empresa.EmpresaBase, true);
                empresa.Code = empresa.EmpresaBase.Code;
            }
        }

        public override EmpresaInfo Update(EmpresaInfo empresa)
        {
            Miratix.Kernel.Security.EmpresaService companyFacade = new Miratix.Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
            // The kernel record is saved first; its returned Identity becomes IdCompany before the
            // RH row is written. IdBranch is set to 0 and Code is copied from the saved kernel
            // record.
            empresa.EmpresaBase = companyFacade.Update(empresa.EmpresaBase);
            empresa.IdCompany = empresa.EmpresaBase.Identity;
            empresa.IdBranch = 0;
            empresa.Code = empresa.EmpresaBase.Code;

            // The RH-level settings are added to SPUpdate before base.Update runs it.
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = empresa.IdCuenta;
            SPUpdate.Parameters.Add("@IdCalendario", DbType.Int32).Value = empresa.IdCalendario;
            SPUpdate.Parameters.Add("@MontoFicha", DbType.Decimal).Value = empresa.MontoFicha;
            SPUpdate.Parameters.Add("@PorcentajeFicha", DbType.Int32).Value = empresa.PorcentajeFicha;
            SPUpdate.Parameters.Add("PoliticaRangoVacacional", DbType.String).Value = empresa.PoliticaRangoVacacional;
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

    }
}
