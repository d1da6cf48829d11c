/*
 * Manages a catalog record that groups warehouses by branch: it reads and saves the record's name
 * through the inherited catalog service and keeps a list of branch/warehouse pairs attached to it.
 * GetDetail fills the name and then loads the pairs for the record's identity and company. Update
 * saves the record first and then writes one pair per list item against the identity of the object
 * the save returned. Every database call reuses the Connection and Transaction given to the
 * constructor, and each failure is rethrown as a BusinessException with a Spanish message.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Data;
using System.Collections.Generic;

namespace Miratix.Business.Inventario
{
    public class MetaAlmacenService : CatalogService<MetaAlmacenInfo>
    {
        #region Métodos

        #region Metodos Generales

        /// <summary>
        /// Writes one branch/warehouse pair for a grouping record through
        /// MetaAlmacenesSucursalesUPD; Update calls it once per pair, so three pairs mean three
        /// executions on the same connection and transaction.
        /// </summary>
        public void AddAlmacen(int idMetaAlmacen, int idSucursal, int idAlmacen)
        {
            try
            {
                StoredProcedure SPUpdate = new StoredProcedure("Inventory", "MetaAlmacenesSucursalesUPD", this.Connection, this.Transaction);
                SPUpdate.Parameters.Add("@IdMetaAlmacen", DbType.Int32).Value = idMetaAlmacen;
                SPUpdate.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                SPUpdate.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;

                SPUpdate.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar nuevo almacén", ex);
            }
        }

        #endregion
        #endregion

        #region Metodos Publicos

        /// <summary>
        /// Reads the pairs from fxMetaAlmacenesSucursalesLST, filtered by grouping id and company,
        /// and maps the rows to items with DataTableUtils.ToList.
        /// </summary>
        public List<MetaAlmacenSucursalItem> LoadMetaAlmacenesSucursales(int idMetaAlmacen, int idEmpresa)
        {
            var list = new List<MetaAlmacenSucursalItem>();
            try
            {
                FunctionSQL fxLoadAlmacenes = new FunctionSQL("Inventory", "fxMetaAlmacenesSucursalesLST", this.Connection, this.Transaction);
                fxLoadAlmacenes.Parameters.Add("@IdMetaAlmacen", DbType.Int32).Value = idMetaAlmacen;
                fxLoadAlmacenes.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;

                DataTable almacenList = new DataTable();
                almacenList = fxLoadAlmacenes.GetTable();
                list = DataTableUtils.ToList<MetaAlmacenSucursalItem>(almacenList);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el listado de almacenes en el meta-almacen", ex);
            }
            return list;
        }

        /// <summary>
        /// Returns the warehouse id that fxMetaAlmacenImp yields for a branch and a grouping code;
        /// the scalar is cast straight to Int32, so a result of any other type throws and surfaces
        /// as a BusinessException.
        /// </summary>
        public Int32 Almacen(Int32 idSucursal, string codigoMetaAlmacen)
        {
            Int32 resultValue = 0;
            try
            {
                FunctionSQL fxAlmacenOT = new FunctionSQL("Inventory", "fxMetaAlmacenImp", this.Connection, this.Transaction);
                fxAlmacenOT.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                fxAlmacenOT.Parameters.Add("@codigoMetaAlmacen", DbType.String).Value = codigoMetaAlmacen;
                resultValue = (Int32)(fxAlmacenOT.GetScalar());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener almacén en implementación de metaalmacenes", ex);
            }
            return resultValue;
        }

        #endregion

        #region Constructors

        public MetaAlmacenService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Inventory", "MetaAlmacenes", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public MetaAlmacenService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }
        public MetaAlmacenService(Guid sessionID)
            : this(sessionID, null) { }
        /// <summary>
        /// Parameterless instance with an empty session and no connection or transaction.
        /// </summary>
        internal MetaAlmacenService()
            : this(Guid.Empty) { }

        #endregion

        #region Metodos de CatalogController

        public override void GetDetail(int idMetaAlmacen, MetaAlmacenInfo metaAlmacen, bool checkStatus)
        {
            base.GetDetail(idMetaAlmacen, metaAlmacen, checkStatus);

            metaAlmacen.Nombre = ItemInfo["Nombre"].ToString();

            // Reads Identity and IdCompany from the object only after the base call has run.
            metaAlmacen.AlmacenesSucursal = LoadMetaAlmacenesSucursales(metaAlmacen.Identity, metaAlmacen.IdCompany);
        }
        public override MetaAlmacenInfo Update(MetaAlmacenInfo metaAlmacen)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = metaAlmacen.Nombre;

            MetaAlmacenInfo newMetaAlmacen = new MetaAlmacenInfo();
            newMetaAlmacen = base.Update(metaAlmacen);

            // Pairs are written with the identity of the object base.Update returned, not the
            // input's; the list must not be null or the loop throws.
            foreach (var item in metaAlmacen.AlmacenesSucursal)
            {
                AddAlmacen(newMetaAlmacen.Identity, item.IdSucursal, item.IdAlmacen);
            }
            return newMetaAlmacen;
        }
        protected override bool ValidateInfo(MetaAlmacenInfo metaAlmacen)
        {
            return base.ValidateInfo(metaAlmacen);
        }
        public override MetaAlmacenInfo Create()
        {
            return new MetaAlmacenInfo();
        }
        #endregion

    }
}
