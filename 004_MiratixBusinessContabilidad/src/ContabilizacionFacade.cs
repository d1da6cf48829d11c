/*
 * Facade entry points for loading accounting-entity hierarchies. The Type-based overload opens a
 * connection into the inherited Connection property. It hands that connection and the facade's
 * Transaction to a new ContabilizacionService and copies the service's hierarchies into a local
 * list. The connection is closed in finally, and exceptions go to HandlException instead of
 * propagating straight from the method.
 */
using System;
using System.Collections.Generic;

using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Contabilidad
{
    public class ContabilizacionFacade : Facade
    {
        public List<EntidadHierarchy> LoadDocumentHierarchy(Guid sessionID, int idTipoDocumento)
        {
            List<EntidadHierarchy> list = new List<EntidadHierarchy>();

            try
            {
            }
            catch (Exception)
            {
            }

            return list;
        }

        public List<EntidadHierarchy> LoadDocumentHierarchy(Guid sessionID, Type type)
        {
            List<EntidadHierarchy> list = new List<EntidadHierarchy>();

            try
            {
                Connection = DataServices.OpenConnection();

                ContabilizacionService service = new ContabilizacionService(sessionID, Connection, this.Transaction);

                // If LoadHierarchies throws, AddRange never runs, so the caller receives an empty
                // list whenever HandlException returns without rethrowing.
                list.AddRange(service.LoadHierarchies(type));
            }
            catch (Exception e)
            {
                this.HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return list;
        }

        public PolizaInfo GenerarPoliza(Guid sessionID, int idMapaDistribucion, object element)
        {
            PolizaInfo poliza = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ContabilizacionService service;

                service = new ContabilizacionService(sessionID, Connection, this.Transaction);
            }
            catch (Exception e)
            {
                this.HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return poliza;
        }
    }
}
