/*
 * Read access to a stored payroll receipt: its XML, a generated PDF and its stamping error text.
 * Each method validates the session, opens the default connection, builds a ReciboNominaService
 * with no transaction begun, and closes the connection in finally. Each returns an empty default
 * if the service call does not complete.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;

namespace Miratix.Business.RH
{
    public class ReciboNominaFacade : DocumentFacade<ReciboNominaInfo, ReciboNominaDetail, ReciboNominaService>
    {
        public ReciboNominaFacade() : base(new ReciboNominaService()) { }

        public string GetXmlRecibo(Guid sessionID, string idReciboNomina)
        {
            ValidateSession(sessionID);
            string xml = string.Empty;
            try
            {
                Connection = DataServices.OpenConnection();
                ReciboNominaService Service = new ReciboNominaService(sessionID, Connection, Transaction);
                // Only a BusinessException reaches HandlException here; any other exception leaves
                // the method after finally has closed the connection.
                xml = Service.GetXmlRecibo(idReciboNomina);
            }
            catch (BusinessException ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return xml;
        }

        public byte[] GenerarPDF(Guid sessionID, string idReciboNomina)
        {
            ValidateSession(sessionID);
            byte[] pdfFile = new byte[0];
            try
            {
                Connection = DataServices.OpenConnection();
                ReciboNominaService Service = new ReciboNominaService(sessionID, Connection, Transaction);
                // Uses the same narrow catch as GetXmlRecibo; pdfFile defaults to zero bytes.
                pdfFile = Service.GenerarPDF(idReciboNomina);
            }
            catch (BusinessException ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return pdfFile;
        }

        public string GetErrorTimbrado(Guid sessionID, string idReciboNomina)
        {
            ValidateSession(sessionID);
            string mensaje = string.Empty;
            try
            {
                Connection = DataServices.OpenConnection();
                ReciboNominaService Service = new ReciboNominaService(sessionID, Connection, Transaction);
                // Unlike the two methods above, every exception type goes to HandlException.
                mensaje = Service.GetErrorTimbrado(idReciboNomina);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return mensaje;
        }
    }
}
