using Miratix.Kernel.Business;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Estados de la nota de crédito/cargo: los del documento (DocumentStatus)
    /// </summary>
    public enum NotaStatus
    {
        ACTIVADO = DocumentStatus.ACTIVO
    }
}
