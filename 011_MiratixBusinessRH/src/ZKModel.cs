namespace Miratix.Business.RH
{
    /// <summary>
    /// Agrupa los valores absolutos de los modelos de dispositivo biometricos(TimeWatch: ZKFinger) 
    /// </summary>
    public enum ZKModel
    {
        /// <summary>
        /// ZK500(MTD)
        /// </summary>
        ZK500 = 1,

        /// <summary>
        /// ZK500/TFT(MTD)
        /// </summary>
        ZK500_TFT = 2,

        /// <summary>
        /// ZK560
        /// </summary>
        ZK560 = 3
    }
}
