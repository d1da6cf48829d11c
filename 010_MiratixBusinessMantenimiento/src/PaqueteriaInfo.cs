using System;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;

namespace Miratix.Business.Mantenimiento
{
  #region PaqueteriaInfo

  /// <summary>
  /// Represents the business entity with the information of the catalog Paqueterias.
  /// </summary>
  [Serializable]
  public class PaqueteriaInfo : HierarchyInfo<PaqueteriaInfo> 
  {
    #region Properties

    /// <summary>
    /// This is the only property here without its own summary; the name stands as written.
    /// </summary>
    public int IdSoftware { get; set; }
    /// <summary>
    /// Obtiene y establece la Descripcion del Paqueteria
    /// </summary>
    public string Descripcion { get; set; }

    #endregion
        
        #region Constructors

        /// <summary>
        /// Descripcion starts empty rather than null, so a new instance can be saved or displayed
        /// without a null check.
        /// </summary>
        public PaqueteriaInfo()
        {
            this.Descripcion = string.Empty; 
        }

        #endregion

    }
	#endregion
}
