/*
 * Row shape for user lists; GrupoService.LoadUsers fills it from fxGrupoUsuarios through
 * DataTableUtils.ToList.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Security
{
    public class UsuarioItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Correo { get; set; }
        public string Dominio { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
