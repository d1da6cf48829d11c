/*
 * Holds one line of a settlement sheet: the concept id and text, its classification, a quantity
 * and taxed, exempt and total amounts, plus IdCedulaFiniquito and IdParent keys. With OptOut
 * serialization, Json.NET writes every public property unless one is marked to be skipped.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;
using System;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CedulaConcepto
    {
        public int IdCedulaConcepto
        {
            get; set;
        }
        public int IdCedulaFiniquito
        {
            get; set;
        }
        public int IdConcepto
        {
            get; set;
        }
        public string Concepto
        { get; set; }
        public int IdClasificacionConcepto
        {
            get; set;
        }
        public decimal Cantidad
        {
            get; set;
        }
        public decimal ImporteGravado
        {
            get; set;
        }
        public decimal ImporteExento
        {
            get; set;
        }
        public decimal ImporteTotal
        {
            get; set;
        }
        public ClasificacionConcepto ClasificacionConcepto
        { get; set; }
        public int IdParent
        {
            get; set;
        }

        public ConceptoFiniquito ConceptoFiniquito
        {
            get; set;
        }

        /// <summary>
        /// Starts Concepto empty and creates both nested objects, so a new line has no null
        /// Concepto, ConceptoFiniquito or ClasificacionConcepto.
        /// </summary>
        public CedulaConcepto(Guid sessionID)
        {
            Concepto = string.Empty;
            ConceptoFiniquito = new ConceptoFiniquito();
            ClasificacionConcepto = new ClasificacionConcepto();
        }

    }
}
