/*
 * Reads and saves Despiece hierarchy nodes in the Maintenance schema through the HierarchyService
 * base. Extra columns are read from ItemInfo after base.GetDetail, and the matching parameters are
 * attached to SPUpdate before base.Update. LoadPiezas builds the tree for one equipment group: it
 * takes the direct children from a SQL function, loads each child's detail and icon, and hangs the
 * subtree from LoadHierarchy under it. Create(idParent, idCompany) saves a placeholder node at
 * once and returns what Update gives back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class DespieceService : HierarchyService<DespieceInfo>
    {
        #region "Private Methods"
        /// <summary>
        /// Calls fxDespieceChildrenByEquipoGrupo with the company, parent and group ids. Any
        /// failure is rethrown as a BusinessException with the original as inner exception, so a
        /// caller gets either the filled table or that exception.
        /// </summary>
        private DataTable LoadChildrenByEquipoGrupo(int idEmpresa, int idPadre, int idEquipoGrupo)
        {
            var children = new DataTable();
            try
            {
                var function = new FunctionSQL("Maintenance", "fxDespieceChildrenByEquipoGrupo", Connection);
                function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                function.Parameters.Add("@IdPadre", DbType.Int32).Value = idPadre;
                function.Parameters.Add("@IdEquipoGrupo", DbType.Int32).Value = idEquipoGrupo;
                function.Fill(children);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener listado de piezas.", ex);
            }
            return children;
        }
        #endregion
        #region "Public Methods"
        public List<DespieceInfo> LoadPiezas(int idEmpresa, int idPadre, int idEquipoGrupo)
        {
            var Pieces = new List<DespieceInfo>();
            // Each row's Identity column feeds GetDetail, and an empty result gives an empty list.
            // Exceptions raised inside the loop are not wrapped here.
            var children = LoadChildrenByEquipoGrupo(idEmpresa, idPadre, idEquipoGrupo);
            foreach (DataRow item in children.Rows)
            {
                var id = (int)item["Identity"];
                var despiece = new DespieceInfo();
                GetDetail(id, despiece, false);
                SetIcon(despiece);
                // The subtree is looked up by the company that GetDetail stored on the node, so
                // GetDetail must run before this line.
                despiece.Children = LoadHierarchy(despiece.IdCompany, id);
                Pieces.Add(despiece);
            }
            return Pieces;
        }
        protected override void SetIcon(DespieceInfo node)
        {
            // A node with IdRefaccion 0 gets the grid icon; any other value, for example 15, gets
            // the closed-folder icon.
            if (node.IdRefaccion == 0)
                node.Icon = "glyphicon glyphicon-th";
            else
                node.Icon = "glyphicon glyphicon-folder-close";
        }
        #endregion
        #region Implement Base

        internal DespieceService() : this(Guid.Empty) { }

        public DespieceService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        public DespieceService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public DespieceService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Despiece", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public override DespieceInfo Create()
        {
            return new DespieceInfo();
        }

        /// <summary>
        /// Persists the node immediately under the name "Nuevo nodo" through a separate instance
        /// that shares this session, connection and transaction, so the parameters Update adds go
        /// onto that instance's SPUpdate. The returned object is the one Update yields.
        /// </summary>
        public override DespieceInfo Create(int idParent, int idCompany)
        {
            try
            {
                var despieceInfo = new DespieceInfo();
                despieceInfo.IdPadre = idParent;
                despieceInfo.Nombre = "Nuevo nodo";
                despieceInfo.IdCompany = idCompany;
                var despieceService = new DespieceService(this.SessionID, this.Connection, this.Transaction);
                despieceInfo = despieceService.Update(despieceInfo);
                return despieceInfo;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Despiece)", ex);
            }
        }

        public override void GetDetail(int itemID, DespieceInfo despiece, bool checkStatus)
        {
            base.GetDetail(itemID, despiece, checkStatus);
            // ItemInfo is read only after base.GetDetail has run for itemID. The int casts throw
            // if a column holds DBNull.
            despiece.IdEquipoGrupo = (int)this.ItemInfo["IdEquipoGrupo"];
            despiece.IdRefaccion = (int)this.ItemInfo["IdRefaccion"];
            despiece.Descripcion = this.ItemInfo["Descripcion"].ToString();
        }

        public override DespieceInfo Update(DespieceInfo despiece)
        {
            // The extra columns are attached to SPUpdate before base.Update, which is the last
            // step here.
            this.SPUpdate.Parameters.Add("@IdEquipoGrupo", DbType.Int32).Value = despiece.IdEquipoGrupo;
            this.SPUpdate.Parameters.Add("@IdRefaccion", DbType.Int32).Value = despiece.IdRefaccion;
            this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = despiece.Descripcion;
            this.SPUpdate.Parameters.Add("@Orden", DbType.String).Value = despiece.Orden;
            return base.Update(despiece);
        }

        #endregion
    }
}
