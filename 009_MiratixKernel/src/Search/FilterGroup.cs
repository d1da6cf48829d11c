/*
 * Holds one filter group of a search result: an ID, a tag, a name and its row count.
 */
using Miratix.Kernel.Business;
using Miratix.Data;


namespace Miratix.Kernel.Search
{
    public class FilterGroup
    {
        public int ID { get; set; }
        public string Tag { get; set; }
        public string Name { get; set; }
        public long RowCount { get; set; }

        public FilterGroup() { }
    }



}
