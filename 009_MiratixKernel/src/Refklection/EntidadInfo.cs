namespace Miratix.Kernel.Refklection
{
    public class EntidadInfo
    {
        public string UserName {get; set;}
        public string Name { get; set; }
        public TypeEntity TipoEntidad {get; set;}
    }
}
