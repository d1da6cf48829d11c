/*
 * Serves three session-checked reads for application versions: two return link text for a version
 * id, and one returns a FileLink built from a key and a list of configuration items. Each call
 * validates the session, opens a connection into the inherited Connection member, binds a new
 * AplicacionService to it, delegates, sends any exception to HandlException and closes the
 * connection in a finally block.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class AplicacionFacade : CatalogFacade<AplicacionInfo, AplicacionService>
  {
    /// <summary>
    /// Hands the base a service built with no session or connection; each method below builds its
    /// own session-bound service per call.
    /// </summary>
    public AplicacionFacade()
      : base(new AplicacionService())
    { }

    public string LoadLinkVersion(Guid sessionID, int idAplicacionVersion)
    {
      ValidateSession(sessionID);
      var linkVersion = string.Empty;
      try
      {
        try
        {
          Connection = DataServices.OpenConnection();
          var svc = new AplicacionService(sessionID, Connection, Transaction);
          linkVersion = svc.LoadLinkVersion(idAplicacionVersion);
        }
        catch (Exception ex)
        {
          HandlException(ex);
        }
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }

      // If HandlException returns instead of throwing, the caller gets the empty string set above.
      return linkVersion;
    }

    public string LoadLinkVersionQr(Guid sessionID, int idAplicacionVersion)
    {
      ValidateSession(sessionID);
      var linkVersion = string.Empty;
      try
      {
        try
        {
          Connection = DataServices.OpenConnection();
          var svc = new AplicacionService(sessionID, Connection, Transaction);
          linkVersion = svc.LoadLinkVersionQr(idAplicacionVersion);
        }
        catch (Exception ex)
        {
          HandlException(ex);
        }
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }

      return linkVersion;
    }

    public FileLink LoadFileConfiguracionesQr(Guid sessionID, string key, List<AplicacionConfiguracionItem> configuraciones)
    {
      ValidateSession(sessionID);
      var linkArchivo = new FileLink();
      try
      {
        try
        {
          Connection = DataServices.OpenConnection();
          var svc = new AplicacionService(sessionID, Connection, Transaction);
          // The service takes the configuration list first and the key second, the reverse of this
          // method's parameters.
          linkArchivo = svc.LoadFileConfiguracionesQr(configuraciones, key);
        }
        catch (Exception ex)
        {
          HandlException(ex);
        }
      }
      finally
      {
        DataServices.CloseConnection(Connection);
      }

      return linkArchivo;
    }
  }
}
