/*
 * Header of a restructuring together with its detail rows. It is serialized opt-out, so every
 * public member is included. ReestructuraInsert fills ID from the insert procedure, while the
 * readers, the detail lookups and the sync procedure use IdReestructura.
 */
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace FensaLin.Custom.Distribucion
{
    /// <summary>
    /// Repesenta la información de la tabla Dist_Reestrucutuas_Tit
    /// </summary>
    [JsonObjectAttribute(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class ReestructuraDistributionInfo
    {
        public int ID { get; set; }
        public int IdReestructura { get; set; }
        public string Nombre { get; set; }
        public string Destino { get; set; }
        /// <summary>
        /// The job calls the sync procedure only for E, Q or B. The default of B is one of those,
        /// so a new header qualifies unless its status is changed.
        /// </summary>
        public Char Estatus { get; set; }
        public int UserCreate { get; set; }
        public int UserUpdate { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime LastUpdate { get; set; }
        public string PCUpdate { get; set; }

        public List<ReestructuraDistribucionDetail> ReestructuraDetalle { get; set; }

        /// <summary>
        /// PCUpdate is not set here, so it starts as null.
        /// </summary>
        public ReestructuraDistributionInfo()
        {
            this.ID = 0;
            this.IdReestructura = 0;
            this.Nombre = String.Empty;
            this.Destino = String.Empty;
            this.Estatus = Convert.ToChar("B");
            this.UserCreate = 0;
            this.UserUpdate = 0;
            this.CreateDate = new DateTime(1900, 1, 1);
            this.LastUpdate = new DateTime(1900, 1, 1);

            // Starts as an empty list, so callers can iterate or FindAll on a new header without a
            // null check.
            this.ReestructuraDetalle = new List<ReestructuraDistribucionDetail>();
        }
    }
}
