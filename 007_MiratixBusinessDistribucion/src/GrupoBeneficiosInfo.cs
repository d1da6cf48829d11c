/*
 * Holds a catalog record that Json.NET serializes with every public member included, with Nombre
 * and Descripcion both starting empty. Its only constructor takes a Guid.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class GrupoBeneficiosInfo : CatalogInfo 
    {

        #region Constructors

        public GrupoBeneficiosInfo(Guid sessionID) { 
            Nombre = string.Empty;
            Descripcion = string.Empty;
        }
        #endregion

        #region Properties
        public string Nombre { get; set; }
        public string Descripcion { get; set; }

        #endregion Properties
    }
}
