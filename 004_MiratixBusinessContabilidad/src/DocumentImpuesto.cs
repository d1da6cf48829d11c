/*
 * Carries one tax line: id, rate, amount, tax name, factor type and the Variable and Local flags,
 * with no logic of its own.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
	public class DocumentImpuesto 
	{
		public int IdImpuesto {get;set;}
		public decimal Porcentaje {get;set;}
		public decimal Importe {get;set;}
		public String Impuesto {get;set;}
		public String  TipoFactor {get;set;}
		public bool Variable {get;set;}
		public bool Local { get; set; }
        public DocumentImpuesto()
		{
		}
	}
}
