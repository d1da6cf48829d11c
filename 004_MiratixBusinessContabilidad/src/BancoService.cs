/*
 * Reads and writes bank catalog records through the base catalog service: GetDetail copies Nombre,
 * CodigoFiscal and IdCuenta out of ItemInfo after the base lookup, and Update adds the same three
 * values to SPUpdate before the base update runs.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Catálogo de bancos (Accounting.Bancos): nombre, código fiscal y cuenta contable.
    /// </summary>
    public class BancoService : CatalogService<BancoInfo>
    {
        #region Constructors

        /// <summary>
        /// Shorter constructors chain here and pass null for the connection or transaction they
        /// omit; the parameterless one uses Guid.Empty as the session.
        /// </summary>
        public BancoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Accounting", "Bancos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public BancoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public BancoService(Guid sessionID) : this(sessionID, null) { }

        internal BancoService() : this(Guid.Empty) { }

        #endregion

        #region Overriden Methods

        public override void GetDetail(int idBanco, BancoInfo banco, bool checkStatus)
        {
            // This base call runs before the reads below. ToString turns a DBNull into an empty
            // string, but the (int) cast on IdCuenta throws if that value is DBNull.
            base.GetDetail(idBanco, banco, checkStatus);
            banco.Nombre = ItemInfo["Nombre"].ToString();
            banco.CodigoFiscal = ItemInfo["CodigoFiscal"].ToString();
            banco.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override BancoInfo Update(BancoInfo banco)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = banco.Nombre;
            SPUpdate.Parameters.Add("@CodigoFiscal", DbType.String).Value = banco.CodigoFiscal;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = banco.IdCuenta;
            return base.Update(banco);
        }

        public override BancoInfo Create()
        {
            return new BancoInfo();
        }

        #endregion
    }
}
