/*
 * Adds IdCajaPredeterminada and an account id to a Miratix.Kernel.Security.SucursalInfo held in
 * SucursalBase, serialized through its public properties.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    [JsonObject(MemberSerialization.OptOut)]
    public class SucursalInfo : CatalogInfo
    {
        #region Properties

       
        public int IdCajaPredeterminada
        {
            get;
            set;
        }

        public int IdCuenta
        {
            get;
            set;
        }

        public Miratix.Kernel.Security.SucursalInfo SucursalBase
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public SucursalInfo()
        {
            // The full name is needed since this class shares the name; SucursalBase starts as a
            // new object, so it is not null after construction.
            SucursalBase = new Miratix.Kernel.Security.SucursalInfo();
        }

        #endregion
    }
}
