/*
 * Maps cost-center records of the "CentrosCostos" catalog between the database and
 * CentroCostoInfo, and refuses to save one with an empty name. GetDetail reads Nombre, IdCuenta
 * and IdSegmentoNegocio after the base load, Update binds the same three values to SPUpdate before
 * the base save, and ValidateInfo adds the name check ahead of the base validation.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class CentroCostoService : CatalogService<CentroCostoInfo>
    {
        #region Constructors
        #region SessionID&Connection&Transaction
        public CentroCostoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Accounting", "CentrosCostos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        #endregion
        #region SessionID&Connection
        public CentroCostoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }
        #endregion
        #region SessionID
        public CentroCostoService(Guid sessionID)
            : this(sessionID, null)
        { }
        #endregion
        #region Internal
        internal CentroCostoService()
            : this(Guid.Empty)
        { }
        #endregion
        #endregion

        public override void GetDetail(int idCentroCosto, CentroCostoInfo centroCosto, bool checkStatus)
        {
            base.GetDetail(idCentroCosto, centroCosto, checkStatus);
            centroCosto.Nombre = ItemInfo["Nombre"].ToString();
            // These are unboxing casts: IdCuenta and IdSegmentoNegocio must hold Int32 values,
            // since a DBNull or any other type makes the cast throw InvalidCastException.
            centroCosto.IdCuenta = (Int32)ItemInfo["IdCuenta"];
            centroCosto.IdSegmentoNegocio = (Int32)ItemInfo["IdSegmentoNegocio"];

        }

        public override CentroCostoInfo Update(CentroCostoInfo centroCosto)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = centroCosto.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = centroCosto.IdCuenta;
            SPUpdate.Parameters.Add("@IdSegmentoNegocio", DbType.Int32).Value = centroCosto.IdSegmentoNegocio;
            return base.Update(centroCosto);
        }

        protected override bool ValidateInfo(CentroCostoInfo info)
        {
            // An exact comparison with String.Empty: a name made only of spaces, or a null name,
            // passes this check and is left to the base validation.
            if (info.Nombre == String.Empty)
                throw new BusinessException("El nombre del Area es un campo requerido.");
            return base.ValidateInfo(info);
        }

        public override CentroCostoInfo Create()
        {
            return new CentroCostoInfo();
        }
    }
}
