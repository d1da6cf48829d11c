/*
 * Lightweight group row for lists, carrying a code, a name and an active flag on top of a
 * trackable base.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Kernel.Security
{
    public class GrupoItem : TrackableItem
    {
        #region Public Members
        public String Codigo { get; set; }
        public String Nombre { get; set; }
        public Boolean Activo { get; set; }
        public String Estatus { get; set; }
        #endregion

    }
}
