/*
 * Location node in a HierarchyInfo tree, adding location type, warehouse, printer and account ids;
 * marked [Serializable].
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Inventario
{
    [Serializable()]
    public class UbicacionInfo : HierarchyInfo<UbicacionInfo>
    {
        public int IdTipoUbicacion { get; set; }
        public int IdAlmacen { get; set; }
        public int IdImpresora { get; set; }
        public int IdCuenta { get; set; }
    }
}
