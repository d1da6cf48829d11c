/*
 * Data shapes for CentroRecepcion: a full catalog record with ids, a DomicilioInfo and contact
 * strings, and a slim row implementing ICatalogItem for lists.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Compras {
    [JsonObject(MemberSerialization.OptOut)]
    public class CentroRecepcionInfo : CatalogInfo {
        /// <summary>
        /// All string members and Domicilio start non-null; the int ids are left at 0.
        /// </summary>
        public CentroRecepcionInfo() {
            this.Nombre = string.Empty;
            this.Domicilio = new DomicilioInfo();
            this.Tel1 = string.Empty;
            this.Tel2 = string.Empty;
            this.Fax = string.Empty;
            this.Correo = string.Empty;
        }

        public string Nombre { get; set; }
        public int IdArea { get; set; }
        public int IdAlmacen { get; set; }
        public DomicilioInfo Domicilio { get; set; }
        public string Tel1 { get; set; }
        public string Tel2 { get; set; }
        public string Fax { get; set; }
        public string Correo { get; set; }
        public int IdCuenta { get; set; }
    }

    /// <summary>
    /// Carries only ID, Codigo, Nombre, Activo and Estatus, the same shape as
    /// CategoriasPresupuestalesItem.
    /// </summary>
    public class CentroRecepcionItem : ICatalogItem {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
