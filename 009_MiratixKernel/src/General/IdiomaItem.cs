/*
 * Holds a language entry's numeric id, display name and code.
 */
namespace Miratix.Kernel.General
{
    #region Using 

    using System;

    using Newtonsoft.Json;

    using Miratix.Kernel.Business;

    #endregion

    public class IdiomaItem
    {
        public Int32 Id { get; set; }

        public String Nombre { get; set; }

        public String Codigo { get; set; }
    }
}
