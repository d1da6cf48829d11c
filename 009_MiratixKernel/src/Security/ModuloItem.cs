/*
 * Defines the list-side shapes for modules: each module row carries its own process access
 * entries, and a category object collects module rows under RootModules.
 */
namespace Miratix.Kernel.Security
{
    using System;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using Miratix.Kernel.Business;
    using Miratix.Kernel.Security;

    [JsonObject(MemberSerialization.OptOut)]
    public class CategoriaModulos
    {
        public Int32 IdCategoria { get; set; }
        public string Nombre { get; set; }
        public List<ModuloItem> RootModules { get; set; }

        public CategoriaModulos()
        {
            this.Nombre = String.Empty;
            this.RootModules = new List<ModuloItem>();
        }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class ModuloItem : ICatalogItem
    {
        #region Public Members
        public Int32 ID { get; set; }
        public String Codigo { get; set; }
        public Int32 IdPadre { get; set; }
        public String Nombre { get; set; }
        public String Descripcion { get; set; }
        public String Imagen { get; set; }
        public List<ProcesoAcceso> Procesos { get; set; }
        public Boolean Activo { get; set; }
        public String Estatus { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// All strings start empty and Procesos starts as an empty list; ID, IdPadre and Activo
        /// keep their defaults of 0, 0 and false.
        /// </summary>
        public ModuloItem()
        {
            this.Codigo = String.Empty;
            this.Nombre = String.Empty;
            this.Descripcion = String.Empty;
            this.Imagen = string.Empty;
            this.Estatus = String.Empty;
            this.Procesos = new List<ProcesoAcceso>();
        }
        #endregion
    }
}
