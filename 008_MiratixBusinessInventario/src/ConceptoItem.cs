/*
 * Flat concept row implementing ICatalogItem with id, code, name, type, status text and active
 * flag; nothing sets defaults, so its strings start null.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Kernel.Search;
using System.Data.SqlClient;

namespace Miratix.Business.Inventario
{
    public class ConceptoItem : ICatalogItem
    {
        #region Properties
        public bool Activo { get; set; }
        public string Codigo { get; set; }
        public string Estatus { get; set; }
        public int ID { get; set; }
        public string Nombre { get; set; }
        public string Tipo { get; set; }

        #endregion
    }
}
