/*
 * Holds a branch-style record that Json.NET serializes with every public member included. It has
 * unit, IdEstVen, inventory and account ids, float coordinates and an AreaDistribucion string, and
 * it wraps a security-side object of the same simple name. AreaDistribucion gets no default, so it
 * starts null.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class SucursalInfo : CatalogInfo
    {
        #region Constructors

        public SucursalInfo()
        {
            // Fully qualified because a bare SucursalInfo here would make the constructor build
            // itself recursively.
            SucursalBase = new Miratix.Kernel.Security.SucursalInfo();
        }
        #endregion

        #region Propiedades
        public int IdUnidadNegocio { get; set; }
        public int IdEstVen { get; set; }
        public int IdAreaInventario { get; set; }
        public float Latitud { get; set; }
        public float Longitud { get; set; }
        public string AreaDistribucion { get; set; }
        public int IdCuenta { get; set; }
        public Miratix.Kernel.Security.SucursalInfo SucursalBase { get; set; }
        #endregion Propiedades
    }
}
