/*
 * Tree operations over HierarchyInfo nodes, scoped by company and parent id. SaveHierarchy takes
 * changed and deleted nodes separately and returns a list of nodes.
 */
using System.Collections.Generic;

namespace Miratix.Kernel.Business
{
    public interface IHierarchyService<TNode> where TNode : HierarchyInfo<TNode>
    {
        List<TNode> LoadChildren(int idCompany, int idParent);
        void MoveNode(int idNode, int idTargetParent, int order);
        List<TNode> SaveHierarchy(List<TNode> nodes, List<TNode> deletedNodes);
        List<TNode> LoadHierarchy(int idCompany, int idPadre);
    }
}
