using System.Collections.Generic;

namespace Miratix.Kernel.Search
{
    /// <summary>
    /// Colección de <see cref="SortOrder"/>
    /// </summary>
    public class SortOrderCollection : List<SortOrder>
    {
        /// <summary>
        /// Adiciona un nuevo <see cref="SortOrder"/> a la colección
        /// </summary>
        public SortOrder  Add(string field, SortDirection direction)
        {
            // Returns the new entry for further changes. Insertion order is the ORDER BY
            // precedence.
            var order = new SortOrder();
            order.Field = field;
            order.Direction = direction;
            Add(order);
            return order;
        }
        
    }
}
