/*
 * Tax facade offering a tax-type list, an IEPS preview for a date range, a file built from preview
 * rows, and a queued form of the preview. The synchronous readers open a connection, bind a fresh
 * ImpuestoService and close the connection in finally. The queued method instead hands
 * getIepsPreview to the async task facade by name. The preview's IEPSPreview list is the same type
 * ArchivoIEPS takes as rfcs.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Data;
using Miratix.Kernel.Queue;

namespace Miratix.Business.Contabilidad
{
    public class ImpuestoFacade : CatalogFacade<ImpuestoInfo, ImpuestoService>
    {
        public ImpuestoFacade() : base(new ImpuestoService())
        {
        }

        public DataTable LoadTipos(Guid sessionID, int idEmpresa)
        {
            ValidateSession(sessionID);
            DataTable result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ImpuestoService(sessionID, Connection);
                result = Service.LoadTipos(idEmpresa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        public List<IEPSPreview> getIepsPreview(Guid sessionID, DateTime fechaIni, DateTime fechaFin, int idEmpresa)
        {
            ValidateSession(sessionID);
            List<IEPSPreview> result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ImpuestoService(sessionID, Connection);
                // The service takes the company first and then the two dates, a different order
                // from this method's signature.
                result = Service.getIepsPreview(idEmpresa, fechaIni, fechaFin);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        public Miratix.Kernel.Business.FileLink ArchivoIEPS(Guid sessionID, DateTime fechaIni, DateTime fechaFin, string nombreArchivo, int idEmpresa, List<IEPSPreview> rfcs)
        {
            ValidateSession(sessionID);
            FileLink result = null;

            try
            {
                // The incoming nombreArchivo is replaced by IEPS-, the start year, month and day,
                // a dash, and the end year, month and day. These are concatenated as plain
                // integers, so a month of 3 adds one digit and a month of 11 adds two.
                nombreArchivo = "IEPS-" + fechaIni.Year + fechaIni.Month + fechaIni.Day + "-" + fechaFin.Year + fechaFin.Month + fechaFin.Day;
                // The rows become a DataTable wrapped in a DataView, the form GenerarArchivoIEPS
                // accepts.
                DataTable iepDT = Miratix.Kernel.Common.DataTableUtils.FromList(rfcs);
                DataView iepDV = new DataView(iepDT);

                result = Service.GenerarArchivoIEPS(nombreArchivo, iepDV);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        public AsyncTaskInfo GetAsyncIepsPreview(Guid sessionID, DateTime fechaIni, DateTime fechaFin, int idEmpresa)
        {
            // Returns the queued task's descriptor rather than the preview, and no connection is
            // opened here.
            ValidateSession(sessionID);
            AsyncTaskInfo result = null;

            try
            {
                AsyncTaskFacade svc = new AsyncTaskFacade();

                // The name string and argument array must stay in step with getIepsPreview, with
                // the same name and the order sessionID, fechaIni, fechaFin, idEmpresa.
                result = svc.QueueTask(sessionID, this, "getIepsPreview", new object[] { sessionID, fechaIni, fechaFin, idEmpresa });
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }

            return result;
        }
    }
}
