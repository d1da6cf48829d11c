using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    public class GrupoEquiposInfo:CatalogInfo
    {
        #region Constructors
        /// <summary>
        /// Constructor explícito de la clase
        /// </summary>
        public GrupoEquiposInfo()
        {
            // Text fields start empty rather than null, so a new group can be saved without
            // setting them.
            Nombre = String.Empty;
            Modelo = String.Empty;
            // Marca starts non-null so GetDetail can fill it in place; if IdMarca is 0, it stays
            // this empty instance.
            Marca = new MarcaInfo(); 
        }
        #endregion

        #region General Properties
        /// <summary>
        /// Nombre del tipo de equipo
        /// </summary>
        public String Nombre { get; set; }
        /// <summary>
        /// Modelo del tipo de equipo
        /// </summary>
        public String Modelo { get; set; }
        /// <summary>
        /// Identificador de la marca del tipo de equipo
        /// </summary>
        public Int32 IdMarca { get; set; }
        /// <summary>
        /// Cuenta del tipo de equipo
        /// </summary>
        public Int32 IdCuenta { get; set; }
        #endregion


        #region Internal Properties
        /// <summary>
        /// Marca del tipo de equipo
        /// </summary>
        public MarcaInfo Marca { get; internal set; }
        
        #endregion
    }
}
