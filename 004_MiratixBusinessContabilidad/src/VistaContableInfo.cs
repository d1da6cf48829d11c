using System;
using System.Collections.Generic;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Business.Security;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// An accounting view maps a document type and a journal origin to an object, through the names
    /// stored in Schema, Objeto, IdObjeto and Referencia.
    /// </summary>
    public class VistaContableInfo : CatalogInfo
    {

        #region Constructors

        /// <summary>
        /// Strings start empty and the lists start empty, so a new view can be saved or walked
        /// without null checks.
        /// </summary>
        public VistaContableInfo()
        {

            this.Nombre = string.Empty;
            this.Schema = string.Empty;
            this.Objeto = string.Empty;
            this.IdObjeto = string.Empty;
            this.Referencia = string.Empty;
            // Update walks these lists. Each item's State decides whether it is deleted, written
            // or left alone.
            this.Entidades = new List<EntidadItem>();
            this.Importes = new List<ImporteItem>();
        }

        #endregion

        /// <summary>
        /// Obtiene o establece el Nombre de la Vista Contable.
        /// </summary>
        public string Nombre { get; set; }

        /// <summary>
        /// Obtiene o establece el Schema de la Vista Contable.
        /// </summary>
        public string Schema { get; set; }

        /// <summary>
        /// Obtiene o establece el Objeto de la Vista Contable.
        /// </summary>
        public string Objeto { get; set; }

        /// <summary>
        /// Obtiene o establece el Id del Objeto de la Vista Contable.
        /// </summary>
        public string IdObjeto { get; set; }

        /// <summary>
        /// Obtiene o establece la Referencia del Objeto de la Vista Contable.
        /// </summary>
        public string Referencia { get; set; }

        /// <summary>
        /// Obtiene o establece la Polizas Origen de la Vista Contable.
        /// </summary>
        public int IdPolizaOrigen { get; set; }
        
        /// <summary>
        /// Obtiene o establece el IdDocumentoTipo de la Vista Contable.
        /// </summary>
        public int IdDocumentoTipo { get; set; }

        /// <summary>
        /// Obtiene o establece las Entidades de la Vista Contable.
        /// </summary>
        public List<EntidadItem> Entidades { get; set; }

        /// <summary>
        /// Obtiene o establece los Importes de la Vista Contable.
        /// </summary>
        public List<ImporteItem> Importes { get; set; }
    }

    /// <summary>
    /// Entity line of a view: a catalog, its key and the field to read. Its State and ID drive how
    /// Update persists it.
    /// </summary>
    public class EntidadItem : TrackableItem
    {
        /// <summary>
        /// Holds the session the item was created for.
        /// </summary>
        protected internal Guid SessionID;
        /// <summary>
        /// Descripcion del Catalogo
        /// </summary>
        public string Descripcion { get; set; }
        /// <summary>
        /// Nombre del Catalogo
        /// </summary>
        public string Catalogo { get; set; }
        /// <summary>
        /// Nombre de Llave del Catalogo.
        /// </summary>
        public string Llave { get; set; }
        /// <summary>
        /// Nobre del Campo del Catalogo
        /// </summary>
        public string NombreCampo { get; set; }

        /// <summary>
        /// No parameterless constructor is declared, so a new item always takes a session id.
        /// </summary>
        public EntidadItem(Guid sessionID)
        {
            SessionID = sessionID;
        }
    }

    /// <summary>
    /// Amount line of a view. It is persisted through the same State and ID rules as EntidadItem.
    /// </summary>
    public class ImporteItem : TrackableItem
    {
        protected internal Guid SessionID;
        /// <summary>
        /// Nombre del Importe de la Vista Contable
        /// </summary>
        public string Nombre { get; set; }

        /// <summary>
        /// Takes the session id, as EntidadItem does.
        /// </summary>
        public ImporteItem(Guid sessionID)
        {
            SessionID = sessionID;
        }
    }
}
