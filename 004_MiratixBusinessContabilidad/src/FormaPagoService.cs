using System;
using System.Data;
using System.Windows;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

using Miratix.Data;

namespace Miratix.Business.Contabilidad
{

    /// <summary>
    /// Catalog service for payment methods, including the flags that say which payer and
    /// beneficiary data a payment must carry.
    /// </summary>
    public class FormaPagoService : CatalogService<FormaPagoInfo>
    {
        /// <summary>
        /// Looks a payment method up by its code: the code is turned into an id with CodeToID,
        /// using 0 as the second argument, and then read from the cache.
        /// </summary>
        public FormaPagoInfo GetDetailFromCache(string codigo)
        {
            try
            {
                // If the code cannot be resolved, whatever CodeToID or the cache lookup throws is
                // wrapped with the code in the message.
                int IdFormapago = CodeToID(codigo, 0);
                return GetDetailFromCache(IdFormapago);
            }
            catch (Exception ex)
            { throw new BusinessException("Error al obtener la información de la forma de pago a través de su código: " + codigo, ex); }
        }

        /// <summary>
        /// Combo-box list of payment methods available to one branch.
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL("Accounting", "fxFormasPagoCBO", Connection, Transaction);
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return fx.GetTable();
            }
            catch (Exception ex)
            { throw new BusinessException("Error al cargar las formas de pago.", ex); }
        }

        #region Constructors

        public FormaPagoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Accounting", "FormasPago", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Creates a new instance of FormaPagoService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        /// <param name="connection">Current database connection.</param>
        public FormaPagoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Creates a new instance of FormaPagoService class.
        /// </summary>
        /// <param name="sessionID">Id of the logged user.</param>
        public FormaPagoService(Guid sessionID) : this(sessionID, null) { }

        internal FormaPagoService() : this(Guid.Empty) { }

        #endregion

        #region Overriden Methods
        /// <summary>
        /// This method is used to get detail information for FormaPagoInfo holder class.
        /// </summary>
        /// <param name="idFormaPago">Id of the payment method to be fetched.</param>
        /// <param name="formaPago">Object holder of the payment method information.</param>
        /// <param name="checkStatus">Indicates whether to check or not the status code for individual requests.</param>
        public override void GetDetail(int idFormaPago, FormaPagoInfo formaPago, bool checkStatus)
        {

            // Loads ItemInfo; all the reads below depend on it.
            base.GetDetail(idFormaPago, formaPago, checkStatus);
            formaPago.Nombre = ItemInfo["Nombre"].ToString();
            formaPago.Bancarizado = (bool)ItemInfo["Bancarizado"];
            // The column names differ from the property names (ReqNumOperacion, RFCOrdenante);
            // keep both sides in step when renaming.
            formaPago.RequiereNumeroOperacion = (bool)ItemInfo["ReqNumOperacion"];
            formaPago.RfcOrdenante = (bool)ItemInfo["RFCOrdenante"];
            formaPago.CuentaOrdenante = (bool)ItemInfo["CuentaOrdenante"];
            // The regular-expression columns are read with ToString, so a DBNull becomes an empty
            // string rather than an error; the boolean casts do throw on DBNull.
            formaPago.RegExpCuentaOrdenante = ItemInfo["RegExpCuentaOrdenante"].ToString();
            formaPago.RfcBeneficiario = (bool)ItemInfo["RFCBeneficiario"];
            formaPago.CuentaBeneficiario = (bool)ItemInfo["CuentaBeneficiario"];
            formaPago.RegExpCuentaBeneficiario = ItemInfo["RegExpCuentaBeneficiario"].ToString();
            formaPago.TipoCadenaPago = (bool)ItemInfo["TipoCadenaPago"];
            formaPago.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// This method is used to insert or update the payment method information.
        /// </summary>
        /// <param name="formaPago">Object holder containing the attributes new values.</param>
        /// <returns>Object holder with modifications.</returns>
        public override FormaPagoInfo Update(FormaPagoInfo formaPago)
        {
            // Parameter names mirror the column names read in GetDetail, not the property names.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = formaPago.Nombre;
            SPUpdate.Parameters.Add("@Bancarizado", DbType.Boolean).Value = formaPago.Bancarizado;
            SPUpdate.Parameters.Add("@ReqNumOperacion", DbType.Boolean).Value = formaPago.RequiereNumeroOperacion;
            SPUpdate.Parameters.Add("@RFCOrdenante", DbType.Boolean).Value = formaPago.RfcOrdenante;
            SPUpdate.Parameters.Add("@CuentaOrdenante", DbType.Boolean).Value = formaPago.CuentaOrdenante;
            SPUpdate.Parameters.Add("@RegExpCuentaOrdenante", DbType.String).Value = formaPago.RegExpCuentaOrdenante;
            SPUpdate.Parameters.Add("@RFCBeneficiario", DbType.Boolean).Value = formaPago.RfcBeneficiario;
            SPUpdate.Parameters.Add("@CuentaBeneficiario", DbType.Boolean).Value = formaPago.CuentaBeneficiario;
            SPUpdate.Parameters.Add("@RegExpCuentaBeneficiario", DbType.String).Value = formaPago.RegExpCuentaBeneficiario;
            SPUpdate.Parameters.Add("@TipoCadenaPago", DbType.Boolean).Value = formaPago.TipoCadenaPago;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = formaPago.IdCuenta;
            return base.Update(formaPago);
        }

        /// <summary>
        /// Validates the payment method information.
        /// </summary>
        /// <param name="formaPago">A FormaPagoInfo holder object containing payment method information.</param>
        /// <returns>True or False whether the payment method information is valid or not.</returns>
        protected override bool ValidateInfo(FormaPagoInfo formaPago)
        {

            return base.ValidateInfo(formaPago);
        }

        /// <summary>
        /// Creates a default row of FormaPagoInfo type.
        /// </summary>
        /// <returns>A FormaPagoInfo object.</returns>
        public override FormaPagoInfo Create()
        {
            return new FormaPagoInfo();
        }

        #endregion
    }

}
