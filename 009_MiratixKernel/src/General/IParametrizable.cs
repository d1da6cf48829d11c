/*
 * Marks a type that carries a list of parameter values.
 */
using System.Collections.Generic;
namespace Miratix.Kernel.General
{
    public interface IParametrizable
    {
        List<ParametroValor> Parametros { get; set; }
    }
}
