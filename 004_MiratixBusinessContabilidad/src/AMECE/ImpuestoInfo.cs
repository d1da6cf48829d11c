/*
 * Plain data holder for one tax entry: a type, percentage, amount and category, none of them
 * validated.
 */
namespace Miratix.Business.Contabilidad.AMECE
{
    public class ImpuestoInfo
    {
        public string Tipo { get; set; }
        public decimal Porcentaje { get; set; }
        public decimal Importe { get; set; }   
        public string Cateogria { get; set; }   
    }    
}
