/*
 * Describes one policy as eight plain string fields on the trackable base; with no constructor,
 * each starts null. PolicyAccess and ProcesoInfo.Politicas build on it.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Security
{
    public class PolicyInfo : TrackableItem
    {
        #region Public Members
        public String Nombre { get; set; }
        public String Url { get; set; }
        public String Componente { get; set; }
        public String Descripcion { get; set; }
        public String Valor { get; set; }
        public String Condicion { get; set; }
        public String Ambito { get; set; }
        public String Tipo { get; set; }
        #endregion
    }
}
