// Sustituye a los servicios SOAP del PAC Digibox, del PAC Formas Digitales, de la consulta del SAT y de Dalvolio: atiende
// las operaciones que llaman los clientes del proyecto (por su SOAPAction) con los elementos que su código lee.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Timbrado
{
    internal sealed class Servicios
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Digibox = "http://digibox.com/";
        private static readonly XNamespace DigiboxMx = "http://digibox.com.mx/";
        private static readonly XNamespace Forcogsa = "http://wservicios/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private static readonly XNamespace AcuseSat = "http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio";

        private readonly Registro registro;
        private readonly string usuario;
        private readonly string password;

        public Servicios(Registro registro, string usuario, string password)
        {
            this.registro = registro;
            this.usuario = usuario;
            this.password = password;
        }

        private static string Valor(XElement operacion, string nombre)
        {
            return operacion.Elements().FirstOrDefault(e => e.Name.LocalName == nombre)?.Value ?? string.Empty;
        }

        /// <summary>Arreglo de texto: hijos de un elemento (Digibox: &lt;UUIDs&gt;&lt;string/&gt;) o elementos repetidos (Formas Digitales).</summary>
        private static string[] Valores(XElement operacion, string nombre)
        {
            return operacion.Elements().Where(e => e.Name.LocalName == nombre)
                .SelectMany(e => e.HasElements ? e.Elements().Select(h => h.Value) : new[] { e.Value }).ToArray();
        }

        private static Task Responder(HttpContext ctx, XElement contenido, int estado = 200)
        {
            var sobre = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", contenido));
            ctx.Response.StatusCode = estado;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            return ctx.Response.WriteAsync(sobre.ToString(SaveOptions.DisableFormatting));
        }

        private static Task Falla(HttpContext ctx, string mensaje)
        {
            return Responder(ctx, new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", mensaje)), 500);
        }

        private bool Entrar(string u, string p)
        {
            // Accepts only the single user and password passed to the constructor. The PAC
            // services this class stands in for check each caller's own account.
            return u == usuario && p == password;
        }

        /// <summary>
        /// Atiende una petición SOAP 1.1: la operación sale de la cabecera SOAPAction.
        /// </summary>
        public async Task Atender(HttpContext ctx)
        {
            XElement op;
            try
            {
                XDocument sobre = await XDocument.LoadAsync(ctx.Request.Body, LoadOptions.None, ctx.RequestAborted);
                op = sobre.Root.Element(Soap + "Body").Elements().First();
            }
            catch (Exception ex) when (ex is XmlException || ex is NullReferenceException || ex is InvalidOperationException)
            {
                await Falla(ctx, "Mensaje SOAP mal formado");
                return;
            }
            string accion = ctx.Request.Headers["SOAPAction"].ToString().Trim('"');
            try
            {
                switch (accion)
                {
                    case "http://digibox.com/AutenticarBasico":
                        if (!Entrar(Valor(op, "usuario"), Valor(op, "password")))
                            throw new Rechazo("300", "Usuario o contraseña incorrectos");
                        await Responder(ctx, new XElement(Digibox + "AutenticarBasicoResponse",
                            new XElement(Digibox + "AutenticarBasicoResult", registro.Token(Valor(op, "usuario")))));
                        return;
                    case "http://digibox.com/TimbrarXML":
                        Sesion(Valor(op, "tokenAutenticacion"));
                        XElement timbre = registro.Timbrar(Valor(op, "xmlComprobante"));
                        await Responder(ctx, new XElement(Digibox + "TimbrarXMLResponse",
                            new XElement(Digibox + "TimbrarXMLResult", timbre.ToString(SaveOptions.DisableFormatting))));
                        return;
                    case "http://digibox.com/CancelarCSD":
                        Sesion(Valor(op, "tokenAutenticacion"));
                        Registro.ValidarCsd(Convert.FromBase64String(Valor(op, "CSDCer")), Convert.FromBase64String(Valor(op, "CSDKey")), Valor(op, "password"));
                        await Responder(ctx, new XElement(Digibox + "CancelarCSDResponse",
                            new XElement(Digibox + "CancelarCSDResult", registro.Cancelar(Valor(op, "RFCEmisor"), Valores(op, "UUIDs")))));
                        return;
                    case "http://digibox.com.mx/ObtenerPeticionesPendientes":
                        await Pendientes(ctx, op);
                        return;
                    case "http://digibox.com.mx/ProcesarRespuestaAceptacionRechazo":
                        Sesion(Valor(op, "tokenAutenticacion"));
                        Registro.ValidarCsd(Convert.FromBase64String(Valor(op, "CSDCer")), Convert.FromBase64String(Valor(op, "CSDKey")), Valor(op, "password"));
                        XElement respuesta = registro.Responder(Valor(op, "rfcReceptor"), Valores(op, "UUIDs"), Valor(op, "aceptacion") == "true");
                        respuesta.Name = DigiboxMx + "ProcesarRespuestaAceptacionRechazoResult";
                        await Responder(ctx, new XElement(DigiboxMx + "ProcesarRespuestaAceptacionRechazoResponse", respuesta));
                        return;
                    case "http://wservicios/WSForcogsa/AutenticarRequest":
                        if (!Entrar(Valor(op, "usuario"), Valor(op, "contrasena")))
                            throw new Rechazo("300", "Usuario o contraseña incorrectos");
                        await Responder(ctx, new XElement(Forcogsa + "AutenticarResponse",
                            new XElement("return", new XElement("token", registro.Token(Valor(op, "usuario"))))));
                        return;
                    case "http://wservicios/WSForcogsa/TimbrarRequest":
                        await TimbrarForcogsa(ctx, op);
                        return;
                    case "http://wservicios/WSForcogsa/Cancelacion_1Request":
                        Sesion(Valor(op, "token"));
                        Registro.ValidarCsd(Convert.FromBase64String(Valor(op, "publicKey")), Convert.FromBase64String(Valor(op, "privateKey")), Valor(op, "password"));
                        await Responder(ctx, new XElement(Forcogsa + "Cancelacion_1Response",
                            new XElement("return", new XElement("acuse", registro.Cancelar(Valor(op, "rfcEmisor"), Valores(op, "folios"))))));
                        return;
                    case "http://tempuri.org/IConsultaCFDIService/Consulta":
                        await ConsultaSat(ctx, op);
                        return;
                    case "http://tempuri.org/RecibeCFD":
                        await Responder(ctx, new XElement(Tempuri + "RecibeCFDResponse",
                            new XElement(Tempuri + "RecibeCFDResult", RecibirDalvolio(Valor(op, "xml")).ToString(SaveOptions.DisableFormatting))));
                        return;
                    default:
                        await Falla(ctx, "Operación no disponible en el sustituto de timbrado: " + accion);
                        return;
                }
            }
            catch (Rechazo r)
            {
                await Falla(ctx, r.Codigo + " - " + r.Message);
            }
            catch (FormatException)
            {
                await Falla(ctx, "301 - XML mal formado: contenido base64 no válido");
            }
        }

        private void Sesion(string token)
        {
            if (!registro.TokenValido(token))
                throw new Rechazo("300", "Token de autenticación no válido");
        }

        private Task Pendientes(HttpContext ctx, XElement op)
        {
            string codigo;
            string[] uuids = new string[0];
            if (!registro.TokenValido(Valor(op, "tokenAutenticacion")))
                codigo = "300";
            else
            {
                uuids = registro.Pendientes(Valor(op, "rfcReceptor"));
                codigo = uuids.Length > 0 ? "1100" : "1101";
            }
            return Responder(ctx, new XElement(DigiboxMx + "ObtenerPeticionesPendientesResponse",
                new XElement(DigiboxMx + "ObtenerPeticionesPendientesResult",
                    new XElement(DigiboxMx + "CodEstatus", codigo),
                    new XElement(DigiboxMx + "UUID", uuids.Select(u => new XElement(DigiboxMx + "string", u))))));
        }

        /// <summary>
        /// Formas Digitales devuelve el CFDI completo con el timbre en su Complemento; un rechazo va en código y mensaje.
        /// </summary>
        private Task TimbrarForcogsa(HttpContext ctx, XElement op)
        {
            XElement resultado;
            try
            {
                Sesion(Valor(op, "token"));
                XElement timbre = registro.Timbrar(Valor(op, "cfd"));
                XElement cfdi = XElement.Parse(Valor(op, "cfd"));
                XElement complemento = cfdi.Element(Registro.Cfdi + "Complemento");
                if (complemento == null)
                    cfdi.Add(complemento = new XElement(Registro.Cfdi + "Complemento"));
                complemento.Add(timbre);
                resultado = new XElement("return", new XElement("cfdi", cfdi.ToString(SaveOptions.DisableFormatting)),
                    new XElement("codigo", "200"), new XElement("mensaje", "Comprobante timbrado satisfactoriamente"));
            }
            catch (Rechazo r)
            {
                resultado = new XElement("return", new XElement("codigo", r.Codigo), new XElement("mensaje", r.Message));
            }
            return Responder(ctx, new XElement(Forcogsa + "TimbrarResponse", resultado));
        }

        private Task ConsultaSat(HttpContext ctx, XElement op)
        {
            Timbre t = registro.Consultar(Valor(op, "expresionImpresa"), out string codigo);
            return Responder(ctx, new XElement(Tempuri + "ConsultaResponse",
                new XElement(Tempuri + "ConsultaResult",
                    new XAttribute(XNamespace.Xmlns + "a", AcuseSat),
                    new XElement(AcuseSat + "CodigoEstatus", codigo),
                    new XElement(AcuseSat + "EsCancelable", t == null ? string.Empty : registro.EsCancelable(t)),
                    new XElement(AcuseSat + "Estado", t == null ? "No Encontrado" : t.Estado),
                    new XElement(AcuseSat + "EstatusCancelacion", t == null ? string.Empty : t.EstatusCancelacion))));
        }

        /// <summary>
        /// Dalvolio guarda cada CFD timbrado que recibe (uno por UUID) y contesta su acuse AckErrorApplication.
        /// </summary>
        private XElement RecibirDalvolio(string xml)
        {
            string error;
            try
            {
                XElement cfdi = XElement.Parse(xml);
                string uuid = (string)cfdi.Descendants(Registro.Tfd + "TimbreFiscalDigital").FirstOrDefault()?.Attribute("UUID");
                string carpeta = Path.Combine(registro.Datos, "dalvolio");
                Directory.CreateDirectory(carpeta);
                string archivo = Path.Combine(carpeta, uuid + ".xml");
                if (cfdi.Name != Registro.Cfdi + "Comprobante" || uuid == null)
                    error = "El documento no es un CFDI timbrado";
                else if (File.Exists(archivo))
                    error = "El CFDI " + uuid + " ya fue recibido";
                else
                {
                    File.WriteAllText(archivo, xml);
                    return new XElement("AckErrorApplication", new XAttribute("documentStatus", "ACCEPTED"), new XAttribute("UUID", uuid));
                }
            }
            catch (XmlException)
            {
                error = "XML mal formado";
            }
            return new XElement("AckErrorApplication", new XAttribute("documentStatus", "REJECT"),
                new XElement("messageError", new XElement("errorDescription", new XElement("text", error))));
        }

        /// <summary>
        /// Consulta de RFC inscrito de Digibox: con la sesión, un RFC bien formado está inscrito; si no, 404.
        /// </summary>
        public IResult ConsultaRfc(string rfc, string token)
        {
            if (!registro.TokenValido(token))
                return Results.Text("Token de autenticación no válido", statusCode: 401);
            if (!Registro.RfcValido(rfc))
                return Results.Text("El RFC " + rfc + " no está inscrito en el padrón de contribuyentes", statusCode: 404);
            return Results.Json(new { rfc, inscrito = true });
        }
    }
}
