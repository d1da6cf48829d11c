using System;

using FI = Miratix.Kernel.Business.CatalogInfo;
using Miratix.Data;
using System.Data;
using Newtonsoft.Json.Linq;
using Miratix.Kernel.Common;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Servicio para el manejo de datos para la informacion de la empresa en el area de Credito.
    /// </summary>
    public class EmpresaService : Miratix.Kernel.Business.CatalogService<EmpresaInfo>
    {


        #region Constructores
        /// <summary>
        /// 	Inicializa una instancia de <see cref="EmpresaService"/>
        /// </summary>
        /// <param name="connection">coneccion de base de datos</param>
        /// <param name="transaction">transaccion </param>
        /// <param name="sessionID">indentificador de la session en el server</param>
        public EmpresaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "Empresas", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        ///  Inicializa una instancia de <see cref="EmpresaService"/>
        /// </summary>
        /// <param name="connection">coneccion de base de datos</param>
        /// <param name="sessionID">indentificador de la session en la base de datos</param>
        public EmpresaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {

        }

        /// <summary>
        /// Inicializa una nueva instancia de <see cref="EmpresaService"/>
        /// </summary>
        /// <param name="sessionID">indetificador de la session en el server</param>
        public EmpresaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de <see cref="EmpresaService"/>
        /// </summary>
        internal EmpresaService()
            : this(Guid.Empty)
        {
        }

        #endregion

        /// <summary>
        /// Obtiene la información de un objeto.
        /// </summary>
        /// <param name="idEmpresa">identificador del objeto</param>
        /// <param name="empresa">Agente para guardar el resultado</param>
        /// <param name="checkStatus">Comprueba los datos</param>
        public override void GetDetail(int idEmpresa, EmpresaInfo empresa, bool checkStatus)
        {
            // A company may have no credit row yet. In that case only the base company is loaded
            // and Code is copied from it. The credit settings then keep the values a new
            // EmpresaInfo starts with.
            if (Exists(idEmpresa))
            {
                base.GetDetail(idEmpresa, empresa, checkStatus);
                // Direct casts need non-null columns of these types. A DBNull value throws
                // InvalidCastException.
                empresa.IdCuenta = (int)ItemInfo["IdCuenta"];
                empresa.IdImpuestoAnticipos = (int)ItemInfo["IdImpuestoAnticipos"];
                empresa.TasaOCuotaAnticipos = (decimal)ItemInfo["TasaOCuotaAnticipos"];
                empresa.IdCobroTipoRedondeo = (int)ItemInfo["IdCobroTipoRedondeo"];
                empresa.CobranzaRedondeo = (decimal)ItemInfo["CobranzaRedondeo"];
                empresa.IdCobroTipoRedondeoComprobante = (int)ItemInfo["IdCobroTipoRedondeoComprobante"];
                empresa.IdConceptoItemRedondeoComprobante = (int)ItemInfo["IdConceptoItemRedondeoComprobante"];
                // ToString turns a DBNull here into an empty string instead of throwing.
                empresa.TipoBloqueoDeudores = ItemInfo["TipoBloqueoDeudores"].ToString();
                empresa.DiasBloqueoPorPago = (int)ItemInfo["DiasBloqueoPorPago"];
                //Agregamos el detalle de la empresa base
                Kernel.Security.EmpresaService sEmpresa =
                    new Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
                // Both branches look up the base company with the same number as the credit row.
                // Its checkStatus is always true, while the credit row's flag comes from the
                // caller.
                sEmpresa.GetDetail(empresa.Identity, empresa.EmpresaBase, true);
            }
            else
            {
                Kernel.Security.EmpresaService sEmpresa =
                    new Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
                sEmpresa.GetDetail(idEmpresa, empresa.EmpresaBase, true);
                //Cambiamos los Codigos.
                empresa.Code = empresa.EmpresaBase.Code;
            }

        }


        /// <summary>
        /// Guarda la informacion del objeto en la base de datos.
        /// </summary>
        /// <param name="empresa">Objeto del tipo EmpresaInfo</param>
        /// <returns>Devuelve el objeto EmpresaInfo ya modificado.</returns>
        public override EmpresaInfo Update(EmpresaInfo empresa)
        {
            // The base company is saved first. Its identity and code are copied onto the credit
            // record before any credit parameter is written.
            Kernel.Security.EmpresaService sEmpresa = 
                new Kernel.Security.EmpresaService(SessionID, Connection, Transaction);
            empresa.EmpresaBase = sEmpresa.Update(empresa.EmpresaBase);
            empresa.IdCompany = empresa.EmpresaBase.Identity;
            // IdBranch is forced to 0, so these settings are stored company-wide rather than per
            // branch.
            empresa.IdBranch = 0;
            empresa.Code = empresa.EmpresaBase.Code;

            //Parametros de actualizacion
            SPUpdate.Parameters.Add("@IdCuenta", System.Data.DbType.Int32).Value = empresa.IdCuenta;
            SPUpdate.Parameters.Add("@IdImpuestoAnticipos", System.Data.DbType.Int32).Value = empresa.IdImpuestoAnticipos;
            SPUpdate.Parameters.Add("@TasaOCuotaAnticipos", System.Data.DbType.Decimal).Value = empresa.TasaOCuotaAnticipos;
            SPUpdate.Parameters.Add("@CobranzaRedondeo", System.Data.DbType.Decimal).Value = empresa.CobranzaRedondeo;
            SPUpdate.Parameters.Add("@IdCobroTipoRedondeo", System.Data.DbType.Int32).Value = empresa.IdCobroTipoRedondeo;
            SPUpdate.Parameters.Add("@IdCobroTipoRedondeoComprobante", System.Data.DbType.Int32).Value = empresa.IdCobroTipoRedondeoComprobante;
            SPUpdate.Parameters.Add("@IdConceptoItemRedondeoComprobante", System.Data.DbType.Int32).Value = empresa.IdConceptoItemRedondeoComprobante;
            SPUpdate.Parameters.Add("@TipoBloqueoDeudores", System.Data.DbType.String).Value = empresa.TipoBloqueoDeudores;
            SPUpdate.Parameters.Add("@DiasBloqueoPorPago", System.Data.DbType.Int32).Value = empresa.DiasBloqueoPorPago;

            return base.Update(empresa);
        }


        /// <summary>
        /// Valida la informacion antes de guardarse.
        /// </summary>
        /// <param name="empresa">objeto EmpresaInfo</param>
        /// <returns></returns>
        protected override bool ValidateInfo(EmpresaInfo empresa)
        {
            // There are no credit-specific rules; validation is left entirely to the base.
            return base.ValidateInfo(empresa);
        }


        public override EmpresaInfo Create()
        {
            return new EmpresaInfo();
        }


    }
}
