/*
 * Node in a dotted path over a type, storing base assembly and type names, a property name and an
 * element type; HasChildren starts true.
 */
using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class MapElementInfo
    {
        public string BaseAssembly { get; set; }
        public string BaseTypeName { get; set; }
        public string BasePath { get; set; }
        public string Name { get; set; }
        public string Property { get; set; }
        public string Path
        {
            // Builds the dotted path. BasePath "" with Name "Emisor" gives "Emisor", and BasePath
            // "Factura" gives "Factura.Emisor". A null BasePath is not equal to empty and yields
            // ".Emisor".
            get
            {
                return BasePath == string.Empty ? Name : BasePath + "." + Name;
            }
        }
        public string TypeElement { get; set; }
        public bool HasChildren { get; set; }
        public MapElementInfo()
        {
            BaseAssembly = string.Empty;
            BaseTypeName = string.Empty;
            BasePath = string.Empty;
            Name = string.Empty;
            Property = string.Empty;
            TypeElement = string.Empty;
            HasChildren = true;
        }
    }

}
