/*
 * Exposes a session-checked search over human settlement records. Search validates the session,
 * opens a connection, builds a service bound to that session and connection, and always closes the
 * connection afterwards.
 */
namespace Miratix.Kernel.General
{
  #region Using Directives
  using System;
  using System.Collections.Generic;

  using Miratix.Data;

  using Miratix.Kernel.Business;

  #endregion

  public class AsentamientoHumanoFacade : CatalogFacade<AsentamientoHumanoInfo, AsentamientoHumanoService>
  {
    #region Constructor's

    public AsentamientoHumanoFacade()
      : base(new AsentamientoHumanoService())
    {
    }

    #endregion

    public List<AsentamientoHumanoItem> Search(Guid sessionID, Int32 idBrach, String keyword, String codigoPostal)
    {
      List<AsentamientoHumanoItem> search = null;

      // The session is checked before the try block, so a failed check never opens a connection.
      this.ValidateSession(sessionID);

      try
      {
        this.Connection = DataServices.OpenConnection();

        AsentamientoHumanoService service = new AsentamientoHumanoService(sessionID, this.Connection);

        search = service.Search(idBrach, keyword, codigoPostal);
      }
      catch (Exception ex)
      {
        this.HandlException(ex);
      }
      finally
      {
        // This runs on success and on failure, so the connection opened above is released on both
        // paths.
        DataServices.CloseConnection(this.Connection);
      }

      // Still null if the service call threw and HandlException returned without rethrowing.
      return search;
    }
  }
}
