/*
 * Describes a seller as catalog data linked to an employee, serialized with Newtonsoft.Json.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Ventas
{
    [JsonObject(MemberSerialization.OptOut)]
    public class VendedorInfo : CatalogInfo
    {
        public VendedorInfo() {
            // Starts with an empty employee so Empleado is not null after construction.
            this.Empleado = new EmpleadoInfo();
        }

        public int IdEmpleado { get; set; }

        public int IdCuenta { get; set; }
        
        /// <summary>
        /// Lets Newtonsoft.Json assign this property during deserialization despite its internal
        /// setter.
        /// </summary>
        [JsonProperty]
        public EmpleadoInfo Empleado { get; internal set; }
    }
}
