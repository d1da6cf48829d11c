/*
 * Catalog facade for computer equipment types that adds LoadList: it validates the session, opens
 * a connection, has a session-bound service load the item list and closes the connection in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class EquipoInformaticaTipoFacade : CatalogFacade<EquipoInformaticaTipoInfo, EquipoInformaticaTipoService>
  {
    public List<EquipoInformaticaTipoItem> LoadList(Guid sessionID)
    {
      ValidateSession(sessionID);
      List<EquipoInformaticaTipoItem> equiposInformaticaTipos = null;
      try
      {
        try
        {
          Connection = DataServices.OpenConnection();
          var svc = new EquipoInformaticaTipoService(sessionID, Connection);
          equiposInformaticaTipos = svc.LoadList();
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

      // Null when the load failed and HandlException returned instead of throwing.
      return equiposInformaticaTipos;
    }

    public EquipoInformaticaTipoFacade()
      : base(new EquipoInformaticaTipoService())
    { }
  }
}
