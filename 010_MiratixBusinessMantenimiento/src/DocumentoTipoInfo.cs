/*
 * Document type catalog record with a name, MIME type, service type id and account id; the
 * constructor sets both strings to empty, leaving both ids zero.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class DocumentoTipoInfo : CatalogInfo
  {
    #region Constructors

    public DocumentoTipoInfo()
    {
      Nombre = string.Empty;
      MimeType = string.Empty;
    }

    #endregion //Constructors

    #region Public Properties

    public string Nombre { get; set; }
    public string MimeType { get; set; }
    public int IdServicioTipo { get; set; }
    public int IdCuenta { get; set; }

    #endregion //Public Properties
  }
}
