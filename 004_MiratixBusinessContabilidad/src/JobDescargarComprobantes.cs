/*
 * Queued job that packages fiscal comprobantes for a print batch. It builds one PDF file link and
 * one XML file link covering every id in idComprobantes, then registers both URIs, PDF first, with
 * LoteImpresionService.SetFiles for parameters.IdLoteImpresion. Enqueue throws
 * NotSupportedException, so this job cannot be scheduled through it. Any failure inside Execute,
 * including bad JSON parameters, is wrapped in a BusinessException.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Printing;
using Miratix.Kernel.Queue;
using System.Data;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Contabilidad
{
    public class JobDescargarComprobantes : IQueueable
    {
        SessionInfo Session;
        IDbConnection Connection;
        IDbTransaction Transaction;

        #region Interface Members

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                // The fields are set first so both services below share the job's connection,
                // transaction and session.
                Connection = connection;
                Transaction = transaction;
                Session = job.Session;

                Parameters parameters = JsonConvert.DeserializeObject<Parameters>(job.Parameters);
                ComprobanteFiscalService comprobanteFiscaService = new ComprobanteFiscalService(Session.SessionID, Connection, Transaction);
                FileLink pdfArr = comprobanteFiscaService.GenerarPdfTemporalArr(parameters.idComprobantes);
                FileLink xmlArr = comprobanteFiscaService.GetXmlFileArr(parameters.idComprobantes);

                LoteImpresionService loteImpresionService = new LoteImpresionService(Session.SessionID, Connection, Transaction);

                List<string> list = new List<string>();
                list.Add(pdfArr.Uri);
                list.Add(xmlArr.Uri);
                loteImpresionService.SetFiles(parameters.IdLoteImpresion, list);
                
                
            }
            catch (Exception ex)
            {

                throw new BusinessException("Error al empaquetar comprobantes", ex);
            }
        }

        #endregion Interface Members
        /// <summary>
        /// Extends LoteImpresionParameters, which supplies IdLoteImpresion. job.Parameters is
        /// deserialized into this shape.
        /// </summary>
        public class Parameters : LoteImpresionParameters
        {
            public List<string> idComprobantes { get; set; }
        }
    }
}
