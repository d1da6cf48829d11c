/*
 * Catalog record with name, origin and class text, the ids of a document type and an assembly, and
 * matching EnsambladoInfo and DocumentTypeInfo objects. A new instance has empty strings and both
 * objects already created; their setters are internal, so other assemblies can only read them.
 */
using System;

using Newtonsoft.Json;
using Miratix.Kernel.Custom;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EsquemaInfo : CatalogInfo
    {

        public EsquemaInfo()
        {
            Nombre = String.Empty;
            Origen = String.Empty;
            Clase = String.Empty;
            Ensamblado = new EnsambladoInfo();
            DocumentType = new DocumentTypeInfo();
        }

        public string Nombre { get; set; }
        public string Origen { get; set; }
        public int IdTipoDocumento { get; set; }
        public int IdEnsamblado { get; set; }
        public string Clase { get; set; }

        public EnsambladoInfo Ensamblado { get; internal set; }

        public DocumentTypeInfo DocumentType { get; internal set; }
    }
}
