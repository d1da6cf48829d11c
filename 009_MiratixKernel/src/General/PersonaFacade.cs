/*
 * Adds a company-filtered person list on top of the generic catalog facade. It validates the
 * session, opens a connection, runs PersonaService.LoadList and closes the connection in finally.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    public class PersonaFacade : CatalogFacade<PersonaInfo, PersonaService>
    {
        public DataTable LoadList(Guid sessionID, int idEmpresa)
        {
            this.ValidateSession(sessionID);

            DataTable itemsInfo = null;
            try
            {
                this.Connection = DataServices.OpenConnection();

                // This assigns the inherited Service field rather than a local, so the service
                // built for this call stays on the facade afterwards.
                this.Service = new PersonaService(sessionID, this.Connection);
                itemsInfo = this.Service.LoadList(idEmpresa);
            }
            catch (Exception ex)
            {
                // When HandlException returns without throwing, the method returns null.
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return itemsInfo;
        }


        public PersonaFacade() : base(new PersonaService()) { }
    }
}
