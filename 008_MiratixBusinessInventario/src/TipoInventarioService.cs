/*
 * Reads and saves inventory-type records through the inherited catalog service, adding Nombre and
 * Id to the detail load and to the save command. LoadList fills a table from fxTiposInventarioCBO.
 * The constructors chain down to one that stores the connection and transaction for later calls.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.Inventario
{
    public class TipoInventarioService : CatalogService<TipoInventarioInfo>
    {
        #region Métodos

        #region Metodos Publicos

        public DataTable LoadList()
        {
            DataTable ret = new DataTable();
            try
            {
                // This query is built with the connection only; Transaction is not passed to it.
                FunctionSQL fxList = new FunctionSQL("Inventory", "fxTiposInventarioCBO", this.Connection);
                fxList.Fill(ret);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los tipos de inventario.", ex);
            }
            return ret;
        }

        #endregion
        #endregion

        #region Constructors

        public TipoInventarioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Inventory", "TiposInventario", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public TipoInventarioService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public TipoInventarioService(Guid sessionID)
            : this(sessionID, null) { }

        /// <summary>
        /// Empty session, null connection and null transaction; the facade's constructor uses it.
        /// </summary>
        internal TipoInventarioService()
            : this(Guid.Empty) { }
        #endregion

        #region Metodos base

       public override void GetDetail(Int32 IdTipoInventario, TipoInventarioInfo tipoInventario, Boolean checkStatus)
        {
            base.GetDetail(IdTipoInventario, tipoInventario, checkStatus);

            tipoInventario.Nombre = ItemInfo["Nombre"].ToString();
            // Id is unboxed directly, so a DBNull or non-Int32 value in ItemInfo throws
            // InvalidCastException.
            tipoInventario.Id = (System.Int32)ItemInfo["Id"];
        }

        public override TipoInventarioInfo Update(TipoInventarioInfo tipoInventario)
        {
            // Nombre and Id are added to the inherited SPUpdate before base.Update is called.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoInventario.Nombre;
            SPUpdate.Parameters.Add("@Id", DbType.Int32).Value = tipoInventario.Id;

            return base.Update(tipoInventario);
        }


        /// <summary>
        /// Adds no checks of its own beyond the base ones.
        /// </summary>
        protected override bool ValidateInfo(TipoInventarioInfo tipoInventario)
        {
            return base.ValidateInfo(tipoInventario);
        }

        public override TipoInventarioInfo Create()
        {
            return new TipoInventarioInfo();
        }
        #endregion
    }
}
