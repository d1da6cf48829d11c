/*
 * Reads and writes the Inventory.UnidadesMedida catalog through the generic CatalogService base,
 * which receives the schema and table names. LoadList returns either every unit for combos, sorted
 * by Nombre, or only the units of one type. GetDetail lets the base load the row into ItemInfo,
 * then copies its columns. It also fills the unit type and, when one is set, the fiscal category
 * from their own services' caches. Update adds the unit's columns as parameters to SPUpdate before
 * the base runs it, so the base call has to come last.
 */
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Catálogo de Inventory.UnidadesMedida. Cada unidad lleva su tipo, su factor de conversión, si es
    /// base o empaque y su categoría fiscal (Contabilidad).
    /// </summary>
    public class UnidadMedidaService : CatalogService<UnidadMedidaInfo>
    {
        #region Métodos

        #region Metodos Publicos

        /// <summary>
        /// Devuelve las unidades para combos, ordenadas por Nombre.
        /// </summary>
        public DataTable LoadList()
        {
            // Any failure from the SQL function is rethrown as a BusinessException, with the
            // original exception kept as the inner one.
            try
            {
                FunctionSQL fxUnidadesMedidaCombo = new FunctionSQL("Inventory", "fxUnidadesMedidaCBO", this.Connection, this.Transaction);
                // The sort expression is set before GetTable, so the table comes back already
                // ordered by Nombre.
                fxUnidadesMedidaCombo.SortExpression = "Nombre";
                return fxUnidadesMedidaCombo.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de Unidades de medida.", ex);
            }
        }

        /// <summary>
        /// Devuelve las unidades de un tipo de unidad de medida.
        /// </summary>
        public DataTable LoadList(int idUnidadMedidaTipo)
        {
            // The table is created outside the try so that Fill can load rows into it. On failure
            // no table is returned; the error surfaces as a BusinessException.
            DataTable result = new DataTable();
            try
            {
                FunctionSQL fxUnidadesMedida = new FunctionSQL("Inventory", "fxUnidadesMedidaList", this.Connection, this.Transaction);
                fxUnidadesMedida.Parameters.Add("@IdUnidadMedidaTipo", DbType.Int32).Value = idUnidadMedidaTipo;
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

        /// <summary>
        /// The base constructor gets only the schema, table and session; connection and transaction
        /// are set afterwards. The shorter constructors chain down to this one, passing null for
        /// whatever they lack.
        /// </summary>
        public UnidadMedidaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Inventory", "UnidadesMedida", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public UnidadMedidaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public UnidadMedidaService(Guid sessionID)
            : this(sessionID, null) { }

        /// <summary>
        /// The parameterless constructor uses Guid.Empty as the session and has no connection. It
        /// is only reachable from inside this assembly.
        /// </summary>
        internal UnidadMedidaService()
            : this(Guid.Empty) { }
        #endregion

        #region Metodos base

        public override void GetDetail(Int32 idUnidadMedida, UnidadMedidaInfo unidadMedida, Boolean checkStatus)
        {
            // The columns below are read from ItemInfo after this base call.
            base.GetDetail(idUnidadMedida, unidadMedida, checkStatus);

            unidadMedida.Nombre = ItemInfo["Nombre"].ToString();
            unidadMedida.Abreviatura = ItemInfo["Abreviatura"].ToString();
            // These direct casts expect non-null columns of exactly these CLR types. A DBNull, or
            // a numeric column of a different type, throws InvalidCastException.
            unidadMedida.IdUnidadMedidaTipo = (Int32)ItemInfo["IdUnidadMedidaTipo"];
            unidadMedida.Base = (Boolean)ItemInfo["Base"];
            unidadMedida.Factor = (Decimal)ItemInfo["Factor"];
            unidadMedida.IdCategoriaFiscal = (Int32)ItemInfo["IdCategoriaFiscal"];
            unidadMedida.Fraccionable = (Boolean)ItemInfo["Fraccionable"];
            unidadMedida.Paquete = (Boolean)ItemInfo["Paquete"];

            // The unit type is always looked up. The fiscal category is looked up only when
            // IdCategoriaFiscal is positive, so 0 leaves CategoriaFiscal as the info object
            // already had it.
            unidadMedida.TipoUnidad = new UnidadMedidaTipoService(this.SessionID, this.Connection, this.Transaction).GetDetailFromCache(unidadMedida.IdUnidadMedidaTipo);
            if (unidadMedida.IdCategoriaFiscal > 0)
                unidadMedida.CategoriaFiscal = new CategoriaUnidadesMedidaService(this.SessionID, this.Connection, this.Transaction).GetDetailFromCache(unidadMedida.IdCategoriaFiscal);
        }

        public override UnidadMedidaInfo Update(UnidadMedidaInfo unidadMedida)
        {
            // All eight columns must be on SPUpdate before base.Update executes it. Calling the
            // base earlier would run the update without them.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = unidadMedida.Nombre;
            SPUpdate.Parameters.Add("@Abreviatura", DbType.String).Value = unidadMedida.Abreviatura;
            SPUpdate.Parameters.Add("@IdUnidadMedidaTipo", DbType.Int32).Value = unidadMedida.IdUnidadMedidaTipo;
            SPUpdate.Parameters.Add("@Base", DbType.Boolean).Value = unidadMedida.Base;
            SPUpdate.Parameters.Add("@Factor", DbType.Decimal).Value = unidadMedida.Factor;
            SPUpdate.Parameters.Add("@IdCategoriaFiscal", DbType.Int32).Value = unidadMedida.IdCategoriaFiscal;
            SPUpdate.Parameters.Add("@Fraccionable", DbType.Boolean).Value = unidadMedida.Fraccionable;
            SPUpdate.Parameters.Add("@Paquete", DbType.Boolean).Value = unidadMedida.Paquete;

            return base.Update(unidadMedida);
        }

        /// <summary>
        /// Returns an empty info object for a new unit, to be filled by the caller before Update.
        /// </summary>
        public override UnidadMedidaInfo Create()
        {
            return new UnidadMedidaInfo();
        }
        #endregion
    }
}
