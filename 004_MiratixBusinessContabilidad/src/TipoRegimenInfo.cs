/*
 * Catalog record whose Nombre, Descripcion and CodigoFiscal start as empty strings rather than
 * null, with an IdCuenta account id beside them.
 */
using System;

using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{

    [JsonObject(MemberSerialization.OptOut)]
    public class TipoRegimenInfo : CatalogInfo
    {
        public TipoRegimenInfo()
        {
            Nombre = String.Empty;
            Descripcion = String.Empty;
            CodigoFiscal = String.Empty;
        }

        public string Nombre { get; set; }

        public string Descripcion { get; set; }

        public string CodigoFiscal { get; set; }

        public int IdCuenta { get; set; }
    }
}
