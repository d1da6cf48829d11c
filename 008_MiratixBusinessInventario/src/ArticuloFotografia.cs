/*
 * Describes one article photo: file Guid, date, description, URI and file handle.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario
{
    public class ArticuloFotografia
    {
        public Guid IdArchivo { get; set; }
        public DateTime Fecha { get; set; }
        public string Descripcion { get; set; }
        public string Uri { get; set; }
        public Miratix.Kernel.Business.FileInfo Archivo { get; set; }

        public ArticuloFotografia()
        {
            Fecha = DateTime.Now;
            Descripcion = string.Empty;
            // FileInfo resolves to Miratix.Kernel.Business.FileInfo because System.IO is not
            // imported; it is built with the fixed arguments "images" and
            // "Inventory-ArticulosStock", and Fecha takes local, not UTC, time.
            Archivo = new FileInfo("images", "Inventory-ArticulosStock");
        }
    }
}
