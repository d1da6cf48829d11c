/*
 * Defines the department hierarchy node, which adds an account id to the inherited hierarchy
 * fields, and a flat catalog item for search results.
 */
using System;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    [Serializable]
    public class DepartamentoInfo : HierarchyInfo<DepartamentoInfo>
    {
        public Int32 IdCuenta { get; set; }
    }

    public class DepartamentoItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
