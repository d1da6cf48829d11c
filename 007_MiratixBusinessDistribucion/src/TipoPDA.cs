namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Supported handheld device types; Ninguna is the default zero value.
    /// </summary>
    public enum TipoPDA
    {
        Ninguna,
        WorkAbout,
        WorkAboutPro,
        AndroidDevice,
        // La aplicación propia (controlador load-catalogs): lee los catálogos como el dispositivo Android
        Miratix
    }
}
