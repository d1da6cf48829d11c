/*
 * Returns the sales zone list by checking the session, then running ZonaVentaService.LoadList on a
 * newly opened connection.
 */
using Miratix.Kernel.Business;
using Miratix.Ventas.Schema.Registro;
using System;
using System.Data;

namespace Miratix.Business.Ventas
{
    public class ZonaVentaFacade : CatalogFacade<ZonaVentaInfo, ZonaVentaService>
    {
        public DataTable LoadList(Guid sessionID, int idEmpresa)
        {
            ValidateSession(sessionID);
            DataTable result = null;
            try
            {
                Connection = Data.DataServices.OpenConnection();
                Service = new ZonaVentaService(sessionID, Connection);
                result = Service.LoadList(idEmpresa);
            }
            catch (Exception ex)
            {
                // If HandlException returns instead of throwing, the method returns null.
                HandlException(ex);
            }
            finally
            {
                // In finally, so the opened connection reaches CloseConnection on every path.
                Data.DataServices.CloseConnection(Connection);
            }
            return result;
        }

        public ZonaVentaFacade() : base(new ZonaVentaService()) { }
    }
}
