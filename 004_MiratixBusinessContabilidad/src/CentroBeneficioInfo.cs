/*
 * Holds one profit-center catalog record: four string fields on top of CatalogInfo, each set to an
 * empty string by the constructor so a freshly created record carries no null text.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Utils;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;

namespace Miratix.Business.Contabilidad
{
	public class CentroBeneficioInfo: CatalogInfo
	{
		#region Constructors
		
		public CentroBeneficioInfo()
		{
			Nombre = string.Empty;
			Abreviatura = string.Empty;
			Tipo = string.Empty;
            SerieBanxico = string.Empty;
		}
		#endregion

		#region Properties
		
		public string Nombre{get;set;}// Getter&Setter
		
		public string Abreviatura{get;set;}// Getter&Setter
		
		public string Tipo{get;set;}// Getter&Setter
        
        public string SerieBanxico{get;set;}// Getter&Setter
		#endregion
	}
}
