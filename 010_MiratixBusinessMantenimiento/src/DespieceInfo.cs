/*
 * Node in a hierarchy of DespieceInfo built on HierarchyInfo. Each node ties IdEquipoGrupo to
 * IdRefaccion and has a Descripcion that starts empty.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    [Serializable]
    public class DespieceInfo : HierarchyInfo<DespieceInfo>
    {
        #region Propiedades
        public int IdEquipoGrupo { get; set; }
        public int IdRefaccion { get; set; }
        public string Descripcion { get; set; }
        #endregion

        #region Constructor
        public DespieceInfo()
        {
            Descripcion = String.Empty;
        }
        #endregion
    }
}
