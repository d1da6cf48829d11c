using System;
using Newtonsoft.Json;
using Miratix.Kernel.Serialization;

namespace Miratix.Kernel.Search
{
    /// <summary>
    /// Campo de ordenamiento de una búsqueda
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(SortOrderConverter))]
    public class SortOrder
    {
        /// <summary>
        /// Nombre del campo
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// Dirección que tendrá el ordenamiento
        /// </summary>
        public SortDirection Direction { get; set; }

        /// <summary>
        /// Retorna la definición correspondiente AL SortOrder y sus propiedades
        /// </summary>
        public override string ToString()
        {
            // The brackets let field names with spaces work in both SQL ORDER BY and
            // DataView.Sort, as in "[Fecha Pedido] DESC".
            return "[" + Field + "] " + GetDirection();
        }

        /// <summary>
        /// Retorna la dirección del ordenamiento
        /// </summary>
        public string GetDirection()
        {
            if (Direction == SortDirection.Ascending)
                return "ASC";

            if (Direction == SortDirection.Descending)
                return "DESC";

            // Any other Direction value falls back to ascending.
            return "ASC";
        }

        /// <summary>
        /// Asigna la dirección del ordenamiento
        /// </summary>
        internal void SetDirection(string direction)
        {
            // Trim and ToUpper accept forms like " desc ". Unrecognised text leaves Direction
            // unchanged, and null throws.
            switch (direction.Trim().ToUpper())
            {
                case "ASC":
                    Direction = SortDirection.Ascending;
                    break;
                case "DESC":
                    Direction = SortDirection.Descending;
                    break;
            }
        }
    }
}
