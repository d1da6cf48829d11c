/*
 * Wraps a list of ImpuestoInfo, created empty by the constructor; Cantidad returns the list's
 * current count.
 */
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad.AMECE
{
    public class ImpuestoCollection
    {
        public List<ImpuestoInfo> Impuestos;

        public int Cantidad
        {
            get { return this.Impuestos.Count; }
        }

        public ImpuestoCollection()
        {
            this.Impuestos = new List<ImpuestoInfo>();
        }
    }

}
