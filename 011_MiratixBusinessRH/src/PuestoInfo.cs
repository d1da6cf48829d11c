/*
 * Serializable hierarchy node that adds IdDepartamento, IdCuenta and IdRiesgoPuesto to the
 * inherited hierarchy data.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.RH
{
    [Serializable]
    public class PuestoInfo : HierarchyInfo<PuestoInfo>
    {

        public int IdDepartamento { get; set; }

        public int IdCuenta { get; set; }
        public int IdRiesgoPuesto { get; set; }



    }
}
