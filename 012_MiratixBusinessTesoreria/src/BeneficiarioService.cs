/*
 * Maps one treasury beneficiary row to BeneficiarioInfo and back on top of CatalogService, which
 * receives the schema and table names. GetDetail lets the base read the row and then copies each
 * column out of ItemInfo. Update loads the entity's columns into SPUpdate as parameters and then
 * lets the base run it. Every constructor ends in the first one, so Connection and Transaction
 * hold whatever the caller passed, null included.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Tesoreria
{
    /// <summary>
    /// Catálogo de beneficiarios (Treasury.Beneficiarios). Son beneficiarios los proveedores
    /// (TipoBeneficiario "P") y los empleados ("E"); IdReferencia apunta al proveedor o al empleado.
    /// </summary>
    public class BeneficiarioService : CatalogService<BeneficiarioInfo>
    {
        #region Constructors
        public BeneficiarioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Treasury", "Beneficiarios", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public BeneficiarioService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public BeneficiarioService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Internal constructor that uses Guid.Empty as the session and passes no connection and no
        /// transaction.
        /// </summary>
        internal BeneficiarioService()
            : this(Guid.Empty)
        {
        }
        #endregion

        #region Methods
        public override void GetDetail(int idBeneficiario, BeneficiarioInfo beneficiario, bool checkStatus)
        {
            // The base call must come first, because every line below reads ItemInfo after it.
            // Columns cast with (int), (bool) or (decimal) must hold exactly that boxed type or
            // the unboxing throws. String columns go through ToString instead.
            base.GetDetail(idBeneficiario, beneficiario, checkStatus);
            beneficiario.Nombre = ItemInfo["Nombre"].ToString();
            beneficiario.IdGrupoBeneficiario = (int)ItemInfo["IdGrupoBeneficiario"];
            beneficiario.TipoBeneficiario = ItemInfo["TipoBeneficiario"].ToString();
            beneficiario.IdReferencia = (int)ItemInfo["IdReferencia"];
            beneficiario.IdBanco = (int)ItemInfo["IdBanco"];
            beneficiario.CLABE = ItemInfo["CLABE"].ToString();
            beneficiario.LeyendaCheque = (bool)ItemInfo["LeyendaCheque"];
            // Saldo is read here, but Update adds no @Saldo parameter, so this class only loads it
            // and never writes it.
            beneficiario.Saldo = (decimal)ItemInfo["Saldo"];
            beneficiario.LimiteCredito = (decimal)ItemInfo["LimiteCredito"];
            beneficiario.DiasCredito = (int)ItemInfo["DiasCredito"];
            beneficiario.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override BeneficiarioInfo Update(BeneficiarioInfo beneficiario)
        {
            // All ten parameters are added before base.Update runs at the end. They are the same
            // fields GetDetail reads, except Saldo.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = beneficiario.Nombre;
            SPUpdate.Parameters.Add("@IdGrupoBeneficiario", DbType.Int32).Value = beneficiario.IdGrupoBeneficiario;
            SPUpdate.Parameters.Add("@TipoBeneficiario", DbType.String).Value = beneficiario.TipoBeneficiario;
            SPUpdate.Parameters.Add("@IdReferencia", DbType.Int32).Value = beneficiario.IdReferencia;
            SPUpdate.Parameters.Add("@IdBanco", DbType.Int32).Value = beneficiario.IdBanco;
            SPUpdate.Parameters.Add("@CLABE", DbType.String).Value = beneficiario.CLABE;
            SPUpdate.Parameters.Add("@LeyendaCheque", DbType.Boolean).Value = beneficiario.LeyendaCheque;
            SPUpdate.Parameters.Add("@LimiteCredito", DbType.Decimal).Value = beneficiario.LimiteCredito;
            SPUpdate.Parameters.Add("@DiasCredito", DbType.Int32).Value = beneficiario.DiasCredito;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = beneficiario.IdCuenta;
            return base.Update(beneficiario);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Returns a blank BeneficiarioInfo that has not been read from the database.
        /// </summary>
        public override BeneficiarioInfo Create()
        {
            return new BeneficiarioInfo();
        }
        #endregion
    }
}
