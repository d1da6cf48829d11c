/*
 * Reads and saves unit-of-measure types through the inherited catalog service, and lists them and
 * their units. Nombre is added to both the detail load and the save command, and ValidateInfo
 * rejects an empty name before deferring to the base checks. Queries go through FunctionSQL on the
 * stored Connection and Transaction, and failures are rethrown as BusinessException.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.Inventario
{
    public class UnidadMedidaTipoService : CatalogService<UnidadMedidaTipoInfo>
    {
        #region Métodos

        #region Metodos Publicos

        /// <summary>
        /// Returns the types from fxUnidadesMedidaTipoCBO ordered by Nombre, returning from inside
        /// the try, so no separate result variable is needed.
        /// </summary>
        public DataTable LoadList()
        {
            try
            {
                FunctionSQL fxTiposUnidadesMedidaCombo = new FunctionSQL("Inventory", "fxUnidadesMedidaTipoCBO", this.Connection, this.Transaction);
                fxTiposUnidadesMedidaCombo.SortExpression = "Nombre";

                DataTable result = fxTiposUnidadesMedidaCombo.GetTable();
                return result;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de Tipos de Unidad de medida.", ex);
            }
        }
        /// <summary>
        /// Lists the units of one type from fxUnidadesMedidaList, filling the table created first.
        /// </summary>
        public DataTable LoadUnidadesMedida(Int32 idUnidadMedidaTipo)
        {
            DataTable result = new DataTable();
            try
            {
                FunctionSQL fxUnidadesMedida = new FunctionSQL("Inventory", "fxUnidadesMedidaList", this.Connection, this.Transaction);
                fxUnidadesMedida.Parameters.Add("@idUnidadMedidaTipo", DbType.Int32).Value = idUnidadMedidaTipo;
                fxUnidadesMedida.Fill(result);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener datos de las Unidades de Medida.", ex);
            }
            return result;
        }

        #endregion
        #endregion

        #region Constructors

        public UnidadMedidaTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Inventory", "UnidadesMedidaTipo", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public UnidadMedidaTipoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public UnidadMedidaTipoService(Guid sessionID)
            : this(sessionID, null) { }

        /// <summary>
        /// Empty session, no connection and no transaction; the facade's constructor uses it.
        /// </summary>
        internal UnidadMedidaTipoService()
            : this(Guid.Empty) { }
        #endregion

        #region Metodos base

        public override void GetDetail(Int32 IdUnidadMedidaTipo, UnidadMedidaTipoInfo unidadMedidaTipo, Boolean checkStatus)
        {
            base.GetDetail(IdUnidadMedidaTipo, unidadMedidaTipo, checkStatus);

            // ToString is called on the column value, so a DBNull becomes an empty string.
            unidadMedidaTipo.Nombre = ItemInfo["Nombre"].ToString();
        }

        public override UnidadMedidaTipoInfo Update(UnidadMedidaTipoInfo unidadMedidaTipo)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = unidadMedidaTipo.Nombre;

            return base.Update(unidadMedidaTipo);
        }


        protected override bool ValidateInfo(UnidadMedidaTipoInfo info)
        {
            // Only an exact empty string is rejected: a null or all-space name passes this check,
            // and a new UnidadMedidaTipoInfo fails it until Nombre is set.
            if (info.Nombre == string.Empty)
                throw new BusinessException("El nombre de la Unidad de Medida es un campo requerido.");
            return base.ValidateInfo(info);
        }

        public override UnidadMedidaTipoInfo Create()
        {
            return new UnidadMedidaTipoInfo();
        }
        #endregion
    }
}
