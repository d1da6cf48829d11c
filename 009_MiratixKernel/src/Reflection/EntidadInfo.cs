/*
 * Holds one assembly's display name, assembly name and entity type.
 */
namespace Miratix.Kernel.Reflection
{
    public class EntidadInfo
    {
        public string UserName {get; set;}
        public string Name { get; set; }
        public TypeEntity TipoEntidad {get; set;}
    }
}
