/*
 * Catalog record with one company's digital store access: name, base URL, user, password and
 * company GUID. The strings start empty, and OptOut serialization writes every public property to
 * JSON.
 */
using Miratix.Kernel.Business;

namespace Lorlerel.Custom
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class DirectorioAlmacenDigitalInfo : CatalogInfo
    {
        public DirectorioAlmacenDigitalInfo()
        {
            Nombre = string.Empty;
            URL = string.Empty;
            Usuario = string.Empty;
            Contrasena = string.Empty;
            GuidEmpresa = string.Empty;
        }

        public string Nombre { get; set; }
        public string URL { get; set; }
        public string Usuario { get; set; }
        public string Contrasena { get; set; }
        public string GuidEmpresa { get; set; }
    }
}
