/*
 * Catalog record with Nombre, Descripcion and CodigoFiscal, all starting empty rather than null,
 * and an IdCuenta account id; several sibling catalog classes share this shape.
 */
using System;

using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class JornadaInfo : CatalogInfo
    {
        public JornadaInfo()
        {
            this.Nombre = String.Empty;
            this.Descripcion = String.Empty;
            this.CodigoFiscal = String.Empty;
        }

        public string Nombre { get; set; }

        public string Descripcion { get; set; }

        public string CodigoFiscal { get; set; }

        public int IdCuenta { get; set; }
    }
}
