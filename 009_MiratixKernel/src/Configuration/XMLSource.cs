namespace Miratix.Kernel.Configuration
{
    /// <summary>
    /// Representa un archvio XML como origen de configuraciones para una aplicación.
    /// </summary>
    public abstract class XMLSource : ConfigurationSource
    {
    }
}
