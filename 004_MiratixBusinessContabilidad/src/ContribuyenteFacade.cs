/*
 * Wraps taxpayer operations for callers that hold only a session id: each method validates the
 * session, opens a connection, builds a ContribuyenteService on it, makes one call, and closes the
 * connection in a finally block. The connection, and in three methods the service, are kept in the
 * facade's Connection and Service members and replaced on every call. Exceptions go to
 * HandlException; if it returns without throwing, the method returns its default result, false or
 * a null table.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Utils;

namespace Miratix.Business.Contabilidad
{
    public class ContribuyenteFacade : CatalogFacade<ContribuyenteInfo, ContribuyenteService>
    {
        /// <summary>
        /// Reports whether the RFC appears in the EFO list for IdEmpresa, as decided by
        /// ContribuyenteService.InListaNegraEFO.
        /// </summary>
        public Boolean InListaNegraEFO(Guid sessionID,String RFC, int IdEmpresa)
        {
            ValidateSession(sessionID);
            Boolean resultado = false;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ContribuyenteService(sessionID, Connection, Transaction);
                resultado = Service.InListaNegraEFO(RFC, IdEmpresa);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // dispose connection
                DataServices.CloseConnection(Connection);
            }
            return resultado;
        }

        /// <summary>
        /// Queries the taxpayer's RFC through the company's PAC and logs the outcome; see
        /// ContribuyenteService.ConsultarRfcInscrito taking an id.
        /// </summary>
        public Boolean ConsultaRfcInscrito(Guid sessionID, int idContribuyente)
        {
            ValidateSession(sessionID);
            Boolean resultado = false;
            try
            {
                // open connection
                Connection = DataServices.OpenConnection();

                // invocation

                Service = new ContribuyenteService(sessionID,Connection,Transaction);
                resultado = Service.ConsultarRfcInscrito(idContribuyente);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // dispose connection
                DataServices.CloseConnection(Connection);
            }
            return resultado;
        }

        /// <summary>
        /// Returns the CFDI-use table that fxUsosCFDI_CBO yields for the company.
        /// </summary>
        public DataTable LoadUsosCFDI(Guid sessionID, int idEmpresa)
        {
            ValidateSession(sessionID);
            DataTable resultado = null;
            try
            {
                // open connection
                Connection = DataServices.OpenConnection();

                // invocation

                Service = new ContribuyenteService(sessionID,Connection);
                resultado = Service.LoadUsosCFDI(idEmpresa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // dispose connection
                DataServices.CloseConnection(Connection);
            }

            return resultado;
        }

        /// <summary>
        /// Uses a local service rather than the Service member and passes ClearCache the taxpayer
        /// id; nothing is returned, so a failure shows only through HandlException.
        /// </summary>
        public void ContribuyenteClearCache(Guid sessionID, int idContribuyente)
        {
            ValidateSession(sessionID);
            try
            {
                // open connection
                Connection = DataServices.OpenConnection();

                // invocation

                ContribuyenteService svcContribuyente = new ContribuyenteService(sessionID, Connection);
                svcContribuyente.ClearCache(idContribuyente);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // dispose connection
                DataServices.CloseConnection(Connection);
            }
        }



        public ContribuyenteFacade() : base(new ContribuyenteService()) { }
    }
}
