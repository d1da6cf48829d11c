using System;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Defines a plain-object that represents a <see cref="TipoEventoInfo"/> instances.
    /// </summary>
    /// <remarks>This class is a versión del patrón diseńo Transfer Object (Value Object) con el propósito de manejar
    /// de forma más fácil la informacion de las tablas de la base de datos y de regreso..</remarks>
    [Serializable]
    public class TipoEventoInfo : CatalogInfo
    {

        public string Nombre { get; set; }
        public int IdTipoIncidencia { get; set; }


        public TipoEventoInfo()
        {
                // Only Nombre starts out non-null; IdTipoIncidencia defaults to 0.
                Nombre = string.Empty;
        }

    }
}
