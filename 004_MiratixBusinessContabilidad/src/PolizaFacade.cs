/*
 * Exposes voucher operations: posting by profile, batch or document, export marking, associations
 * with fiscal receipts and log queries. Every public method except Update repeats one sequence:
 * validate the session, open a connection, replace Service with a PolizaService bound to that
 * session and connection, delegate the work, pass any exception to HandlException and close the
 * connection in finally. Connection and Service are members of the facade that each call
 * reassigns, so they hold the last call's objects. When HandlException returns instead of
 * throwing, each method returns the default it set before the try: null, false, an empty string or
 * a new empty object.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
	public class PolizaFacade: DocumentFacade<PolizaInfo, PolizaDetail, PolizaService>
    {

        /// <summary>
        /// The base receives a PolizaService built without session or connection; every method
        /// below swaps in a session-bound one before using Service.
        /// </summary>
        public PolizaFacade() : base(new PolizaService())
        {
        }

        public DataTable PerfilesList(Guid sessionID, int idOrigen)
        {
            // ValidateSession sits outside the try, so a rejected session propagates without
            // reaching HandlException and before any connection is opened.
            ValidateSession(sessionID);
            DataTable dt = null;
            try
            {
                // Opening inside the try means a failure to open also goes to HandlException, and
                // the finally block still runs.
                this.Connection = DataServices.OpenConnection();
                // A fresh service per call binds the work to this caller's session and the
                // connection just opened.
                Service = new PolizaService(sessionID, this.Connection);
                dt = Service.PerfilesList(idOrigen);
            }
            catch (Exception ex)
            {
                // If HandlException returns rather than rethrowing, execution falls through and
                // the method returns null.
                HandlException(ex);
            }
            finally
            {
                // Runs on success and on handled failure, so the connection opened above is closed
                // before returning.
                DataServices.CloseConnection(this.Connection);
            }
            return dt;
        }

        public PolizaInfo getPolizaByPerfil(Guid sessionID, int IdSucursal, int IdPolizaPerfil,DateTimeOffset Fecha)
        {
            ValidateSession(sessionID);
            // A new empty PolizaInfo is the result when no voucher matches or a failure is
            // handled.
            PolizaInfo info = new PolizaInfo();
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                // The service takes profile, date and branch in that order, not the order of this
                // method's parameters, and returns the voucher id as a string.
                string Poliza = Service.getPolizaByPerfilExists(IdPolizaPerfil, Fecha, IdSucursal);
                // Only the empty string counts as no voucher; any other returned value is passed
                // to GetDetail to load the full voucher.
                if (Poliza != string.Empty)
                    info = Service.GetDetail(Poliza);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
               DataServices.CloseConnection(this.Connection);
            }
            return info;
        }
        public PolizaInfo ContabilizarByLote(Guid sessionID, int idSucursal, int idPolizaPerfil,DateTimeOffset fecha, DateTimeOffset fechaFin)
        {
            ValidateSession(sessionID);
            // Starts as an empty voucher, which is what the caller receives if the batch posting
            // fails and HandlException returns.
            PolizaInfo info = new PolizaInfo();
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                // Passes branch, profile and the date range from fecha to fechaFin to the service
                // and returns the voucher it builds.
                info = Service.ContabilizarByLote(idSucursal, idPolizaPerfil, fecha, fechaFin);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return info;
        }

        public DataTable InterfazLogList(Guid sessionID, int idEmpresa, int idServicio)
        {
            ValidateSession(sessionID);
            // Stays null unless the service returns the interface log table for the given company
            // and service.
            DataTable dt = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                dt =  Service.InterfazLogList(idEmpresa, idServicio);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dt;
        }


        /// <summary>
        /// Exportar la póliza, la marca de exportada para intentar solo una vez su exportación. Los errores se guardan en bitácora de exportación
        /// </summary> 
        public bool Exportar(Guid sessionID, string IdPolizaTit)
        {
            // Starts false, so a handled failure reports the export as unsuccessful.
            bool success = false;
            ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                success = Service.Exportar(IdPolizaTit);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return success;
        }

        /// <summary>
        /// Actualiza las asociaciones de pólizas a partir de la fecha indicada.
        /// </summary> 
        public bool AsociacionesRefresh(Guid sessionID, System.DateTime Fecha)
        {
            // Returns the service's result for the refresh from Fecha, or false on handled
            // failure.
            bool success = false;
            ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                success = Service.AsociacionesRefresh(Fecha);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return success;
        }
        /// <summary>
        /// Marca la póliza de tipo titular cuando termina su exportación
        /// con un mensaje de estatus y con una marca que se determina por el contenido del mensaje cuyo formato es:
        /// '&lt;Titulo&gt;[ #231f20;&lt;Texto&gt;][ #8B0000;&lt;Texto Errores&gt;][ #00008B;&lt;Texto Advertencias&gt;]'
        /// </summary>
        /// <param name="Mensaje">Mensaje con el que quedará marcada la exportación.
        /// </param> 
        public bool MarcarExportacion(Guid sessionID, string IdPolizaTit, ExportacionStatusEnum Estatus, string Mensaje)
        {
            bool success = false;
            ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                // Estatus and Mensaje go to the service unchanged; this layer does not check the
                // message format described above.
                success = Service.MarcarExportacion(IdPolizaTit, Estatus, Mensaje);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return success;
        }

		/// <summary>
        /// Genera la póliza contable para el documento indicado. Si la póliza existe, la actualiza
        /// </summary>
        public string ContabilizarByDocumento(Guid sessionID, string IdDocumento, int  IdWorkflowStep)
        {
            ValidateSession(sessionID);
            // Returns the id of the title voucher from the service, or the empty string if a
            // failure is handled.
            string idpolizaTit = string.Empty;
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                idpolizaTit = Service.ContabilizarByDocumento(IdDocumento, IdWorkflowStep);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return idpolizaTit;
        }


        /// <summary>
        /// Same sequence as ContabilizarByDocumento, but the service receives the whole
        /// WorkflowStep object instead of a step id.
        /// </summary>
        public string ContabilizarByDocumentoCancel(Guid sessionID, string IdDocumento, WorkflowStep WorkflowStep)
        {
            ValidateSession(sessionID);
            string idpolizaTit = string.Empty;
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                idpolizaTit = Service.ContabilizarByDocumentoCancel(IdDocumento, WorkflowStep);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return idpolizaTit;
        }

        /// <summary>
        /// Busca el UUID en la contabilidad para obtener los datos de los documentos en los que fue empleado 
        /// </summary> 
        public ComprobanteFiscalInfo FindUUID(Guid sessionID, string UUID)
        {
            ValidateSession(sessionID);
            // A new empty ComprobanteFiscalInfo is returned if the lookup fails and HandlException
            // returns; otherwise the service's result replaces it.
            ComprobanteFiscalInfo UUIDInfo = new ComprobanteFiscalInfo();
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                UUIDInfo = Service.FindUUID(UUID);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return UUIDInfo;
        }

        /// <summary>
        /// Recupera y devuelve una instancia de la colección Log de la póliza.
        /// </summary>
        public DataTable LoadLog(Guid sessionID, string IdPolizaTit)
        {
            ValidateSession(sessionID);
            // Null unless the service returns the voucher's log table.
            DataTable dt = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                dt = Service.LoadLog(IdPolizaTit);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dt;
        }

        /// <summary>
        /// Returns the associations table for the voucher from the service, or null on handled
        /// failure.
        /// </summary>
        public DataTable LoadAsociaciones(Guid sessionID, string IdPolizaTit)
        {
            ValidateSession(sessionID);
            DataTable dt = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                dt = Service.LoadAsociaciones(IdPolizaTit);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dt;
        }


        /// <summary>
        /// Agrega una asociacion a la poliza.
        /// </summary> 
        public bool AddAsociacion(Guid SessionID,
             string IdPoliza,
             DateTime FechaSys,
             int IdCuenta,
             int Consecutivo,
             string uuid,
             int IdCFDSerie, long Folio)
        {
            // IdPoliza, FechaSys, IdCuenta, Consecutivo and uuid are passed in the same order to
            // the service, together with IdCFDSerie and Folio; false on handled failure.
            bool success = false;
            ValidateSession(SessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(SessionID, this.Connection);
                success = Service.AddAsociacion(
                    IdPoliza,
                    FechaSys,
                    IdCuenta,
                    Consecutivo,
                    uuid, IdCFDSerie, Folio);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return success;
        }

        /// <summary>
        /// Elimina una asociacion de la poliza.
        /// </summary>
        /// <param name="uuid">Folio fiscal del CFDI</param> 
        public bool RemoveAsociacion(Guid SessionID,
             string IdPoliza,
             DateTime FechaSys,
             int IdCuenta,
             int Consecutivo,
             string uuid)
        {
            // Takes the same first five values as AddAsociacion but no series or folio; false on
            // handled failure.
            bool success = false;
            ValidateSession(SessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(SessionID, this.Connection);
                success = Service.RemoveAsociacion(
                    IdPoliza,
                    FechaSys,
                    IdCuenta,
                    Consecutivo,
                    uuid);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return success;
        }

		public override PolizaInfo Update(Guid sessionID, PolizaInfo docInfo)
		{ 
			// Delegates unchanged to the base Update; unlike the other methods it opens no
			// connection here and does not replace Service.
			return base.Update(sessionID, docInfo);
		}

        /// <summary>
        /// Contabiliza el mapa por perfil de póliza
        /// </summary>
        /// <returns>póliza generada</returns>
        public PolizaInfo ContabilizarMapaByPerfil(Guid sessionID, int idSucursal, int idPerfilPoliza, DateTime fechaIni)
        {
            ValidateSession(sessionID);
            // Null on handled failure, unlike ContabilizarByLote, which returns an empty voucher.
            PolizaInfo polizaInfo = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                // The service's fourth argument is always null from this facade.
                polizaInfo = Service.ContabilizarMapaByPerfil(idSucursal, idPerfilPoliza, fechaIni, null);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return polizaInfo;
        }

        public PolizaInfo ContabilizarMapaByDocumento(Guid sessionID, string idDocumento, int idPerfilPoliza, int idSucursal)
        {
            ValidateSession(sessionID);
            PolizaInfo polizaInfo = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionID, this.Connection);
                // Arguments keep this method's order: document, profile, branch.
                polizaInfo = Service.ContabilizarMapaByDocumento(idDocumento, idPerfilPoliza, idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return polizaInfo;
        }

        public DataTable loadPolizaTipos(Guid sessionId)
        {
            // Reads the voucher types table through loadTipoPoliza; null on handled failure.
            ValidateSession(sessionId);
            DataTable dt = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                Service = new PolizaService(sessionId, this.Connection);
                dt = Service.loadTipoPoliza();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dt;
        }
    }




}
