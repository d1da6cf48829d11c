using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;

namespace Miratix.Business.Mantenimiento
{
    #region RefaccionInfo

    /// <summary>
    /// Represents the business entity with the information of the catalog Refacciones.
    /// </summary>
    public class RefaccionInfo : CatalogInfo
    {
        #region Constructors

        /// <summary>
        /// Articulos starts as an empty list, which is enough to fail the one-default rule until an
        /// article is marked default.
        /// </summary>
        public RefaccionInfo()
        {
            Nombre = string.Empty;
            NumParte = string.Empty;
            Articulos = new List<RefaccionArticulo>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Obtiene y establece el Nombre de la Refaccion
        /// </summary>
        public string Nombre { get; set; }

        /// <summary>
        /// Obtiene y establece el ID del Tipo de Servicio de la Refaccion
        /// </summary>
        public ServicioTipo IdServicioTipo { get; set; }

        /// <summary>
        /// Obtiene y establece si la Refaccion se exigira devolver
        /// </summary>
        public bool ExigirDevolucion { get; set; }

        /// <summary>
        /// Obtiene y establece el Numero de Parte de la Refaccion
        /// </summary>
        public string NumParte { get; set; }

        /// <summary>
        /// Obtiene y establece el ID de la Refaccion Reparada
        /// </summary>
        public int IdRefaccionReparada { get; set; }

        /// <summary>
        /// Obtiene y establece el ID de la Cuenta de la Refaccion
        /// </summary>
        public int IdCuenta { get; set; }

        /// <summary>
        /// This list is persisted by row State. Exactly one entry must have Predeterminado set
        /// before saving.
        /// </summary>
        public List<RefaccionArticulo> Articulos {get;set;}

        #endregion
    }

    #endregion
}
