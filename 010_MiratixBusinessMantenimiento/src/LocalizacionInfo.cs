using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    [Serializable()]
    public class LocalizacionInfo : HierarchyInfo<LocalizacionInfo>
    {

        #region Constructors
        /// <summary>
        /// Constructor explícito de la clase
        /// </summary>
        public LocalizacionInfo()
        {
            Nombre = String.Empty;
        }
        #endregion

        #region General Properties
        /// <summary>
        /// Identificador del tipo de localización
        /// </summary>
        public Int32 IdLocalizacionTipo { get; set; }


        #region Internal Properties
        /// <summary>
        /// Cantidad de equipos en la localización
        /// </summary>
        internal Int32 _CantidadEquipos;

        /// <summary>
        /// Read-only from outside; only code in this assembly sets _CantidadEquipos, so it stays 0
        /// until that code sets it.
        /// </summary>
        public Int32 CantidadEquipos
        {
            get { return _CantidadEquipos; }
        }
        #endregion
        #endregion
    
    }
}
