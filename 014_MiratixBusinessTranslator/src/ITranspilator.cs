/*
 * Declares a single operation that runs a transpilation from a TranspilerInfo.
 */
namespace Miratix.Business.Translator
{
    public interface ITranspilator
    {
        void Transpiler(TranspilerInfo transpiler);
    }
}
