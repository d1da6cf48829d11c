/*
 * Carries search output: a total row count, the returned rows as a DataTable and filter groups,
 * which the constructor initializes to an empty list.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Miratix.Kernel.Search
{
    [JsonObject(MemberSerialization.OptOut)]
    public class SearchResult 
    {
        public int TotalRows { get; set; }
        public DataTable Rows { get; set; }

        public List<FilterGroup> FilterGroups { get; set; }
        
        public SearchResult() : base()
        {
            FilterGroups = new List<FilterGroup>(); 
        }


    }
}
