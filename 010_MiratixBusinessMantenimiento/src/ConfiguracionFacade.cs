/*
 * Catalog facade for configuration records that adds a search: BuscarConfiguraciones validates the
 * session, opens a connection, runs the service search by branch, keyword and type, and closes the
 * connection in a finally block.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class ConfiguracionFacade : CatalogFacade<ConfiguracionInfo, ConfiguracionService>
  {
    public ConfiguracionFacade()
      : base(new ConfiguracionService())
    { }

    public List<ConfiguracionItem> BuscarConfiguraciones(Guid sessionID, int idBranch, string keyword, string tipo)
    {
      ValidateSession(sessionID);
      List<ConfiguracionItem> configuraciones = null;
      try
      {
        try
        {
          Connection = DataServices.OpenConnection();
          var svc = new ConfiguracionService(sessionID, Connection);
          configuraciones = svc.BuscarConfiguraciones(idBranch, keyword, tipo);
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

      // Stays null when the search fails and HandlException returns without throwing.
      return configuraciones;
    }
  }
}
