/*
 * Holds a container catalog record that Json.NET serializes with every public member included. It
 * has a name, a product id and the product object itself.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ContenedorInfo : CatalogInfo 
    {

        #region Constructors

        public ContenedorInfo() {
            Nombre = string.Empty;
            // Producto starts as an empty ProductosInfo rather than null. It is not derived from
            // IdProducto, which stays 0.
            Producto = new ProductosInfo();
        }
        #endregion

        #region Properties
        public string Nombre { get; set; }
        public int IdProducto { get; set; }
        public ProductosInfo Producto { get; set; } 

        #endregion Properties
    }
}
