/*
 * Order line that carries descriptive fields next to the base line: item code and text, supplier,
 * receiving center, currency and unit of measure. It has no constructor of its own, so
 * UnidadMedida starts null.
 */
using Miratix.Business.Inventario;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    public class OrdenRequisicionDetail : OrdenDetail
    {
        public string     Codigo           { get; set; }
        public string     ArticuloServicio { get; set; }
        public int        IdProveedor      { get; set; }
        public string     Proveedor        { get; set; }
        public int        IdCentroRecepcion{ get; set; }
        public string     CentroRecepcion  { get; set; }
        public int        IdDivisa         { get; set; }
        public UnidadMedidaInfo UnidadMedida { get; set; }

    }
}
