/*
 * Holds a catalog record that Json.NET serializes with every public member included, with a Nombre
 * defaulted to empty and an IdCuenta. Its only constructor takes a Guid.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
   [JsonObject(MemberSerialization.OptOut)]
    public class GamaInfo : CatalogInfo 
    {
        #region Constructors

        public GamaInfo(Guid sessionID) { 
            Nombre =string.Empty;           
        }
        #endregion

        #region Propiedades
        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        #endregion Propiedades        
    }
}
