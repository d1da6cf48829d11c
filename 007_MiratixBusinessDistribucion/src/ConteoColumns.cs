namespace Miratix.Business.Distribucion
{
    public partial class ConteoInfo
    {
        /// <summary>
        /// Columnas del encabezado del conteo (Distribution.Conteos), con el nombre de sus parámetros.
        /// </summary>
        public enum Columns
        {
            IdConteo,
            IdRutaReparto,
            Cantidad,
            Conteo,
            Faltante,
            Contenedor,
            ContenedorConteo,
            ContenedorFaltante,
            IdVenta,
            FechaVenta,
            FechaAfectacion
        }
    }

    public partial class ConteoDetail
    {
        /// <summary>
        /// Columnas de las partidas del conteo (Distribution.ConteosDet), con el nombre de sus parámetros.
        /// </summary>
        public enum Columns
        {
            ID,
            IdTipoConteo,
            IdProducto,
            Cantidad,
            Conteo,
            Faltante
        }
    }
}
