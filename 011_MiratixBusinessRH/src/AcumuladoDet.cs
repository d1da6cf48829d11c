/*
 * Holds one detail line under an AcumuladoBajaTit: a key and concept text with its Percepciones,
 * Deducciones and Tiempo amounts.
 */
namespace Miratix.Business.RH
{
    public class AcumuladoDet
    {
        #region Atributos
        public string Clave { get; set; }
        public string Concepto { get; set; }
        public decimal Percepciones { get; set; }
        public decimal Deducciones { get; set; }
        public decimal Tiempo { get; set; }
        #endregion
    }
}
