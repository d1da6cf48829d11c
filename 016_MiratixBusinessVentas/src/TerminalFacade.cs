/*
 * Terminal catalog facade adding two login lookups, one by branch and one by terminal id, each
 * returning a DataTable from TerminalService over a connection opened and closed within the call.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Data;

namespace Miratix.Business.Ventas
{
    public class TerminalFacade : CatalogFacade<TerminalInfo,TerminalService>
    {
        public TerminalFacade() : base(new TerminalService()) { }

        public DataTable LogIn(Guid sessionID, int IdSucursal)
        {
            DataTable terminales = null;
            // Runs before the try, so a rejected session throws before any connection opens.
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                
                // The service also receives the inherited Transaction; none is begun in this
                // method.
                TerminalService service = new TerminalService(sessionID, Connection, Transaction);
                terminales = service.LogIn(IdSucursal);
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }

            return terminales;

        }

        public DataTable LogInID(Guid sessionID, int IdTerminal)
        {
            DataTable terminales = null;
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                TerminalService service = new TerminalService(sessionID, Connection, Transaction);
                terminales = service.LogInID(IdTerminal);
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }

            // Null if the lookup failed and HandlException returned.
            return terminales;

        }
    }
}
