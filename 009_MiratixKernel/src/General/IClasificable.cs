/*
 * Marks a type that carries a list of classification values.
 */
using System.Collections.Generic;
namespace Miratix.Kernel.General
{
    public interface IClasificable
    {
        List<ClasificacionValor> Clasificaciones { get; set; }
    }

}
