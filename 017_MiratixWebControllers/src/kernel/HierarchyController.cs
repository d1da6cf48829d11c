/*
 * Extends the catalog controller for tree-shaped items, so a derived controller exposes every
 * catalog route plus the tree routes here. Loading children or a hierarchy takes a company ID and
 * a parent ID. MoveNode puts a node under a new parent at a given order. SaveHierarchy applies a
 * batch of changed and deleted nodes in one facade call, read from the HierarchyChanges body type.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Web.Controllers.Kernel
{
    public class HierarchyController<TFacade, TService, TNode> : CatalogController<TFacade, TService, TNode>
                where TFacade : HierarchyFacade<TNode, TService>
                where TService : HierarchyService<TNode>
                where TNode : HierarchyInfo<TNode>
    {
        public HierarchyController() : base() {}
        
        /// <summary>
        /// This hands the facade to the catalog base, which stores it in the Facade field shared by
        /// the catalog and tree actions.
        /// </summary>
        public HierarchyController(TFacade facade) : base(facade) {}

        [HttpGet]
        [Route("children")]
        public List<TNode> LoadChildren(int idCompany, int idParent) {
            try
            {
                List<TNode> _nodes = Facade.LoadChildren(this.SessionID, idCompany, idParent);
                return _nodes;
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al cargar los nodos hijo.", _exc);
                return null;
            }
        }
        
        [HttpPut]
        [Route("move-node")]
        public void MoveNode(int idNode, int idTargetParent, int order) {
            try
            {
                Facade.MoveNode(this.SessionID, idNode, idTargetParent, order);
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al mover el nodo.", _exc);
            }
        }
        
        [HttpGet]
        [Route("load-hierarchy")]
        public List<TNode> LoadHierarchy(int idCompany, int idParent)
        {
            try
            {
                List<TNode> _nodes = Facade.LoadHierarchy(this.SessionID, idCompany, idParent);
                return _nodes;
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al cargar los nodos de la jerarquía", _exc);
                return null;
            }
        }
        
        [HttpPost]
        [Route("save-hierarchy")]
        public List<TNode> SaveHierarchy([FromBody()] HierarchyChanges<TNode> changes)
        {
            try
            {
                // A missing body leaves changes null, so reading its lists throws and the error
                // goes to HandleException. Otherwise both lists are passed as received.
                List<TNode> _nodes = this.Facade.SaveHierarchy(this.SessionID, changes.Nodes, changes.DeletedNodes);
                return _nodes;
            }
            catch (Exception _exc)
            {
                this.HandleException("Error al guardar los cambios en la jerarquía", _exc);
                return null;
            }
        }
    }
    
    /// <summary>
    /// This is the body of save-hierarchy, marked for Newtonsoft.Json object serialization, with
    /// changed and deleted nodes in separate lists.
    /// </summary>
    [JsonObject()]
    public class HierarchyChanges<TNode> where TNode : HierarchyInfo<TNode>
    {
        public System.Collections.Generic.List<TNode> Nodes { get; set; }
        public System.Collections.Generic.List<TNode> DeletedNodes { get; set; }
    }
}
