/*
 * Carries one withholding line: id, rate, amount, name and the Variable and Local flags; it has no
 * logic.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
	public class DocumentRetencion
	{
		public int IdRetencion {get;set;}
		public decimal Porcentaje {get;set;}
		public decimal Importe {get;set;}
		public String Retencion { get; set; }
		public bool Variable {get;set;}
		public bool Local { get; set; }
		public DocumentRetencion()
		{
		}
	}
}
