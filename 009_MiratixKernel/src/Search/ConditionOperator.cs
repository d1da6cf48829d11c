/*
 * Search comparison operators with explicit values zero to eight, so reordering the members keeps
 * stored numbers stable.
 */
using Newtonsoft.Json;
using Miratix.Kernel.Serialization;
using Newtonsoft.Json.Linq;
namespace Miratix.Kernel.Search
{
    public enum ConditionOperator
    {
        Igual = 0,
        Mayor = 1,
        MayorIgual = 2,
        Menor = 3,
        MenorIgual = 4,
        Diferente = 5,
        Contenga = 6,
        InicieCon = 7,
        TermineCon = 8
    }
}
