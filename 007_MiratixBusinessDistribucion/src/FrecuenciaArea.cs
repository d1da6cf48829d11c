/*
 * Pairs an IdTranspiler with its TranspilerInfo and a FileInfo; it has no logic of its own.
 */
using Miratix.Business.Translator;
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    public class FrecuenciaArea
    {
        public int IdTranspiler { get; set; }

        public TranspilerInfo Transpiler { get; set; }

        public FileInfo File { get; set; }
    }
}
