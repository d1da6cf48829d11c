/*
 * Selectable list row for equipment. All of its members start at their default values, with
 * strings null and flags false.
 */
namespace Miratix.Business.Mantenimiento
{
    public class EquipoItem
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
