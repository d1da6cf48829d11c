/*
 * Row pairing a classification group with one classification, by id and name, plus a Selected
 * flag; tracking comes from TrackableItem.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario
{
    public class ClasificacionesArticulosItem : TrackableItem
    {
        #region Properties

        public bool Selected { get; set; }
        public int IdGrupoClasificaciones { get; set; }
        public int IdClasificacion { get; set; }
        public string Grupo { get; set; }
        public string Clasificacion { get; set; }
        #endregion
    }
}
