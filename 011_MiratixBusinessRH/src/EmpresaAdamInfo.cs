/*
 * Holds an EmpresaAdam record's name, connection string and bank number. Under OptOut, Json.NET
 * serializes every public member unless it is marked to be ignored.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EmpresaAdamInfo : CatalogInfo
    {
        public EmpresaAdamInfo()
        : base()
        {
            this.Nombre = String.Empty;
            this.CadenaConexion = String.Empty;
        }

        public String Nombre { get; set; }
        public String CadenaConexion { get; set; }
        public Int32 Banco { get; set; }
    }
}
