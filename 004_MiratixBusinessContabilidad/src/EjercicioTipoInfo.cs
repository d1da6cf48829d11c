/*
 * Catalog record with a Nombre that starts empty rather than null and an IdCuenta account id;
 * Json.NET serializes every public member.
 */
using System;

using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EjercicioTipoInfo : CatalogInfo
    {
        public EjercicioTipoInfo()
        {
            Nombre = String.Empty;
        }

        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
    }
}
