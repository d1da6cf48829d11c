using zkemkeeper;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Agrupa los valores absolutos de los tipos de usuario de los dispositivos biometricos(TimeWatch: ZK_Api) 
    /// </summary>
    public enum UserTypeDevice
    {
        /// <summary>
        /// U_NORMAL
        /// </summary>
        Normal,

        /// <summary>
        /// U_ENROLLER 
        /// </summary>
        Grabador,

        /// <summary>
        /// U_MANAGER
        /// </summary>
        Administrador,

        /// <summary>
        /// U_SUPERVISOR
        /// </summary>
        Supervisor
    }
}
