/*
 * Carries one accounting document: its type ID, the schema, object and object ID it points to, a
 * reference, and lists of entity and amount details. The constructor sets every string to empty
 * and every list to a new empty list. Documento exposes the type details, which the service fills
 * through the internal _Documento field.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Miratix.Kernel.Business;
using Miratix.Kernel.Serialization;

namespace Miratix.Business.Contabilidad
{
    public class DocumentoContableInfo : CatalogInfo
    {
        public DocumentoContableInfo()
        {
            Schema = string.Empty;
            Objeto = string.Empty;
            IdObjeto = string.Empty;
            Referencia = string.Empty;
            Entidades = new List<EntidadItem>();
            Importes = new List<ImporteItem>();
            _Documento = new DocumentTypeInfo();
        }
        internal DocumentTypeInfo _Documento;

        
        public DocumentTypeInfo Documento
        {
            get { return _Documento; }
        }
        public int IdDocumentoTipo { get; set; }
        public string Schema { get; set; }
        public string Objeto { get; set; }
        public string IdObjeto { get; set; }
        public string Referencia { get; set; }

        public List<EntidadItem> Entidades { get; set; }
        public List<ImporteItem> Importes { get; set; }
    }
}
