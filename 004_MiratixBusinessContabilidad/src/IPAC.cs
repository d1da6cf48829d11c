/*
 * Contract for a remote stamping service in which every operation takes its service URL as an
 * argument. It covers starting a session, stamping, cancelling folios, checking an rfc, listing
 * pending requests, answering acceptance or rejection, and querying related documents by uuid.
 */
namespace Miratix.Business.Contabilidad
{
    public interface IPAC
    {
        void IniciarSesion(string rfc, string usuario, string password, string serviceUrl);
        /// <summary>
        /// Timbrar returns void, while Cancelar and the lookup calls return strings or a string
        /// array.
        /// </summary>
        void Timbrar(ComprobanteFiscalInfo comprobante, string serviceUrl);
        string Cancelar(string[] folios, string rfcEmisor, CFDCertificadoInfo certificado, string serviceUrl);
        string ConsultaRfcInscrito(string rfc, string serviceUrl);
        string[] ObtenerPeticionesPendientes(string rfcReceptor, string serviceUrl);
        string ProcesarRespuestaAceptacionRechazo(string[] folios, string rfcReceptor, bool aceptacion, CFDCertificadoInfo certificado, string serviceUrl);
        string ConsultaRelacionados(string rfcEmisor, string uuid, CFDCertificadoInfo certificado, string serviceUrl);
    }
}
