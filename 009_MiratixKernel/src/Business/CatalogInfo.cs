using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Miratix.Kernel.Business
{
    /// <summary>
    /// Provides standard methods and properties for every catalog
    /// </summary>
    [JsonObject]
    public class CatalogInfo
    {
        /// <summary>
        /// Gets the object identity
        /// </summary>
        [JsonProperty]
        public int Identity { get; internal set; }

        /// <summary>
        /// A public code for the record
        /// </summary>
        [DataMember]
        public string Code { get; set; }

        /// <summary>
        /// Shows if the registry is active in the system
        /// </summary>
        [JsonProperty]
        public bool Active { get; internal set; }

        /// <summary>
        /// The ID of the branch in which the record was first created
        /// </summary>
        public int IdBranch { get; set; }

        /// <summary>
        /// The ID of the company in which the record was first created
        /// </summary>
        public int IdCompany { get; set; }

        /// <summary>
        /// The date and time in which the record was first saved
        /// </summary>
        [JsonProperty]
        public DateTime CreateDate { get; internal set; }

        /// <summary>
        /// The last date and time that the record was updated
        /// </summary>
        [JsonProperty]
        public DateTime LastUpdate { get; internal set; }

        /// <summary>
        /// Stores the computer in which the record was saved or updated
        /// </summary>
        [JsonProperty]
        public string PCUpdate { get; internal set; }

        /// <summary>
        /// Stores the ID of the user who created the record
        /// </summary>
        [JsonProperty]
        public int UserCreate { get; internal set; }

        /// <summary>
        /// Stores the ID of the last user who updated the record
        /// </summary>
        [JsonProperty]
        public int UserUpdate { get; internal set; }

        /// <summary>
        /// Stores the date in which the record was last activated
        /// </summary>
        [JsonProperty]
        public DateTime ActivateDate { get; internal set; }

        /// <summary>
        /// Stores the date in which the record was last deactivated
        /// </summary>
        [JsonProperty]
        public DateTime DeactivateDate { get; internal set; }

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        public CatalogInfo()
        {
            // New records start active; Active has an internal setter, so outside this assembly it
            // changes only through the service layer.
            this.Active = true;
            // PCUpdate and Code start as empty strings, so serialised output and comparisons never
            // meet null for them.
            this.PCUpdate = string.Empty;
            this.Code = string.Empty;
        }

        /// <summary>
        /// Gets the JSON string for the object
        /// </summary>
        /// <returns></returns>
        public string GetJSON()
        {
            // Properties with internal setters carry JsonProperty so serialisation writes them and
            // deserialisation can set them, keeping identity and audit fields through a round trip
            // through Create(sessionID, json).
            return JsonConvert.SerializeObject(this);
        }
    }
}
