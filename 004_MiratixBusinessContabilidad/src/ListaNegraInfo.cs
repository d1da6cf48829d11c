/*
 * Catalog record of an RFC, a taxpayer name and a Situacion text, all starting empty. The
 * constructor does not set FechaSys, so it stays DateTime.MinValue until it is assigned.
 */
using System;

using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ListaNegraInfo : CatalogInfo
    {
        public ListaNegraInfo()
        {
            RFC = String.Empty;
            NombreContribuyente = String.Empty;
            Situacion = String.Empty;
        }

        public DateTime FechaSys { get; set; }

        public string RFC { get; set; }

        public string NombreContribuyente { get; set; }


        public string Situacion { get; set; }
    }
}
