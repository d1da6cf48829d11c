/*
 * Keeps sales-side company settings on top of the security module's company record. Each
 * EmpresaInfo carries an EmpresaBase that is loaded and saved through
 * Miratix.Kernel.Security.EmpresaService using the same session, connection and transaction.
 * Reading falls back to the base company alone when no sales record exists. Saving always writes
 * the base company first, so its identity and code can key the sales record.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Business.Credito;
using Miratix.Kernel.Security;
using Miratix.Kernel.Common;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Ventas
{
    public class EmpresaService:CatalogService<EmpresaInfo>
    {
        public EmpresaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Sales", "Empresas", sessionID)
        { Connection = connection; Transaction = transaction; }

        public EmpresaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public EmpresaService(Guid sessionID) : this(sessionID, null) { }

        internal EmpresaService() : this(Guid.Empty) { }

        /// <summary>
        /// If the sales row exists, its settings are read and the base company is loaded by
        /// empresa.Identity. Otherwise only the base company is loaded by idEmpresa and its Code is
        /// copied, leaving the sales settings at their defaults, so a company not yet set up for
        /// sales still loads.
        /// </summary>
        public override void GetDetail(int idEmpresa, EmpresaInfo empresa, bool checkStatus)
        {
            if (Exists(idEmpresa))
            {
                base.GetDetail(idEmpresa, empresa, checkStatus);

                empresa.IdRemitentePortal = (int)ItemInfo["IdRemitentePortal"];
                empresa.CreditoSolicitarMetodoPagoFacturar = (bool)ItemInfo["CreditoSolicitarMetodoPagoFacturar"];
                empresa.EfectivoMetodoCobranza = ItemInfo["EfectivoMetodoCobranza"].ToString();
                empresa.ImpuestosIncluidos = (bool)ItemInfo["ImpuestosIncluidos"];
                empresa.TipoPrecio = ItemInfo["TipoPrecio"].ToString();
                empresa.PoliticaDescuentos = ItemInfo["PoliticaDescuentos"].ToString();
                empresa.IdCuenta = (int)ItemInfo["IdCuenta"];
                empresa.IdFormatoVenta = (int)ItemInfo["IdFormatoVenta"];

                Miratix.Kernel.Security.EmpresaService empresaService = new Miratix.Kernel.Security.EmpresaService(SessionID, this.Connection, this.Transaction);
                empresaService.GetDetail(empresa.Identity, empresa.EmpresaBase, true);
            }
            else
            {
                Miratix.Kernel.Security.EmpresaService empresaService = new Miratix.Kernel.Security.EmpresaService(SessionID, this.Connection, this.Transaction);
                empresaService.GetDetail(idEmpresa, empresa.EmpresaBase, true);

                empresa.Code = empresa.EmpresaBase.Code;
            }
        }

        public override EmpresaInfo Update(EmpresaInfo empresa)
        {
            // The base company is saved first. Its Identity becomes IdCompany, IdBranch is forced
            // to 0 so the sales record applies to the whole company, and its Code is reused as the
            // record's code.
            Miratix.Kernel.Security.EmpresaService empresaService = new Miratix.Kernel.Security.EmpresaService(SessionID, this.Connection, this.Transaction);

            empresa.EmpresaBase = empresaService.Update(empresa.EmpresaBase);
            empresa.IdCompany = empresa.EmpresaBase.Identity;
            empresa.IdBranch = 0;
            empresa.Code = empresa.EmpresaBase.Code;

            // These sales settings are added to SPUpdate before base.Update is called.
            SPUpdate.Parameters.Add("@IdRemitentePortal", DbType.Int32).Value = empresa.IdRemitentePortal;
            SPUpdate.Parameters.Add("@CreditoSolicitarMetodoPagoFacturar", DbType.Boolean).Value = empresa.CreditoSolicitarMetodoPagoFacturar;
            SPUpdate.Parameters.Add("@EfectivoMetodoCobranza", DbType.String).Value = empresa.EfectivoMetodoCobranza;
            SPUpdate.Parameters.Add("@ImpuestosIncluidos", DbType.Boolean).Value = empresa.ImpuestosIncluidos;
            SPUpdate.Parameters.Add("@TipoPrecio", DbType.String).Value = empresa.TipoPrecio;
            SPUpdate.Parameters.Add("@PoliticaDescuento", DbType.String).Value = empresa.PoliticaDescuentos;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = empresa.IdCuenta;
            SPUpdate.Parameters.Add("@IdFormatoVenta", DbType.Int32).Value = empresa.IdFormatoVenta;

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
