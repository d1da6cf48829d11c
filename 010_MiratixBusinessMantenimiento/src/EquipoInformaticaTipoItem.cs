/*
 * Selectable list row for EquipoInformatica types, with a lowercase activo flag and a Selected
 * flag. It implements no interface.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class EquipoInformaticaTipoItem
    {

        #region Propiedades
        public int Id { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool activo { get; set; }
        public string Estatus { get; set; }
        public bool Selected { get; set; }
        #endregion
    }
}
