/*
 * Describes a search as conditions, a sort order, paging settings and a row cap. The constructor
 * starts with empty collections, paging on at page 0 and MaxRows 0, while PageSize stays 0 until
 * set. OptOut serialization includes every public property.
 */
using Newtonsoft.Json;

namespace Miratix.Kernel.Search
{
    [JsonObject(MemberSerialization.OptOut)]
    public class SearchRequest
    {
        public SearchConditionCollection Conditions { get; set; }
        public SortOrderCollection Order { get; set; }
        public bool Paged { get; set; }
        public int PageSize { get; set; }
        public int PageIndex { get; set; }

        // Para limitar una consulta a N cantidad de registros.
        public int MaxRows { get; set; }
        
        public SearchRequest() : base()
        {
            Conditions = new SearchConditionCollection();
            Order = new SortOrderCollection();
            PageIndex = 0;
            Paged = true;
            MaxRows = 0;
        }
    }
}
