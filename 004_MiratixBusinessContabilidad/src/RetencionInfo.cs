using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Encapsula las propiedades básicas de un EntityInfo
    /// </summary>
    public class RetencionInfo : CatalogInfo
    {
        /// <summary>
        /// Nombre and Abreviatura start empty, not null. TipoRetencion starts at 0, which is
        /// neither documented value 1 nor 2 until it is set.
        /// </summary>
        public RetencionInfo()
        {
            this.Nombre = string.Empty;
            this.Abreviatura = string.Empty;
        }

        public string Nombre { get; set; }
        public string Abreviatura { get; set; }
        public decimal Porcentaje { get; set; }

        /// <summary>
        /// 1-Retencion de IVA
        /// 2-Retencion del ISR
        /// </summary>
        public int TipoRetencion { get; set; }

        /// <summary>
        /// Variable 
        /// True - Solo retiene cuando factura a personas fisicas
        /// False - retiene siempre
        /// </summary>
        public bool Variable { get; set; }

        public bool Local { get; set; }
    }
}
