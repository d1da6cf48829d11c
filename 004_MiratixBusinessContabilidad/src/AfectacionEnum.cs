/*
 * Two entry sides with explicit values 1 and 2, so the default value 0 names neither.
 */
namespace Miratix.Business.Contabilidad
{
    public enum AfectacionEnum
    {
        cargo = 1,
        abono = 2
    }
}
