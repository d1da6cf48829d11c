namespace Miratix.Business.RH
{
    /// <summary>
    /// Agrupa los valores absolutos de tipo de conexion
    /// </summary>
    public enum DeviceTypeConnection
    {
        /// <summary>
        /// Ethernet IP
        /// </summary>
        IP = 1,

        /// <summary>
        /// Puerto serie RC
        /// </summary>
        Serial = 2,

        /// <summary>
        /// Componente USB
        /// </summary>
        USB = 3
    }
}
