using System;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Defines a plain-object that represents a <see cref="TipoIncidenciaInfo"/> instances.
    /// </summary>
    /// <remarks>This class is a versión del patrón diseńo Transfer Object (Value Object) con el propósito de manejar
    /// de forma más fácil la informacion de las tablas de la base de datos y de regreso..</remarks>
    [Serializable]
    public class TipoIncidenciaInfo : CatalogInfo
    {

        public string Nombre { get; set; }

        public TipoIncidenciaInfo()
        {
                // Nombre starts as an empty string rather than null.
                Nombre = string.Empty;
        }

    }
}
