/*
 * Plain holder for a document's type, Guid, last update, Uri and RutaFisica. Without a
 * constructor, its strings start null and GDocumento starts as Guid.Empty.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    public class Documento
    {
        #region Propiedades
        public Int32 IdTipoDocumento { get; set; }
        public String DocumentoTipo { get; set; }
        public System.Guid GDocumento { get; set; }
        public DateTime LastUpdate { get; set; }
        public String Uri { get; set; }
        public String RutaFisica { get; set; }
        #endregion
    }
}
