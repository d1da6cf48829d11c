/*
 * Describes an application catalog entry with a name, a package and an operating-system id, plus
 * its versions, configuration links and policy links. The constructor sets both strings to empty
 * and creates all three lists, so a new instance can be iterated and serialized without null
 * checks.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// OptOut makes Json.NET write every public member unless a member is marked as ignored.
    /// </summary>
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class AplicacionInfo : CatalogInfo
    {
        #region Propiedades
        public string Nombre { get; set; }
        public string Package { get; set; }
        public int IdSistemaOperativo { get; set; }

        public List<VersionItem> Versiones { get; set; }
        public List<AplicacionConfiguracionItem> Configuraciones { get; set; }
        public List<AplicacionPoliticaItem> Politicas { get; set; }
        #endregion

        #region Constructor
        public AplicacionInfo()
        {
            Nombre = string.Empty;
            Package = string.Empty;
            Versiones = new List<VersionItem>();
            Configuraciones = new List<AplicacionConfiguracionItem>();
            Politicas = new List<AplicacionPoliticaItem>();
        }
        #endregion
    }
}
