/*
 * Common shape of a catalog row: id, code, name, active flag and status text.
 */
namespace Miratix.Kernel.Business
{
    public interface ICatalogItem
    {
        int ID { get; set; }
        string Codigo { get; set; }
        string Nombre { get; set; }
        bool Activo { get; set; }
        string Estatus { get; set; }
    }
}
