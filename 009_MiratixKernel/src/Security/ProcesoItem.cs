/*
 * Flat process row for lists: ID, code, name, order, URL, a parameter string and an active flag.
 * With no constructor, its strings start null; ProcesoAcceso builds on it.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Security
{
    public class ProcesoItem : ICatalogItem
    {
        #region Public Members
        public Int32 ID { get; set; }
        public String Codigo { get; set; }
        public String Nombre { get; set; }
        public Int32 Orden { get; set; }
        public String Url { get; set; }
        public String Parametros { get; set; }
        public Boolean Activo { get; set; }
        public String Estatus { get; set; }
        #endregion
    }}
