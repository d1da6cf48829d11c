/*
 * Maintains the Credit payment-form catalog on top of the generic catalog service. Constructors
 * bind a session and an optional connection and transaction that every query here reuses. LoadList
 * returns a branch-filtered combo table from a SQL function, GetDetail fills the catalog fields
 * from the base row and then loads the linked accounting payment form on the same connection and
 * transaction, and Update adds its own parameters to the base update procedure before delegating.
 * ValidateInfo rejects an empty name or an unset base payment form ahead of the base checks.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Credito
{
    public class FormaPagoService : CatalogService<FormaPagoInfo>
    {

        public DataTable LoadList(int idSucursal)
        {
            try
            {
                // Passes this service's connection and transaction so the read joins any
                // transaction the caller holds.
                FunctionSQL fn = new FunctionSQL("Credit", "fxFormasPagoCBO", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return fn.GetTable();
            }
            catch (Exception ex)
            {

                // Any failure is rethrown with a fixed message, keeping the original as the inner
                // exception.
                throw new BusinessException("Error al cargar las formas de pago.", ex);
            }

        }




        #region Constructors

        public FormaPagoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "FormasPago", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public FormaPagoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public FormaPagoService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        /// <summary>
        /// Chains down with an empty session ID and no connection; being internal, only this
        /// assembly can build the service this way.
        /// </summary>
        internal FormaPagoService()
            : this(Guid.Empty)
        {
        }

        #endregion

        public override void GetDetail(int idFormaPago, FormaPagoInfo formaPago, bool checkStatus)
        {
            // The base call loads the row into ItemInfo, which the casts below read; an Int32 cast
            // throws if its column holds a database null.
            base.GetDetail(idFormaPago, formaPago, checkStatus);

            formaPago.Nombre = ItemInfo["Nombre"].ToString();
            formaPago.IdFormaPagoBase = (Int32)ItemInfo["IdFormaPagoAccounting"];
            formaPago.IdCuenta = (Int32)ItemInfo["IdCuenta"];

            // Obtner el Metodo de Pago
            Contabilidad.FormaPagoService fbService = new Contabilidad.FormaPagoService(this.SessionID, this.Connection, this.Transaction);
            // False skips the status check for the linked form, whose data fills the nested
            // FormaPagoBase object.
            fbService.GetDetail(formaPago.IdFormaPagoBase, formaPago.FormaPagoBase, false);
        }

        public override FormaPagoInfo Update(FormaPagoInfo formaPago)
        {
            // Order matters: these parameters go onto the shared SPUpdate command before
            // base.Update takes over.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = formaPago.Nombre;
            this.SPUpdate.Parameters.Add("@IdFormaPagoAccounting", DbType.Int32).Value = formaPago.IdFormaPagoBase;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = formaPago.IdCuenta;

            return base.Update(formaPago);
        }

        protected override bool ValidateInfo(FormaPagoInfo formaPago)
        {

            // Only an exact empty string is rejected; a null name does not equal string.Empty and
            // passes this check.
            if (formaPago.Nombre == string.Empty)
            {
                throw new BusinessException("No se ha asigando el nombre de la forma de pago");
            }

            // Zero is treated as no base payment form assigned.
            if (formaPago.IdFormaPagoBase == 0)
            {
                throw new BusinessException("No se ha asigando el metodo de pago asociado a la forma de pago");
            }
            return base.ValidateInfo(formaPago);
        }

        public override FormaPagoInfo Create()
        {
            return new FormaPagoInfo();
        }
    }
}
