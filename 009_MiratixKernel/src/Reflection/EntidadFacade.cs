/*
 * Returns the list of registered assemblies to the presentation layer by opening a connection,
 * delegating to EntidadService and always closing the connection in finally.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Kernel.Reflection
{
    public class EntidadFacade : Facade
    {
        public List<EntidadInfo> LoadAssemblies(Guid sesionID)
        {
            // Starts as an empty list, so a failed load that HandlException does not rethrow
            // yields an empty list, not null.
            var result = new List<EntidadInfo>();
            try
            {
                Connection = DataServices.OpenConnection();
                var service = new EntidadService(sesionID, Connection, Transaction);
                result = service.LoadAssemblies();
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }
    }
}
