/*
 * Holds a Productos catalog record: loading and content data for an article, flags for
 * AplicaCambios, AplicaIntroduccion and AplicaBonificacion, the linked ArticuloInfo, and its
 * container list.
 */
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;
using Miratix.Business.Ventas;
using Miratix.Business.Inventario;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ProductosInfo : CatalogInfo
    {
        /// <summary>
        /// Articulo and Contenedores start non-null, so callers can read and append without null
        /// checks.
        /// </summary>
        public ProductosInfo()
        {
            this.Articulo = new ArticuloInfo();
            this.Contenedores = new List<ContenedorItem>();
        }

		public int IdArticulo { get; set; }
		public decimal EspacioUtilizado { get; set; }
		public int IdUnidadCarga { get; set; }
		public decimal Contenido { get; set; }
		public int IdUnidadContenido { get; set; }
		public bool AplicaCambios { get; set; }
		public bool AplicaIntroduccion { get; set; }
		public bool AplicaBonificacion { get; set; }

        public ArticuloInfo Articulo { get; internal set; }

        public List<ProductosInfo.ContenedorItem> Contenedores { get; set; }

        /// <summary>
        /// One container entry, tracked through TrackableItem, that links IdContenedor to a Piezas
        /// count.
        /// </summary>
        public class ContenedorItem : TrackableItem
        {
            public int ID { get; set; }
            public int IdContenedor { get; set; }
            public decimal Piezas { get; set; }
            public ContenedorInfo Contenedor { get; set; }
        }
    }
}
