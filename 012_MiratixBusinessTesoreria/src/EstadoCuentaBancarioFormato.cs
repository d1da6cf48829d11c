/*
 * Pairs a Transpiler and its IdTranspiler with a File and the IdCuentaBancaria it applies to;
 * Newtonsoft.Json writes all of these public members.
 */
using Miratix.Business.Translator;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EstadoCuentaBancarioFormato
    {
        public int IdTranspiler { get; set; }
        public TranspilerInfo Transpiler { get; set; }
        public FileInfo File { get; set; }
        public int IdCuentaBancaria { get; set; }

        public EstadoCuentaBancarioFormato()
        {
        }
    }
}
