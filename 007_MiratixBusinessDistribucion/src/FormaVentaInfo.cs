/*
 * A [Serializable] hierarchy node typed on itself that holds a counting-type id and a list of
 * payment-type entries. The constructor creates that list empty, so entries can be appended right
 * away.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion
{
    [Serializable]
    public class FormaVentaInfo : HierarchyInfo<FormaVentaInfo>
    {
        #region Constructors
        public FormaVentaInfo()
        {
            TiposPagos = new List<TiposPagoItem>();
        }
        #endregion

        #region Propiedades

        public int IdTipoConteo { get; set; }
        public List<TiposPagoItem> TiposPagos { get; set; }
        #endregion Propiedades

        #region Clases
        /// <summary>
        /// Nested trackable entry that keeps both IdTipoPago and the TipoPago object. Nothing here
        /// fills the object from the id, so it stays null until code assigns it.
        /// </summary>
        public class TiposPagoItem : TrackableItem
        {
            public int ID { get; set; }
            public int IdTipoPago { get; set; }
            public TipoPagoInfo TipoPago { get; set; }
        }
        #endregion
    }
}
