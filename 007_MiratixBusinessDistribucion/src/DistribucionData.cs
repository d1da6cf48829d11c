namespace Miratix.Data
{
    /// <summary>
    /// Nombres de la base para Distribución: el esquema y el tipo de documento del conteo.
    /// </summary>
    public static class DistribucionData
    {
        public const string Schema = "Distribution";
        public const string DOCTYPE_CONTEO = "DISTRIBUTION_CONTEOS";
    }

    /// <summary>
    /// Columnas comunes de los documentos.
    /// </summary>
    public static class DbInfo
    {
        public enum Columns
        {
            FechaSys
        }
    }
}
