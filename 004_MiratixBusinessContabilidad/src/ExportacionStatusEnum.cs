/*
 * Export status codes: -1 queued, 0 exported, 1 error, so an unset default reads as Exportado.
 */
namespace Miratix.Business.Contabilidad
{
    public enum ExportacionStatusEnum
    {
        EnCola = -1,
        Exportado = 0,
        Error = 1
    }
}
