/*
 * Facade over PeriodicidadPagoService for the list query. LoadCBO validates the session, opens a
 * connection and binds a new service to it and to this.Transaction, then returns the list table.
 * The outer finally always closes the connection.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.RH
{
    public class PeriodicidadPagoFacade : CatalogFacade<PeriodicidadPagoInfo, PeriodicidadPagoService>
    {
        public DataTable LoadCBO(Guid sessionID)
        {
            this.ValidateSession(sessionID);
            // The empty table is only a starting value. On failure the method throws and returns
            // nothing.
            var table = new DataTable();
            try
            {

                try
                {
                    this.Connection = DataServices.OpenConnection();
                    this.Service = new PeriodicidadPagoService(sessionID, this.Connection, this.Transaction);
                    table = Service.LoadCBO();
                }
                catch (Exception ex)
                {
                    // This catch also wraps the BusinessException that Service.LoadCBO throws, so
                    // the service's message ends up as the inner exception.
                    throw new BusinessException("Ocurrió un problema la consultar los periodos de pago", ex);
                }
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return table;
        }
        public PeriodicidadPagoFacade() : base(new PeriodicidadPagoService()) { }
    }
}
