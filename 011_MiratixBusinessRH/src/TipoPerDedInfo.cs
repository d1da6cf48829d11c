using System;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.RH
{
	/// <summary>
	/// Defines a plain-object that represents a <see cref="TipoPerDedInfo"/> instances.
	/// </summary>
	/// <remarks>This class is a versión del patrón diseńo Transfer Object (Value Object) con el propósito de manejar
	/// de forma más fácil la informacion de las tablas de la base de datos y de regreso..</remarks>
    public class TipoPerDedInfo : CatalogInfo
    {

		public string Descripcion { get; set; }
		public int TipoTransaccion { get; set; }

        public TipoPerDedInfo() 
        {
			Descripcion = string.Empty;
			// New records start with transaction type 1 unless the caller sets another value.
			TipoTransaccion = 1;
        }

    }
}
