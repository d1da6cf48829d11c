using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto CajeroInfo
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CajeroInfo : CatalogInfo
    {

        /// <summary>
        /// All three ids start at zero. Nothing here links IdEmpleado, IdUsuario and IdCuenta to
        /// each other.
        /// </summary>
        public CajeroInfo()
        {
            
        }

        #region  Propiedades
        #region IdEmpleado
        /// <summary>
        /// Id del Empleado
        /// </summary>
        public int IdEmpleado { get; set; }
        #endregion IdEmpleado

        #region IdUsuario

        /// <summary>
        /// Id del usuario(Referencia:Security.Usuario)
        /// </summary>
        public int IdUsuario { get; set; }
        #endregion IdUsuario

        #region IdCuenta

        /// <summary>
        /// Id de la cuenta contable
        /// </summary>
        public int IdCuenta { get; set; }
        #endregion
        #endregion
    }
}
