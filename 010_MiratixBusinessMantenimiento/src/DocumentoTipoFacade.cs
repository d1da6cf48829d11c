/*
 * Catalog facade for document types whose only member hands the base a DocumentoTipoService built
 * without session or connection.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using FileInfo = Miratix.Kernel.Business.FileInfo;

namespace Miratix.Business.Mantenimiento
{
  public class DocumentoTipoFacade : CatalogFacade<DocumentoTipoInfo, DocumentoTipoService>
  {
    public DocumentoTipoFacade()
      : base(new DocumentoTipoService())
    { }
  }
}
