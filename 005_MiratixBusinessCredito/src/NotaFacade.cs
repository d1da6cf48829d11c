/*
 * Exposes NotaInfo documents through the generic document facade with a NotaService, adding no
 * operations of its own.
 */
using Miratix.Kernel.Business;
namespace Miratix.Business.Credito
{
    public class NotaFacade : DocumentFacade<NotaInfo, NotaDetail, Business.Credito.NotaService>
    {
        public NotaFacade()
            : base(new NotaService())
        {
        }
    }
}
