/*
 * Sort order for search results: ascending or descending.
 */
namespace Miratix.Kernel.Search
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
