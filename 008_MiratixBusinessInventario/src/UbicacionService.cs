/*
 * Works with storage locations arranged as a tree under each warehouse, on top of the inherited
 * hierarchy service. LoadJerarquia builds the tree in two stages: LoadChildrenbyAlmacen loads the
 * top nodes one detail call at a time, then for each top node one query returns its descendants
 * and LoadHierarchyNodesbyAlmacen links them recursively by IdPadre. Function names are built from
 * _CatalogSchema and _CatalogTable, and every query shares the Connection and Transaction set in
 * the constructor. The Create overloads save a placeholder node named "Nuevo nodo", and Update and
 * GetDetail add type, warehouse, printer and account ids to the inherited save and load.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Business.Inventario
{
	public class UbicacionService : HierarchyService<UbicacionInfo>
	{
        #region Métodos

        #region Metodos Publicos

        /// <summary>
        /// Returns the raw rows of the childrenByAlmacen function for one company, parent and
        /// warehouse, ordered by Orden then Nombre; if _CatalogTable is Ubicaciones, the function
        /// called is fxUbicacioneschildrenByAlmacen.
        /// </summary>
        public DataTable LoadChildrenByAlmacen(Int32 idCompany, Int32 idParent, Int32 idAlmacen)
        {         
            DataTable ret = new DataTable();
            try
            {
                FunctionSQL fxChildren = new FunctionSQL(this._CatalogSchema, "fx" + this._CatalogTable + "childrenByAlmacen", this.Connection, this.Transaction);
                fxChildren.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idCompany;
                fxChildren.Parameters.Add("@IdPadre", DbType.Int32).Value = idParent;
                fxChildren.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                
                fxChildren.SortExpression = "Orden, Nombre";
                fxChildren.Fill(ret);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los nodos hijo.", ex);
            }
            return ret;
        }

        //Se creó nuevo método para hacer uso de nuestro propio sp para el case de "childrenByAlmacen"
        public List<UbicacionInfo> LoadJerarquia(Int32 idSucursal, Int32 idAlmacen)
        {
            // Called outside the try, so errors from it arrive already wrapped by
            // LoadChildrenbyAlmacen.
            List<UbicacionInfo> jerarquia = LoadChildrenbyAlmacen(idSucursal, idAlmacen);
            try 
            {
                foreach (UbicacionInfo node in jerarquia)
                {
                    // One query per top node: a warehouse with 4 top nodes runs 4 hierarchy
                    // queries, each filtered by IdAlmacen and by the node's Identity as IdPadre.
                    FunctionSQL fxHierarchy = new FunctionSQL(this._CatalogSchema, "fx" + this._CatalogTable + "Hierarchy", this.Connection, this.Transaction);
                    fxHierarchy.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                    fxHierarchy.Parameters.Add("@IdPadre", DbType.Int32).Value = node.Identity;

                    fxHierarchy.SortExpression = "Orden, Nombre";
                    DataTable hierarchyNodes = fxHierarchy.GetTable();

                    // The whole returned table is passed down so the recursion finds grandchildren
                    // without further queries.
                    node.Children = LoadHierarchyNodesbyAlmacen(idAlmacen, node.Identity, hierarchyNodes);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la jerarquía", ex);
            }
             return jerarquia;
        }
        //Este es modificado para autorizar la carga del arbol desde el sp de "childrenByAlmacen"
        public List<UbicacionInfo> LoadChildrenbyAlmacen(Int32 idSucursal, Int32 idAlmacen)
        {
            DataTable children = new DataTable();
            List<UbicacionInfo> hierarchy = new List<UbicacionInfo>();

            try
            {
                // Same function as LoadChildrenByAlmacen, but called with IdSucursal and IdAlmacen
                // instead of company and parent.
                FunctionSQL fxChildren = new FunctionSQL(this._CatalogSchema, "fx" + this._CatalogTable + "childrenByAlmacen", this.Connection, this.Transaction);
                fxChildren.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                fxChildren.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                fxChildren.SortExpression = "Orden, Nombre";
                fxChildren.Fill(children);

                foreach (DataRow childRow in children.Rows)
                {
                    // Each row supplies only Identity; the node is then filled by a full GetDetail
                    // call with checkStatus false, so n rows cost n detail loads.
                    UbicacionInfo node = this.Create();
                    int IdChild = (int)childRow["Identity"];
                    this.GetDetail(IdChild, node, false);
                    SetIcon(node);
                    hierarchy.Add(node);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los nodos hijo.", ex);
            }
            return hierarchy;
        }

        /// <summary>
        /// Builds the child list of idPadre from a table already in memory and recurses on each
        /// child's Identity; the recursion stops at nodes that no row names as IdPadre.
        /// </summary>
        protected virtual List<UbicacionInfo> LoadHierarchyNodesbyAlmacen(Int32 idAlmacen, Int32 idPadre, DataTable childrenTable)
        {
            List<UbicacionInfo> nodes = new List<UbicacionInfo>();

            // For idPadre 12 the row filter is "IdPadre=12", over current rows only; with no sort
            // the rows keep the table's order.
            DataView children = new DataView(childrenTable, "IdPadre=" + idPadre.ToString(), string.Empty, DataViewRowState.CurrentRows);

            foreach (DataRowView childRow in children)
            {
                UbicacionInfo node = this.Create();
                // IdAlmacen and IdTipoUbicacion are read from the row here, in addition to what
                // GetDetailFromRow sets.
                node.IdAlmacen = (Int32)childRow.Row["IdAlmacen"];
                node.IdTipoUbicacion = (Int32)childRow.Row["IdTipoUbicacion"];
                GetDetailFromRow(childRow.Row, node);
                SetIcon(node);
                node.Children = LoadHierarchyNodesbyAlmacen(idAlmacen, node.Identity, childrenTable);
                nodes.Add(node);
            }

            return nodes;
        }

        /// <summary>
        /// Keyword search over fxUbicacionesSearch limited to one warehouse; returns the table from
        /// GetTable as it comes.
        /// </summary>
        public DataTable SearchByAlmacen(Int32 idAlmacen, String keyword)
        {
            DataTable searchResult = null;
            try
            {
                FunctionSQL fxSearch = new FunctionSQL("Inventory", "fxUbicacionesSearch", this.Connection, this.Transaction);
                fxSearch.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                fxSearch.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                
                searchResult = fxSearch.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al realizar la búsqueda de ubicaciones", ex);
            }
            return searchResult;
        }

        #endregion
        #endregion

        #region Constructors

        internal UbicacionService()
            : this(Guid.Empty) { }

        public UbicacionService(Guid sessionID)
            : this(sessionID, null) { }

        public UbicacionService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public UbicacionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
        : base("Inventory", "Ubicaciones", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        #endregion

        #region Metodos base

        public override UbicacionInfo Create()
        {
            return new UbicacionInfo();
        }

        /// <summary>
        /// Saves the new node immediately instead of returning an unsaved object: placeholder name
        /// "Nuevo nodo" with parent, company and warehouse set, stored through a separate service
        /// sharing this session, connection and transaction.
        /// </summary>
        public UbicacionInfo Create(Int32 idParent, Int32 idCompany, Int32 IdAlmacen)
        {
            try
            {
                UbicacionInfo item = new UbicacionInfo();
                item.IdPadre = idParent;
                item.Nombre = "Nuevo nodo";
                item.IdCompany = idCompany;
                item.IdAlmacen = IdAlmacen;

                // Update's result replaces item, so the caller gets the object the save returned.
                UbicacionService service = new UbicacionService(this.SessionID, this.Connection, this.Transaction);
                item = service.Update(item);
                return item;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Ubicacion)", ex);
            }
        }
        /// <summary>
        /// Same as the overload above but leaves IdAlmacen unset.
        /// </summary>
        public override UbicacionInfo Create(Int32 idParent, Int32 idCompany)
        {
            try
            {
                UbicacionInfo item = new UbicacionInfo();
                item.IdPadre = idParent;
                item.Nombre = "Nuevo nodo";
                item.IdCompany = idCompany;

                UbicacionService service = new UbicacionService(this.SessionID, this.Connection, this.Transaction);
                item = service.Update(item);
                return item;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Ubicacion)", ex);
            }
        }
        public override void GetDetail(Int32 itemID, UbicacionInfo ubicacion, Boolean checkStatus)
        {
            base.GetDetail(itemID, ubicacion, checkStatus);

            // Each id is unboxed directly, so a DBNull in any of these four columns throws
            // InvalidCastException.
            ubicacion.IdTipoUbicacion = (Int32)this.ItemInfo["IdTipoUbicacion"];
            ubicacion.IdAlmacen = (Int32)this.ItemInfo["IdAlmacen"];
            ubicacion.IdImpresora = (Int32)this.ItemInfo["IdImpresora"];
            ubicacion.IdCuenta = (Int32)this.ItemInfo["IdCuenta"];
        }
        public override UbicacionInfo Update(UbicacionInfo ubicacion)
        {
            // The four ids are added to the inherited SPUpdate before base.Update is called.
            this.SPUpdate.Parameters.Add("@IdTipoUbicacion", DbType.Int32).Value = ubicacion.IdTipoUbicacion;
            this.SPUpdate.Parameters.Add("@IdAlmacen", DbType.Int32).Value = ubicacion.IdAlmacen;
            this.SPUpdate.Parameters.Add("@IdImpresora", DbType.Int32).Value = ubicacion.IdImpresora;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = ubicacion.IdCuenta;

            return base.Update(ubicacion);
        }
        #endregion
    }
}
