/*
 * Named child entry with a URL on the trackable base, listed by ProcesoInfo.SubProcesos.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Security
{
    public class SubProceso : TrackableItem
    {
        #region Public Members
        public String Nombre { get; set; }
        public String Url { get; set; }
        #endregion
    }
}
