using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
	/// <summary>
	/// Encapsula las propiedades básicas de un SerieFiscalInfo
	/// </summary>
	[Serializable()]
	public class SerieFiscalInfo : CatalogInfo
	{
		/// <summary>
		/// Inicializa una nueva instancia de la clase SerieFiscalInfo.
		/// </summary>
		public SerieFiscalInfo()
		{}
        public int IdCFDCertificado { get; set; }
        /// <summary>
        /// The setter is internal, so code outside this assembly can only read the last folio.
        /// GetDetail fills it.
        /// </summary>
        public long UltimoFolio { get; internal set; }
	}
}
