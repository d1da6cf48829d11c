/*
 * Flat branch row for lists, with address parts as strings and both a company id and a company
 * string; with no constructor, its strings start null.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Security
{
    public class SucursalItem : ICatalogItem
    {
        #region Public Members
        public Int32 ID { get; set; }
        public String Codigo { get; set; }
        public String Nombre { get; set; }
        public String Domicilio { get; set; }
        public String Colonia { get; set; }
        public String Poblacion { get; set; }
        public Int32 IdEmpresa { get; set; }
        public String Empresa { get; set; }
        public Boolean Activo { get; set; }
        public String Estatus { get; set; }
        #endregion
    }}
