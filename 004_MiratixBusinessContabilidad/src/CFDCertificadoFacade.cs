using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Represents the remote with business description information for "CFDCertificadoInfo" Entities.
    /// </summary>
    public class CFDCertificadoFacade : CatalogFacade<CFDCertificadoInfo, CFDCertificadoService>
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public CFDCertificadoFacade() : base(new CFDCertificadoService()) { }

        /// <summary>
        /// Crea un item a partir de una cadena en formato JSON.
        /// </summary>
        public override CFDCertificadoInfo Create(Guid sessionID, String json)
        {
            ValidateSession(sessionID);
            CFDCertificadoInfo info = null;

            try
            {
                Connection = DataServices.OpenConnection();
                // No transaction is started here; the Transaction field is passed as it stands, so
                // creation uses whatever the facade holds.
                CFDCertificadoService service = new CFDCertificadoService(sessionID, Connection, Transaction);
                info = service.Create(json);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }

            return info;
        }

        /// <summary>
        /// Recupera la fecha de vigencia del certificado
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="IdCFDSerie"></param>
        /// <returns></returns>
        public DataTable LoadSeries(Guid sessionID, int IdCFDSerie)
        {
            // Returns null when HandlException does not rethrow.
            DataTable fechas = null;
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                // This read uses a service without a transaction on a connection opened for this
                // call alone.
                CFDCertificadoService service = new CFDCertificadoService(sessionID, Connection);
                fechas = service.LoadSeries(IdCFDSerie);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }

            return fechas;
        }
        
        /// <summary>
        /// Recupera las fechas de vigencia de los certificados
        /// </summary>
        public DataTable LoadVigencias(Guid sessionID, int idEmpresa)
        {
            ValidateSession(sessionID);
            DataTable vigencia = null;

            try
            {
                Connection = DataServices.OpenConnection();
                // The company id goes straight to the service; the dates are returned as a raw
                // table.
                CFDCertificadoService service = new CFDCertificadoService(sessionID, Connection);
                vigencia = service.LoadVigencias(idEmpresa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }

            return vigencia;
        }
    }
}
