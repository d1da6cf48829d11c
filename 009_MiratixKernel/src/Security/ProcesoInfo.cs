using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;

using Newtonsoft.Json;

namespace Miratix.Kernel.Security
{
    /// <summary>
    /// Full process definition. All reference members are initialized in the constructor.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ProcesoInfo : CatalogInfo
    {
        #region Public Members
        public String Nombre { get; set; }

        public int IdModulo { get; set; }
        // Regresa el nombre del modulo, recibido la relacion entre el proceso y el modulo
        public String Modulo { get; internal set; } 
        
        /// Gets or sets the description of the entity.
        public String Descripcion { get; set; }

        // Gets the policies that apply to the process
        public List<PolicyInfo> Politicas { get; set; }

        /// Tipo de proceso: 1 - Vista principal, 0 - Parcial
        public Int32 IdTipoProceso { get; set; }

        /// <summary>
        /// Sort position. It defaults to 0.
        /// </summary>
        public Int32 Orden { get; set; }

        /// Nombre del archivo de imagen
        public String ImageFile { get; set; } 

        //Retrieves the subprocesses related to this info.
        public List<SubProceso> SubProcesos { get; set; }

        // Gets the URL for the process
        public String Url { get; set; }

        // Parámetros a desplegar en el Url
        public String Parametros { get; set; } 


        #endregion
        #region Constructors
        /// <summary>
        /// Modulo is left null because only internal code fills it. The others start empty.
        /// </summary>
        public ProcesoInfo()
        {
            this.Nombre = String.Empty;
            this.Descripcion = String.Empty;
            this.ImageFile = String.Empty;
            this.Url = String.Empty;
            this.Parametros = String.Empty;
            this.Politicas = new List<PolicyInfo>();
            this.SubProcesos = new List<SubProceso>();
        }
        #endregion
    }
}
