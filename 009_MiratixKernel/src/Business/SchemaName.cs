namespace Miratix.Kernel.Business
{
    /// <summary>
    /// Nombres de los esquemas de base de datos de los módulos
    /// </summary>
    public static class SchemaName
    {
        public const string Distribution = "Distribution";
    }
}
