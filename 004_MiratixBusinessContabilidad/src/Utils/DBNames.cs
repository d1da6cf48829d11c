namespace Miratix.Utils.Constants
{
    /// <summary>
    /// Nombres de los esquemas de la base de datos usados por los servicios (alias AZUC/AZU en sus llamadores).
    /// </summary>
    public static class DBNames
    {
        public const string Accounting = "Accounting";
    }
}
