/*
 * Does the database work for accounts on behalf of the facade. It reads rows into CuentaInfo,
 * writes them back through the base stored-procedure update, creates new child nodes, and returns
 * lookup tables from the Accounting functions fxCuentasCBO and fxCuentasTiposCBO. The caller
 * supplies the connection and transaction, and this class stores them without opening or closing
 * them. Lookup errors are wrapped in BusinessException with a Spanish message, and the original
 * exception is kept as the inner exception.
 */
using System;

using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    public class CuentaService : HierarchyService<CuentaInfo>
    {

        #region Business Methods

        /// <summary>
        /// Runs fxCuentasCBO for one company on the current connection and transaction. The columns
        /// are whatever the function returns.
        /// </summary>
        public System.Data.DataTable LoadList(int idEmpresa)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("Accounting", "fxCuentasCBO", Connection, Transaction);
                function.Parameters.Add("@IdEmpresa", System.Data.DbType.Int32).Value = idEmpresa;

                System.Data.DataTable result = function.GetTable();

                return result;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al cargar la lista de cuentas.", e);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The shorter constructors fill missing arguments with Guid.Empty and null. They end in
        /// the full constructor, which passes the Accounting schema and the Cuentas table name to
        /// the base.
        /// </summary>
        internal CuentaService() : this(Guid.Empty) { }
        public CuentaService(Guid sessionID) : this(sessionID, null) { }
        public CuentaService(Guid sessionID, System.Data.IDbConnection connection) : this(sessionID, connection, null) { }
        public CuentaService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Accounting", "Cuentas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }
        #endregion

        #region Overrides
        public override CuentaInfo Create()
        {
            return new CuentaInfo();
        }
        /// <summary>
        /// Creates a placeholder child named "Nuevo nodo" under idParent and saves it at once. The
        /// caller gets back the item that Update returns, not the unsaved one.
        /// </summary>
        public override CuentaInfo Create(int idParent, int idCompany)
        {
            try
            {
                CuentaInfo item = new CuentaInfo();
                item.IdPadre = idParent;
                item.Nombre = "Nuevo nodo";
                item.IdCompany = idCompany;

                // The save goes through a fresh service that shares this session, connection and
                // transaction, so it joins the same transaction. Any failure is rethrown as
                // BusinessException.
                CuentaService service = new CuentaService(SessionID, Connection, Transaction);
                item = service.Update(item);
                
                return item;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Cuenta)", ex);
            }
        }

        public override void GetDetail(int itemID, CuentaInfo cuenta, bool checkStatus)
        {
            // The casts below read ItemInfo after the base load. Each one throws if its column is
            // DBNull or holds a different type.
            base.GetDetail(itemID, cuenta, checkStatus);

            cuenta.IdCuentaTipo = (int)ItemInfo["IdCuentaTipo"];
            cuenta.IdCategoriaFlujo = (int)ItemInfo["IdCategoriaFlujo"];
            cuenta.IdDivisa = (int)ItemInfo["IdDivisa"];
            cuenta.Saldo = (decimal)ItemInfo["Saldo"];
            
            // Only the last-movement date is checked for null. A missing date becomes 1 January
            // 1900.
            if (ItemInfo["FechaUltMovto"] != DBNull.Value)
                cuenta.FechaUltMovto = (DateTime)ItemInfo["FechaUltMovto"];
            else
                cuenta.FechaUltMovto = new DateTime(1900, 1, 1);
            
            cuenta.Afectable = (bool)ItemInfo["Afectable"];
            cuenta.IdSegmentoNegocio = (int)ItemInfo["IdSegmentoNegocio"];
            // ToString turns a DBNull grouping code into an empty string.
            cuenta.AgrupadorSAT = ItemInfo["AgrupadorSAT"].ToString();
        }

        public override CuentaInfo Update(CuentaInfo cuenta)
        {
            // These parameters must be on SPUpdate before base.Update executes it. Saldo and
            // FechaUltMovto are not sent.
            SPUpdate.Parameters.Add("@IdCuentaTipo", System.Data.DbType.Int32).Value = cuenta.IdCuentaTipo;
            SPUpdate.Parameters.Add("@IdCategoriaFlujo", System.Data.DbType.Int32).Value = cuenta.IdCategoriaFlujo;
            SPUpdate.Parameters.Add("@IdDivisa", System.Data.DbType.Int32).Value = cuenta.IdDivisa;
            SPUpdate.Parameters.Add("@Afectable", System.Data.DbType.Boolean).Value = cuenta.Afectable;
            SPUpdate.Parameters.Add("@IdSegmentoNegocio", System.Data.DbType.Int32).Value = cuenta.IdSegmentoNegocio;
            SPUpdate.Parameters.Add("@AgrupadorSAT", System.Data.DbType.String).Value = cuenta.AgrupadorSAT;

            return base.Update(cuenta);
        }

        #endregion

        #region Combobox datatable methods

        /// <summary>
        /// Fills a new table from fxCuentasTiposCBO for the company and returns it. Any failure is
        /// thrown as BusinessException, so a table is returned only on success.
        /// </summary>
        public System.Data.DataTable CargarTipos(int idEmpresa)
        {
            System.Data.DataTable CuentasTiposCBO = new System.Data.DataTable();

            try
            {
                FunctionSQL function = new FunctionSQL("Accounting", "fxCuentasTiposCBO", Connection);
                function.Parameters.Add("@IdEmpresa", System.Data.DbType.Int32).Value = idEmpresa;
                function.Fill(CuentasTiposCBO);
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener datos de los Tipos de Cuenta.", e);
            }

            return CuentasTiposCBO;
        }
        #endregion
    }

}
