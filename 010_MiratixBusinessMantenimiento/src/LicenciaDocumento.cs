/*
 * Tracked document attached to a license, holding IdTipoDocumeno and the Documento string. The
 * empty constructor leaves both at their defaults.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class LicenciaDocumento : TrackableItem
    {
        #region Constructor
        public LicenciaDocumento()
        {
        }
        #endregion

        #region Propiedades
        public int IdTipoDocumeno { get; set; }
        public string Documento { get; set; }
        #endregion
    }
}
