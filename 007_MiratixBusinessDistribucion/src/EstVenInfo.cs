/*
 * A [Serializable] hierarchy node typed on itself, adding an account id, a type id, two employee
 * ids and two route counts.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    [Serializable]
    public class EstVenInfo : HierarchyInfo<EstVenInfo>
    {
        public int IdCuenta { get; set; }
        public int IdTipoEstVen { get; set; }
        public int IdEmpleado { get; set; }
        public int IdEmpleadoAux { get; set; }
        public int CantRutasPrev { get; set; }
        public int CantRutasRep { get; set; }
    }
}
