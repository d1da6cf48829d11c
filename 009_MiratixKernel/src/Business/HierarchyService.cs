/*
 * Loads and saves trees for a catalog. Its database objects are named from _CatalogSchema and
 * _CatalogTable: fx{table}children, fx{table}Hierarchy, {table}MoveNode and {table}Refresh.
 * LoadHierarchy reads the direct children of a parent, then runs one hierarchy query per child and
 * builds each subtree in memory with LoadHierarchyNodes. SaveHierarchy deletes the removed nodes,
 * saves the remaining tree depth-first while assigning parent and order, and then refreshes each
 * node. Every call uses the inherited Connection and Transaction, so the facade can wrap a whole
 * operation in one transaction.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Kernel.Business
{
	public abstract class HierarchyService<TNode> : CatalogService<TNode>, IHierarchyService<TNode>
		where TNode : HierarchyInfo<TNode>
	{
		#region CatalogService<TNode> Members
		public override abstract TNode Create();

		public abstract TNode Create(int idParent, int idCompany);

		#endregion

		public HierarchyService(string schema, string table, Guid sessionID)
			: base(schema, table, sessionID)
		{

		}

        /// <summary>
        /// Adds the tree fields to the base JSON parsing. The fields with internal setters can only
        /// be assigned here, inside the assembly.
        /// </summary>
        public override TNode Create(string json)
        {
            TNode info = base.Create(json);           
                            
			JObject o = JObject.Parse(json);
			info.Nivel = (int)o["Nivel"];
			info.Path = (string)o["Path"];
			info.Orden = (int)o["Orden"];
			info.NamedPath = (string)o["NamedPath"];

			return info;
		}

		public override void GetDetail(int itemID, TNode info, bool checkStatus)
		{

			base.GetDetail(itemID, info, checkStatus);

			info.Nombre = ItemInfo["Nombre"].ToString();
			info.IdPadre = (int)ItemInfo["IdPadre"];
			info.Orden = (int)ItemInfo["Orden"];
			info.Nivel = (int)ItemInfo["Nivel"];
			info.Path = ItemInfo["Path"].ToString();
			info.IsLeaf = (bool)ItemInfo["IsLeaf"];
			info.NamedPath = ItemInfo["NamedPath"].ToString();
			// ClientID starts out equal to the database Identity, which gives the client a key
			// that SaveNodes preserves across saves.
			info.ClientID = info.Identity; //Lo asignamos así para tener alguna referencia del ID del registro en la BD.
		}

		protected override void GetDetailFromRow(System.Data.DataRow row, TNode info)
		{
			base.GetDetailFromRow(row, info);

			info.Nombre = row["Nombre"].ToString();
			info.IdPadre = (int)row["IdPadre"];
			info.Orden = (int)row["Orden"];
			info.Nivel = (int)row["Nivel"];
			info.Path = row["Path"].ToString();
			info.IsLeaf = (bool)row["IsLeaf"];
			info.NamedPath = row["NamedPath"].ToString();
			info.ClientID = info.Identity; //Lo asignamos así para tener alguna referencia del ID del registro en la BD.
		}

		public override TNode Update(TNode info)
		{
			#region Parametros del SP

			// The parameters must be added to SPUpdate before base.Update runs the procedure, so
			// they are sent with it.
			SPUpdate.Parameters.Add("@Nombre", System.Data.DbType.String).Value = info.Nombre;
			SPUpdate.Parameters.Add("@IdPadre", System.Data.DbType.Int32).Value = info.IdPadre;

			#endregion

			return base.Update(info);
		}

		/// <summary>
		/// Leaves get no icon, and every other node gets the open-folder glyph class. This is
		/// virtual so a catalog can choose its own icons.
		/// </summary>
		protected virtual void SetIcon(TNode node)
		{
			if (node.IsLeaf)
			{
				node.Icon = string.Empty;
			}
			else
			{
				node.Icon = "glyphicon glyphicon-folder-open";
			}
		}

		/// <summary>
		/// Rows come back sorted by Orden, then Nombre. Each node is filled through GetDetail with
		/// checkStatus false and then given its icon.
		/// </summary>
		public List<TNode> LoadChildren(int idCompany, int idParent)
		{
			System.Data.DataTable table = new System.Data.DataTable();
			List<TNode> list = new List<TNode>();

			try
			{
				Miratix.Data.FunctionSQL fx = new Miratix.Data.FunctionSQL(_CatalogSchema, "fx" + _CatalogTable + "children", Connection, Transaction);
				fx.Parameters.Add("@IdEmpresa", System.Data.DbType.Int32).Value = idCompany;
				fx.Parameters.Add("@IdPadre", System.Data.DbType.Int32).Value = idParent;
				fx.SortExpression = "Orden, Nombre";
				fx.Fill(table);
				foreach (System.Data.DataRow row in table.Rows)
				{
					TNode info = Create();
					int id = (int) row["Identity"];
					GetDetail(id, info, false);
					SetIcon(info);
					list.Add(info);
				}

			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar los nodos hijo.", ex);
			}

			return list;
		}

		public void MoveNode(int idNode, int idTargetParent, int order)
		{
			try
			{
				Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure(_CatalogSchema, _CatalogTable + "MoveNode", Connection, Transaction);

				sp.Parameters.Add("@Id", System.Data.DbType.Int32).Value = idNode;
				sp.Parameters.Add("@IdPadre", System.Data.DbType.Int32).Value = idTargetParent;
				sp.Parameters.Add("@Orden", System.Data.DbType.Int32).Value = order;

				sp.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al mover el nodo.", ex);
			}
		}

		/// <summary>
		/// Saves siblings depth-first. The order counter restarts at 1 for each sibling list.
		/// Example: three root nodes get IdPadre 0 and Orden 1, 2 and 3, and the second node's
		/// children are saved only after its own Update, so node.Identity already holds its
		/// database id when used as their parent.
		/// </summary>
		private void SaveNodes(List<TNode> nodes, int idParent)
		{

			int order = 0;

			foreach (TNode node in nodes)
			{
				order++;

				node.IdPadre = idParent;
				node.Orden = order;

				// Update returns a fresh info object, so the client key is kept here and copied
				// back after the save.
				long clientID = node.ClientID;


				//Aqui se hace la carga de la información (como un HierarchyInfoLoad);	
				TNode info = Update(node);

				node.Identity = info.Identity;
				node.Code = info.Code;
				node.ClientID = clientID;
				node.Path = info.Path;
				node.NamedPath = info.NamedPath;
				node.Nivel = info.Nivel;
				node.IsLeaf = info.IsLeaf;

				if(node.Children != null && node.Children.Count > 0)
					SaveNodes(node.Children, node.Identity);
			}
		}

		#region Intento de optimización del LoadHierarchy
		/// <summary>
		/// Builds a subtree from one preloaded table by filtering the rows whose IdPadre equals the
		/// given parent, then recursing with each child's Identity. No further queries run. The
		/// DataView has an empty sort, so rows keep the table's order.
		/// </summary>
		protected virtual List<TNode> LoadHierarchyNodes(
			int idCompany,
			int idPadre,
			System.Data.DataTable childrenTable)
		{
			List<TNode> children = new List<TNode>();

			System.Data.DataView dv = new System.Data.DataView(childrenTable, "IdPadre=" + idPadre.ToString(), string.Empty, System.Data.DataViewRowState.CurrentRows);
			foreach(System.Data.DataRowView row in dv)
			{
				TNode infoFull = Create();
				GetDetailFromRow(row.Row, infoFull);
				SetIcon(infoFull);
				infoFull.Children = LoadHierarchyNodes(idCompany, infoFull.Identity, childrenTable);
				children.Add(infoFull);
			}

			return children;

		}
		#endregion

		/// <summary>
		/// Runs one fx{table}Hierarchy query per direct child. Errors from LoadChildren occur
		/// before this try, so they keep their own message.
		/// </summary>
		public List<TNode> LoadHierarchy(int idCompany, int idPadre)
		{
			List<TNode> list = LoadChildren(idCompany, idPadre);
			try
			{
				//Por cada nodo se cargan sus hijos

				foreach (TNode info in list)
				{
					Miratix.Data.FunctionSQL fx = new Miratix.Data.FunctionSQL(_CatalogSchema, "fx" + _CatalogTable + "Hierarchy", Connection, Transaction);
					fx.Parameters.Add("@IdEmpresa", System.Data.DbType.Int32).Value = idCompany;
					fx.Parameters.Add("@IdPadre", System.Data.DbType.Int32).Value = info.Identity;
					fx.SortExpression = "Orden, Nombre";
					System.Data.DataTable viewTable = fx.GetTable(); 

					info.Children = LoadHierarchyNodes(idCompany, info.Identity, viewTable);				
				}
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la jerarquía", ex);
			}

			return list;
		}

		/// <summary>
		/// Only nodes with an Identity above zero exist in the database and are deleted. Children
		/// are still visited under unsaved parents, and each parent is deleted before its children.
		/// </summary>
		private void DeleteNodes(List<TNode> nodes)
		{
			foreach (TNode node in nodes)
			{

				if(node.Identity > 0)
					Delete(node.Identity);

				if(node.Children != null)
					DeleteNodes(node.Children);
			}
		}

		public virtual List<TNode> SaveHierarchy(List<TNode> nodes, List<TNode> deletedNodes)
		{
			try
			{
				DeleteNodes(deletedNodes);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al eliminar los nodos.", ex);
			}
			
			try
			{
				// Top-level nodes are saved with parent 0. The refresh runs only after the whole
				// tree is saved, so every node already has its Identity.
				SaveNodes(nodes, 0);
				UpdateReferenceData(nodes);
			}
			catch (Exception ex)
			{
				throw new Exception("Error al guardar los nodos", ex);
			}

			return nodes;
		}

        /// <summary>
        /// Calls {table}Refresh for each node, parent before children, after all nodes in the tree
        /// have been written.
        /// </summary>
        private void UpdateReferenceData(List<TNode> nodes)
        {
            nodes.ForEach(node => {

                Miratix.Data.StoredProcedure sp = new Miratix.Data.StoredProcedure(_CatalogSchema, _CatalogTable + "Refresh", Connection, Transaction);

                sp.Parameters.Add("@Id", System.Data.DbType.Int32).Value = node.Identity;

                sp.Execute();

                if(node.Children != null && node.Children.Count > 0)
                    UpdateReferenceData(node.Children);

            });
        }

	}
}
