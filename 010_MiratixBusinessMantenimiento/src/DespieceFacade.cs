/*
 * Hierarchy facade for DespieceInfo items whose LoadPiezas validates the session, opens a
 * connection and loads the pieces under a parent for a company and an equipment group.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class DespieceFacade : HierarchyFacade<DespieceInfo, DespieceService>
  {
    public List<DespieceInfo> LoadPiezas(Guid sessionID, int idEmpresa, int idPadre, int idEquipoGrupo)
    {
      ValidateSession(sessionID);
      List<DespieceInfo> piezas = null;
      try
      {
        try
        {
          Connection = DataServices.OpenConnection();
          // Unlike the other facades, this replaces the inherited Service member with a
          // session-bound instance rather than using a local.
          Service = new DespieceService(sessionID, Connection);
          piezas = Service.LoadPiezas(idEmpresa, idPadre, idEquipoGrupo);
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

      return piezas;
    }

    public DespieceFacade() : base(new DespieceService())
    { }
  }
}
