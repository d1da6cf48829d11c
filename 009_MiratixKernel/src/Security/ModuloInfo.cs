/*
 * Editable module record built on a generic hierarchy base typed to itself, adding a description,
 * an image file and a category id.
 */
namespace Miratix.Kernel.Security
{
    using Newtonsoft.Json;
    using System;
    using Miratix.Kernel.Business;

    [JsonObject(MemberSerialization.OptOut)]
    public class ModuloInfo : HierarchyInfo<ModuloInfo> {
        #region Public Members
        public String Descripcion { get; set; }
        public String ImageFile { get; set; }
        public Int32 IdModuloCategoria { get; set; }

        #endregion
        #region Constructors
        /// <summary>
        /// Strings start empty rather than null; the category id stays 0 until it is set.
        /// </summary>
        public ModuloInfo()
        {
            this.Descripcion = String.Empty;
            this.ImageFile = String.Empty;
        }
        #endregion
    }
}
