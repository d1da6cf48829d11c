using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad
{
    // Repetición de IContabilizable (se compila la de IContabilizable.cs, que EntidadContable sí implementa)
#if false
    /// <summary>
    /// Contract for records that can be posted: an identity plus company and branch ids.
    /// </summary>
    public interface IContabilizable
    {
        /// <summary>
        /// Marked with the Identity attribute as the record's key.
        /// </summary>
        [Identity]
        int Identity { get; set; }

        int IdCompany { get; set; }

        int IdBranch { get; set; }
    }
#endif

    public class EntidadContable : CatalogInfo, IContabilizable
    {
        /// <summary>
        /// The Entity attribute links this id to the Cuenta service and info types.
        /// </summary>
        [Entity("Cuenta", typeof(CuentaService), typeof(CuentaInfo))]
        public int IdCuenta { get; set; }
    }

    public class EntidadHierarchy
    {
        public string Nombre { get; set; }

        public string Member { get; set; }

        public List<EntidadNode> Nodes { get; set; }
    }

    public class EntidadNode
    {
        public string Nombre { get; set; }

        public string Propiedad { get; set; }

        public string NamedPath { get; set; }

        public string MemberPath { get; set; }

        public bool IsIdentityReference { get; set; }

        public List<EntidadNode> Children { get; set; }

        /// <summary>
        /// Strings start empty and Children starts as an empty list, so a tree walk needs no null
        /// checks.
        /// </summary>
        public EntidadNode()
        {
            Nombre = string.Empty;
            Propiedad = string.Empty;
            NamedPath = string.Empty;
            MemberPath = string.Empty;
            Children = new List<EntidadNode>();
        }
    }
}
