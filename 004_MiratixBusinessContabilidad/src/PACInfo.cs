/*
 * Catalog record for a PAC with Nombre, Clase and Ensamblado names, a Usuario and Password, seven
 * Url endpoint strings and an IdCuenta. The constructor sets every string to empty rather than
 * null, so a URL can be tested with a length check. Unlike most sibling catalog classes it has no
 * JsonObject attribute, which changes nothing for its public properties, since opt-out is
 * Json.NET's default.
 */
using System;

using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class PACInfo : CatalogInfo
    {
        public PACInfo()
        {
            Nombre = String.Empty;
            Clase = String.Empty;
            Ensamblado = String.Empty;

            Usuario = String.Empty;
            Password = String.Empty;

            UrlLogin = String.Empty;
            UrlTimbrado = String.Empty;
            UrlCancelacion = String.Empty;
            UrlConsultaRfc = String.Empty;

            UrlPeticionPendiente = String.Empty;
            UrlAceptacionRechazo = String.Empty;
            UrlConsultaRelacionado = string.Empty;
        }

        public string Nombre { get; set; }
        public string Clase { get; set; }
        public string Ensamblado { get; set; }
        public string Usuario { get; set; }
        public string Password { get; set; }
        public string UrlLogin { get; set; }
        public string UrlTimbrado { get; set; }
        public string UrlCancelacion { get; set; }
        public string UrlConsultaRfc { get; set; }
        public string UrlPeticionPendiente { get; set; }
        public string UrlAceptacionRechazo { get; set; }
        public string UrlConsultaRelacionado { get; set; }     
        public int IdCuenta { get; set; }
    }
}
