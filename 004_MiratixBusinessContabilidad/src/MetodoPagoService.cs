/*
 * Catalog service for MetodoPagoInfo, built with the names Accounting and MetodosPago. It adds a
 * company-filtered list from a SQL function, reads Nombre and IdCuenta after the base load, and
 * puts both into the update procedure before the base update runs. It also requires a non-empty
 * name before the base validation rules are applied. The constructors chain down to the
 * three-argument one, the shortest using an empty session.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    public class MetodoPagoService : CatalogService<MetodoPagoInfo>
    {
        public DataTable LoadList(int idEmpresa)
        {

            try
            {
                // Runs fxMetodosPagoCBO under Accounting on this service's connection and
                // transaction, with the company id as its only parameter.
                FunctionSQL fn = new FunctionSQL("Accounting", "fxMetodosPagoCBO", Connection, Transaction);
                fn.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;

                DataTable res = fn.GetTable();

                return res;
            }
            catch (Exception ex)
            {
                // Failures are wrapped with the original kept as inner exception.
                throw new BusinessException("Error al cargar la lista de Metodos de Pago.", ex);
            }

        }

        public MetodoPagoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Accounting", "MetodosPago", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public MetodoPagoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        public MetodoPagoService(Guid sessionID) : this(sessionID, null)
        {
        }

        internal MetodoPagoService():this(Guid.Empty)
        { }

        public override void GetDetail(int idMetodoPago, MetodoPagoInfo metodoPago, bool checkStatus)
        {
            base.GetDetail(idMetodoPago, metodoPago, checkStatus);

            // Must follow base.GetDetail, which fills ItemInfo. ToString turns a DBNull name into
            // an empty string, but the IdCuenta cast needs a non-null integer.
            metodoPago.Nombre = ItemInfo["Nombre"].ToString();
            metodoPago.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override MetodoPagoInfo Update(MetodoPagoInfo metodoPago)
        {
            // Both parameters must be on SPUpdate before base.Update executes it.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = metodoPago.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = metodoPago.IdCuenta;

            return base.Update(metodoPago);
        }

        protected override bool ValidateInfo(MetodoPagoInfo metodoPago)
        {
            // An entity whose Nombre was never set fails here, since MetodoPagoInfo starts it
            // empty; base rules run only after this check.
            if (metodoPago.Nombre == string.Empty)
                throw new BusinessException("El nombre es un campo requerido.");

            return base.ValidateInfo(metodoPago);
        }

        public override MetodoPagoInfo Create()
        {
            return new MetodoPagoInfo();
        }
    }
}
