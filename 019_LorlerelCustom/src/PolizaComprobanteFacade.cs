/*
 * Entry points that send accounting vouchers to a digital store. Each import call validates the
 * session, opens the main connection, reads the company's store directory, and has
 * PolizaComprobanteService build the IAlmacen named by assembly and class. It then opens a second
 * connection to the source database selected by origen, fetches each voucher from there, and
 * passes it with the store to the service's import. One path imports every voucher associated with
 * a policy; the other imports a single voucher by UUID. Errors go to HandlException, and both
 * connections are closed in finally.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;

namespace Lorlerel.Custom
{
    public class PolizaComprobanteFacade : Facade
    {
        /// <summary>
        /// Uses AlmacenDigital from Lorlerel.Custom as the repository implementation.
        /// </summary>
        public void ImportarComprobante(Guid sessionID, string idPolizaTit, DateTime fecha, string origen, int idEmpresa)
        {
            this.ImportarComprobante(sessionID, idPolizaTit, fecha, origen, idEmpresa, "Lorlerel.Custom", "Lorlerel.Custom.AlmacenDigital");
        }
        public void ImportarComprobante(Guid sessionID, string idPolizaTit, DateTime fecha, string origen, int idEmpresa, string ensamblado, string clase)
        {
            this.ValidateSession(sessionID);
            // Declared outside the try so that finally can close it. It stays null if a failure
            // happens before it is opened.
            IDbConnection connOrigen = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                DirectorioAlmacenDigitalService directorioAlmacenDigitalService = new DirectorioAlmacenDigitalService(sessionID, this.Connection, this.Transaction);
                DirectorioAlmacenDigitalInfo directorioAlmacenDigitalInfo =  directorioAlmacenDigitalService.GetDirectorio(idEmpresa);

                PolizaComprobanteService polizaComprobanteService = new PolizaComprobanteService(sessionID, this.Connection, this.Transaction);
                IAlmacen almacen = polizaComprobanteService.GetAlmacen(directorioAlmacenDigitalInfo.URL,
                    directorioAlmacenDigitalInfo.Usuario, directorioAlmacenDigitalInfo.Contrasena, directorioAlmacenDigitalInfo.GuidEmpresa,
                    ensamblado, clase);

                // Each row must supply the IdPolizaTit, Fecha, UUID, Serie, Folio,
                // ComprobanteOrigen and Tipo columns read below.
                DataTable dt = polizaComprobanteService.GetPolizaAsociaciones(idPolizaTit, fecha, origen);

                // origen selects the source database connection, which is opened only after the
                // store has been resolved.
                connOrigen = DataServices.OpenConnection(origen);

                // This second service runs on the source connection without a transaction and is
                // used only for GetComprobante.
                PolizaComprobanteService polizaComprobanteServiceOrigen = new PolizaComprobanteService(sessionID, connOrigen);
                foreach (DataRow row in dt.Rows)
                {
                    PolizaComprobanteInfo polizaComprobanteInfo = polizaComprobanteService.GetPolizaComprobante(row["IdPolizaTit"].ToString(),
                        (DateTime)row["Fecha"], row["UUID"].ToString(), origen);

                    // Vouchers already imported are skipped, so a repeated run only sends the
                    // rest.
                    if (polizaComprobanteInfo.Importado)
                        continue;

                    polizaComprobanteInfo.Serie = row["Serie"].ToString();
                    // An empty Folio becomes 0. A non-numeric value throws and leaves
                    // the remaining rows unprocessed.
                    polizaComprobanteInfo.Folio = row["Folio"].ToString() != string.Empty ? long.Parse(row["Folio"].ToString()) : 0;
                    polizaComprobanteInfo.ComprobanteOrigen = row["ComprobanteOrigen"].ToString();
                    polizaComprobanteInfo.Tipo = row["Tipo"].ToString();
                    // Comprobante receives what the source database returns for the origin and the
                    // UUID held in the stored record.
                    polizaComprobanteInfo.Comprobante = polizaComprobanteServiceOrigen.GetComprobante(polizaComprobanteInfo.ComprobanteOrigen, polizaComprobanteInfo.UUID);

                    // An exception on any voucher stops the loop and goes to HandlException,
                    // leaving the later rows for another run.
                    polizaComprobanteService.ImportarComprobante(polizaComprobanteInfo, almacen);
                }

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
                // The source connection is closed only if it was opened and is still open.
                if (connOrigen != null && connOrigen.State == ConnectionState.Open)
                    DataServices.CloseConnection(connOrigen);
            }
        }
        public void ImportarComprobante(Guid sessionID, string uuid, string origen, string comprobanteOrigen, string tipo, int idEmpresa)
        {
            this.ImportarComprobante(sessionID, uuid, origen, comprobanteOrigen, tipo, idEmpresa, "Lorlerel.Custom", "Lorlerel.Custom.AlmacenDigital");
        }
        public void ImportarComprobante(Guid sessionID, string uuid, string origen, string comprobanteOrigen, string tipo, int idEmpresa, string ensamblado, string clase)
        {
            this.ValidateSession(sessionID);
            IDbConnection connOrigen = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                DirectorioAlmacenDigitalService directorioAlmacenDigitalService = new DirectorioAlmacenDigitalService(sessionID, this.Connection, this.Transaction);
                DirectorioAlmacenDigitalInfo directorioAlmacenDigitalInfo =  directorioAlmacenDigitalService.GetDirectorio(idEmpresa);

                PolizaComprobanteService polizaComprobanteService = new PolizaComprobanteService(sessionID, this.Connection, this.Transaction);
                IAlmacen almacen = polizaComprobanteService.GetAlmacen(directorioAlmacenDigitalInfo.URL,
                    directorioAlmacenDigitalInfo.Usuario, directorioAlmacenDigitalInfo.Contrasena, directorioAlmacenDigitalInfo.GuidEmpresa,
                    ensamblado, clase);

                connOrigen = DataServices.OpenConnection(origen);

                PolizaComprobanteService polizaComprobanteServiceOrigen = new PolizaComprobanteService(sessionID, connOrigen);
                // Only the UUID identifies the voucher here, so the lookup gets an empty policy id
                // and 1 January 1900 as its date.
                DateTime minDate = new DateTime(1900, 1, 1);

                PolizaComprobanteInfo polizaComprobanteInfo = polizaComprobanteService.GetPolizaComprobante(string.Empty, minDate, uuid, origen);

                // Set before the Importado check because GetComprobante below uses it to locate
                // the voucher in the source.
                polizaComprobanteInfo.ComprobanteOrigen = comprobanteOrigen;

                if (polizaComprobanteInfo.Importado)
                    return;

                polizaComprobanteInfo.Comprobante = polizaComprobanteServiceOrigen.GetComprobante(polizaComprobanteInfo.ComprobanteOrigen, polizaComprobanteInfo.UUID);

                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // Comprobante is read as a file path, and the whole XML file is loaded into
                    // memory.
                    xmlDocument.LoadXml(System.IO.File.ReadAllText(polizaComprobanteInfo.Comprobante));

                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
                    // Registers prefixes for the cfd/3 namespace and the digital stamp namespace;
                    // only cfd is used in the XPath below.
                    nsmgr.AddNamespace("cfd", "http://www.sat.gob.mx/cfd/3");
                    nsmgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");

                    // If the root element is not cfd:Comprobante, the node is null and the next
                    // line throws, which is reported as the XML error below.
                    XmlElement comprobante = (XmlElement)xmlDocument.SelectSingleNode("/cfd:Comprobante", nsmgr);
                    // GetAttribute returns an empty string for a missing attribute, so lower-case
                    // serie is tried first and Serie is used otherwise: serie='' with Serie='A'
                    // gives 'A'.
                    polizaComprobanteInfo.Serie = comprobante.GetAttribute("serie")?.ToString() != string.Empty ? comprobante.GetAttribute("serie")?.ToString() : comprobante.GetAttribute("Serie")?.ToString();
                    object folio = (comprobante.GetAttribute("folio")?.ToString() != string.Empty ? comprobante.GetAttribute("folio")?.ToString() : comprobante.GetAttribute("Folio")?.ToString());
                    // Folio follows the same lookup. An empty value gives 0, and anything else
                    // must parse as long: '1025' gives 1025, while 'A-1' throws.
                    polizaComprobanteInfo.Folio = folio != null ? folio.ToString() != string.Empty ? long.Parse(folio.ToString()) : 0 : 0;
                    polizaComprobanteInfo.Tipo = tipo;
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al cargar la información del xml", ex);
                }
               
                // Runs outside the XML try, so store errors are not reported as XML errors.
                polizaComprobanteService.ImportarComprobante(polizaComprobanteInfo, almacen);

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
                if (connOrigen != null && connOrigen.State == ConnectionState.Open)
                    DataServices.CloseConnection(connOrigen);
            }
        }

        /// <summary>
        /// Opens its own connection for this update only, and finally closes it whether or not the
        /// update succeeds.
        /// </summary>
        public void UpdatePolizaAsociacion(Guid sessionID, string guidEmpresa, string referencia)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                PolizaComprobanteService polizaComprobanteService = new PolizaComprobanteService(sessionID, this.Connection, this.Transaction);
                polizaComprobanteService.UpdatePolizaAsociacion(guidEmpresa, referencia);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }
    }
}
