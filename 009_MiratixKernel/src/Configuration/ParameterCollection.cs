using System.Collections.Generic;

namespace Miratix.Kernel.Configuration
{
    /// <summary>
    /// Representa un conjunto de parámetros de configuración.
    /// </summary>
    public class ParameterCollection : List<Parameter>
    {
    }
}
