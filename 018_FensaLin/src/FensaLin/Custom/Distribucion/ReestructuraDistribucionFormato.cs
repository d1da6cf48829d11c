/*
 * Request for EncolarTranspiler. File's bytes and fecha are copied into the transpiler's
 * FileContent and Fecha input parameters before the transpiler runs. OptOut serializes every
 * public member.
 */
using Miratix.Business.Translator;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using Miratix.Data;
using Miratix.Kernel.Security;
using Miratix.Kernel.Search;

namespace FensaLin.Custom.Distribucion
{
    [JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class ReestructuraDistribucionFormato
    {
        public int IdTranspiler { get; set; }
        public TranspilerInfo Transpiler { get; set; }
        public Miratix.Kernel.Business.FileInfo File { get; set; }
        public DateTime fecha { get; set; }
    }
}
