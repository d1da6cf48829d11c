/*
 * Flat row shape for listing companies: the address parts are plain strings, unlike the nested
 * address object of the full company record; with no constructor, its strings start null.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Security
{
    public class EmpresaItem : ICatalogItem
    {
        #region Public Members
        public Int32 ID { get; set; }
        public String Codigo { get; set; }
        public String Nombre { get; set; }
        public String Domicilio { get; set; }
        public String Colonia { get; set; }
        public String Poblacion { get; set; }
        public Boolean Activo { get; set; }
        public String Estatus { get; set; }
        #endregion
    }}
