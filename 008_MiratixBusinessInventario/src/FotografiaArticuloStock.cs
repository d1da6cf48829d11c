/*
 * Article photo with date, description and a file handle.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Inventario
{
    public class FotografiaArticuloStock
    {
        internal FileInfo _Archivo;
        public DateTime Fecha { get; set; }
        public string Descripcion { get; set; }
        /// <summary>
        /// [JsonIgnore] and the getter-only Archivo keep the file out of JSON; only code in this
        /// assembly can replace it, through the internal _Archivo field.
        /// </summary>
        [JsonIgnore]
        public Miratix.Kernel.Business.FileInfo Archivo { get { return _Archivo; } }

        public FotografiaArticuloStock()
        {
            Fecha = DateTime.Now;
            Descripcion = string.Empty;
            _Archivo = new FileInfo("images", "Inventory-ArticulosStock");
        }
    }
}
