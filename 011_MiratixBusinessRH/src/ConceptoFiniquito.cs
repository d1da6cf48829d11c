/*
 * Definition of a settlement concept: its text, classification id, display Orden and Observable
 * string, flags for which amounts (quantity, total, taxed, exempt) are entered by hand, and its
 * attached processes.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ConceptoFiniquito
    {
        public int IdConceptoFiniquito
        {
            get; set;
        }
        public string Concepto
        { get; set; }
        public int IdClasificacionConcepto
        {
            get; set;
        }
        public bool CantidadManual
        {
            get; set;
        }
        public bool TotalManual
        {
            get; set;
        }
        public bool GravadoManual
        {
            get; set;
        }
        public bool ExentoManual
        {
            get; set;
        }
        public int Orden
        {
            get; set;
        }
        public string Observable
        {
            get; set;
        }

        public List<FiniquitoProceso> Procesos
        {
            get;set;
        }


        /// <summary>
        /// Strings start empty and Procesos starts as an empty list, so processes can be added
        /// without a null check.
        /// </summary>
        public ConceptoFiniquito()
        {
            Concepto = string.Empty;
            Observable = string.Empty;
            Procesos = new List<FiniquitoProceso>();
        }
    }
}
