/*
 * Branch sales settings: base currency, default price list and discount group, region, sales zone,
 * account and the security layer's branch record.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Ventas
{
     [JsonObject(MemberSerialization.OptOut)]
    public class SucursalInfo : CatalogInfo
    {
        public SucursalInfo()
        {
            SucursalBase = new Miratix.Kernel.Security.SucursalInfo();
        }
       
        
        public int IdDivisaBase { get; set; }
        public int IdListaPrecioDefault { get; set; }
        public int IdGrupoDescuentoDefault { get; set; }
        public int IdRegion { get; set; }
        public int IdZonaVenta { get; set; }
        public int IdCuenta { get; set; }
        

        /// <summary>
        /// Fully qualified because this class shares the name SucursalInfo.
        /// </summary>
        public Miratix.Kernel.Security.SucursalInfo SucursalBase { get; set; }
    }
}
