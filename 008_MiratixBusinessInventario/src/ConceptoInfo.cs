/*
 * Holds an inventory concept catalog record: name, type, tag, automatic flag, validity and
 * cancellation day counts, reservation and transport requirements, account id, a
 * consume-reservation flag and classification values.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using System.Collections.Generic;

namespace Miratix.Business.Inventario
{
    public class ConceptoInfo : CatalogInfo, IClasificable
    {
        #region Propiedades
        public string Nombre { get; set; }
        public string Tipo { get; set; }
        public bool Automatico { get; set; }
        public string Tag { get; set; }
        public int DiasVigencia { get; set; }
        public int DiasCancelacion { get; set; }
        public bool ReqApartado { get; set; }
        public bool ReqTransporte { get; set; }
        public int IdCuenta { get; set; }
        public bool ConsumirReserva { get; set; }
        public List<ClasificacionValor> Clasificaciones { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Only the three strings and the list get values here; day counts and IdCuenta start at 0
        /// and the other flags at false.
        /// </summary>
        public ConceptoInfo()
        {
            Nombre = string.Empty;
            Tipo = string.Empty;
            Tag = string.Empty;
            ConsumirReserva = false;
            Clasificaciones = new List<ClasificacionValor>();
        }
        #endregion
    }
}
