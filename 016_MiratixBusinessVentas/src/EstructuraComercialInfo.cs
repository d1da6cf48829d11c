/*
 * Node type for a commercial structure built on HierarchyInfo, adding only an account id.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Ventas
{
    [Serializable]
    public class EstructuraComercialInfo : HierarchyInfo<EstructuraComercialInfo>
    {
        public EstructuraComercialInfo() { }
        public int IdCuenta { get; set; }
    }
}
