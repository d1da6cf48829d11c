/*
 * Lets a client device fetch its jobs, report job updates and queue a voucher for sending, all
 * through ClientFacade with the caller's session id. Each action creates its own facade. Failures
 * go to HandleException, after which the list action returns null and the others return false.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using FensaLin.Custom.ClientService;

namespace Miratix.Web.Controllers.Client
{
    [Route("api/custom/zalteza/client-service")]
    public class ClientServiceController : BaseController
    {
        [Route("load-tareas")]
        [HttpGet]
        public List<JobClientServiceInfo> LoadTareas(string deviceName, string ipAddress)
        {
            try
            {
                ClientFacade facade = new ClientFacade();
                List<JobClientServiceInfo> list = facade.LoadTareas(SessionID, deviceName);
                return list;
            }
            catch (Exception exception)
            {
                HandleException("Error al obtener listado de tareas", exception);
            }
            return null;
        }

        [Route("enqueue-comprobante")]
        [HttpGet]
        public bool EnqueueComprobante(string serie, int folio, int idServidorSmpt, string correo)
        {
            try
            {
                ClientFacade facade = new ClientFacade();
                // Serie, folio, the SMTP server id and the address go to the facade unchanged.
                // True means only that the enqueue call returned without throwing, not that
                // anything was sent.
                facade.EnqueueComprobante(SessionID, serie, folio, idServidorSmpt, correo);
                return true;
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return false;
        }

        [Route("update-job")]
        [HttpPost]
        public bool UpdateJob([FromBody] JobClientServiceInfo info)
        {
            try
            {
                ClientFacade facade = new ClientFacade();
                // The job is bound from the request body and handed to the facade as it arrives.
                // True signals only that the update call returned.
                facade.UpdateJob(SessionID, info);
                return true;
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return false;
        }

        [Route("test-update-job")]
        [HttpGet]
        public bool TestUpdateJob(string deviceName, string ipAddress)
        {
            try
            {
                ClientFacade facade = new ClientFacade();
                // Runs the same load as load-tareas and feeds every returned job back through
                // UpdateJob in list order. A throw on one job stops the loop, and this method does
                // not undo updates already made. A null list also ends in the catch.
                List<JobClientServiceInfo> jobs = facade.LoadTareas(SessionID, deviceName);
                foreach(JobClientServiceInfo job in jobs)
                {
                    facade.UpdateJob(SessionID, job);
                }
                return true;
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            return false;
        }
    }
}
