/*
 * Holds a transpiler identifier, its transpiler object and a file, with no behavior.
 */
using Miratix.Business.Translator;
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
	public class CelulaArea
	{
		public int IdTranspiler { get; set; }

		public TranspilerInfo Transpiler { get; set; }

		public FileInfo File { get; set; }

		public CelulaArea()
		{
		}
	}
}
