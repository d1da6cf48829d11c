/*
 * One line of a distribution map, tied to its parent by IdMapaDistribucion and placed by Orden. It
 * holds account, segment and reference ids together with Code* texts and an optional scheme. All
 * strings start empty, but Esquema stays null until it is assigned.
 */
using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class MapaDistribucionDetail
    { 
        public int IdMapaDistribucionDet { get; set; } 
        public int IdMapaDistribucion { get; set; }
        public string Origen { get; set; }
        public string Afectador { get; set; }
        public string Concepto { get; set; }  
        public int Orden { get; set; }   
        /// <summary>
        /// Negativo is a stored flag; nothing in this class applies it to an amount.
        /// </summary>
        public bool Negativo { get; set; }  
        public int IdCuenta { get; set; }  
        public int IdSegmentoNegocio { get; set; }  
        public string Referencia { get; set; }  
        public string IdReferencia { get; set; }  
        public string EntidadContable { get; set; }  
        public string CodeConcepto { get; set; }  
        public string CodeCuenta { get; set; }  
        public string CodeSegmento { get; set; }  
        public string CodeReferencia { get; set; }  
        public string CodeIdReferencia { get; set; }  
        public string CodeImporte { get; set; }
        public string CodeFiltro { get; set; }
        public int IdEsquema { get; set; }
        /// <summary>
        /// Unlike EsquemaInfo, whose nested objects are created up front, the constructor does not
        /// create this reference, so readers must allow for null. IdEsquema is kept separately and
        /// is not synced with it.
        /// </summary>
        public EsquemaInfo Esquema { get; set; }

        public MapaDistribucionDetail()
        {
            Origen = string.Empty;
            Afectador = string.Empty;
            Concepto = string.Empty;
            Referencia = string.Empty;
            IdReferencia = string.Empty;
            EntidadContable = string.Empty;
            CodeConcepto = string.Empty;
            CodeCuenta = string.Empty;
            CodeSegmento = string.Empty;
            CodeReferencia = string.Empty;
            CodeIdReferencia = string.Empty;
            CodeImporte = string.Empty;
            CodeFiltro = string.Empty;
        }
    }
}
