/*
 * Currency catalog entry that keeps its own decimal count, two by default, and uses it both to
 * round amounts and to write them as invariant-culture text. A failure in either step is rethrown
 * as a BusinessException naming the amount and the currency Code.
 */
using System;
using System.Globalization;

using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class DivisaInfo : CatalogInfo
    {
        public string Nombre { get; set; }
        public int Decimales { get; set; }
        public decimal PorcentajeVariacion { get; set; }

        public DivisaInfo() 
        {
            Nombre = string.Empty;
            Decimales = 2;
        }

        /// <summary>
        /// Rounds half away from zero, so with Decimales 2 the value 2.345 gives 2.35 and -2.345
        /// gives -2.35. A Decimales outside 0 to 28 makes decimal.Round throw, and that error is
        /// rethrown here.
        /// </summary>
        public decimal Redondear(decimal valor)
        {
            try
            {
                return decimal.Round(valor, Decimales, MidpointRounding.AwayFromZero);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al redondear el valor " + valor.ToString("c") + " de la divisa: " + Code, ex);
            }
        }
        
        /// <summary>
        /// Fixed-decimal text with no group separator. With Decimales 2 the mask is "##0.00", so
        /// 1234.5 gives "1234.50" and 0.5 gives "0.50", always with a point as the XML requires.
        /// </summary>
        public string Format(decimal valor)
        {
            try
            {
                string zeros = new string('0',Decimales);
                string mask = "##0." + zeros;
                return valor.ToString(mask, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al formatear el valor " + valor.ToString("c") + " de la divisa: " + Code, ex);
            }
        }
     
    }
}
