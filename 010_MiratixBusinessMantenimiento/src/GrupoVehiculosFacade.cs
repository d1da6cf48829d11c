/*
 * Loads the vehicles of one vehicle group for a validated session, and otherwise exposes the
 * catalog operations inherited from CatalogFacade through a GrupoVehiculosService.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.Mantenimiento
{
    public class GrupoVehiculosFacade : CatalogFacade<GrupoVehiculosInfo, GrupoVehiculosService>
    {
        #region Mehtods

        public DataTable LoadVehiculosList(Guid sessionID, int idGrupoVehiculos)
        {
            this.ValidateSession(sessionID);

            DataTable vehiculosGruposlist = new DataTable();
            try
            {
                Connection = Data.DataServices.OpenConnection();
                Service = new GrupoVehiculosService(sessionID, Connection);
                vehiculosGruposlist = Service.LoadVehiculosList(idGrupoVehiculos);
            }
            catch (Exception e)
            {
                // If HandlException returns instead of throwing, the caller gets the empty
                // DataTable created before the try, and the connection is still closed in finally.
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return vehiculosGruposlist;
        }

        #endregion

        #region Constructors

        public GrupoVehiculosFacade() : base(new GrupoVehiculosService())
        {

        }

        #endregion
    }
}
