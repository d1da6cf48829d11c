namespace Miratix.Business.Contabilidad
{
	using Miratix.Business.Contabilidad.FormasDigitales.Servicios;
	using Miratix.Kernel.Business;
	using Chilkat;
	using System;
	using System.Linq;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.Xml;
	using System.Xml.Linq;

	/// <summary>
	/// Servicio de timbrado para el PAC Formas Digitales
	/// </summary>
	public class PAC_FormasDigitales : IPAC
	{
		#region Variables privadas

		/// <summary>
		/// Token held by this instance; each sign-in on it overwrites it for this instance only.
		/// </summary>
		private string _Token = string.Empty;

		#endregion

		#region Metodos privados

		/// <summary>
		/// Obtiene la configuración de la liga y el protocolo a ocupar en la creación del Endpoint
		/// </summary>
		/// <param name="url">Url para verificar si se trata de https o http</param>
		/// <returns></returns>
		private Binding GetServiceBindings(string url)
		{
			BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
			basicHttpBinding.MaxBufferSize = int.MaxValue;
			basicHttpBinding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
			basicHttpBinding.MaxReceivedMessageSize = int.MaxValue;
			basicHttpBinding.AllowCookies = true;

			// Substring test. Any URL containing "https" gets transport security, and anything
			// else is sent without it.
			if (url.Contains("https"))
			{
				basicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
			}

			return basicHttpBinding;
		}

		#endregion

		#region Metodos públicos

		/// <summary>
		/// Metodo para iniciar sesión a PAC Formas Digitales
		/// </summary>
		public void IniciarSesion(string rfc, string usuario, string password, string serviceUrl)
		{
			try
			{
				// Authenticates on every call and replaces any token already held.
				EndpointAddress endpointAddress = new EndpointAddress(serviceUrl);

				Binding serviceBindings = GetServiceBindings(serviceUrl);

				WSForcogsaClient wsForcogsa = new WSForcogsaClient(serviceBindings, endpointAddress);

				wsAutenticarResponse response = wsForcogsa.Autenticar(usuario, password);
				_Token = response.token;
			}
			catch (Exception ex)
			{
				throw new Exception("Error al iniciar sesión en el PAC Digibox", ex);
			}
		}

		/// <summary>
		/// Método para timbrar un comprobante fiscal
		/// </summary>
		/// <param name="comprobante"></param>
		/// <param name="serviceUrl"></param>
		public void Timbrar(ComprobanteFiscalInfo comprobante, string serviceUrl)
		{
			// Created outside the try, so a malformed URL throws unwrapped and leaves
			// ErrorTimbrado unset.
			EndpointAddress endpointAddress = new EndpointAddress(serviceUrl);

			Binding serviceBindings = GetServiceBindings(serviceUrl);

			WSForcogsaClient wsForcogsa = new WSForcogsaClient(serviceBindings, endpointAddress);

			try
			{
				var namespaceCfdi = (XNamespace)"http://www.sat.gob.mx/cfd/3";
				var namespaceTfd = (XNamespace)"http://www.sat.gob.mx/TimbreFiscalDigital";

				//Obtener el XML del nodo principal para timbrarlo - este paso es necesario para simplificar el XML del Comprobante Fiscal
				XElement cfdiPruebaC = XElement.Parse(comprobante.ContenidoXML);

				//Obtener el nodo de la addenda y removerlo del XML del CFD para poder timbrarlo
				XElement addenda = cfdiPruebaC.Element(namespaceCfdi + "Addenda");
				if (addenda != null)
				{
					addenda.Remove();
				}

				//Consumir servicio de timbrado - enviar XML y token
				wsTimbradoResponse response = wsForcogsa.Timbrar(cfdiPruebaC.ToString(), _Token);

				// A missing cfdi means the stamp was refused. The provider's code and message
				// become the error, which the catch below wraps.
				if (response.cfdi == null)
				{
					throw new BusinessException("Error " + response.codigo + " " + response.mensaje);
				}

				string xmlTimbrado = response.cfdi;

				//Obtener el XML del Timbrado
				XElement elementoTimbrado = XElement.Parse(xmlTimbrado);
				// This provider returns the whole stamped CFDI, so the TimbreFiscalDigital element
				// is taken from its Complemento. If either is absent, Element returns null and the
				// next call throws.
				elementoTimbrado = elementoTimbrado.Element(namespaceCfdi + "Complemento")
									.Element(namespaceTfd + "TimbreFiscalDigital");

				//Obtener el elemento Complemento del Comprobante Fiscal
				var complementoElementX = from el in cfdiPruebaC.Descendants(namespaceCfdi + "Complemento")
										  select el;

				//Obtener el primer elemento, ya que se puede regresar una colección por la naturaleza de la consulta
				XElement complementoElemento = complementoElementX.First();

				//Agregar el resultado devuelto del WS al elemento Complemento para obtener el XML CFD completo
				complementoElemento.Add(elementoTimbrado);

				//Incluir la addenda en el XML para regresar el XML completo
				cfdiPruebaC.Add(addenda);

				// The stamp element still belongs to the parsed reply, so Add placed a copy of it
				// in the comprobante's first Complemento.
				comprobante.ContenidoXML = cfdiPruebaC.ToString();

				comprobante.DocumentoXML = new XmlDocument();
				comprobante.DocumentoXML.LoadXml(comprobante.ContenidoXML);

				// Read after the XML is replaced. A missing required attribute leaves the new XML
				// in place while TimbreFiscal stays partly filled.
				comprobante.TimbreFiscal.Version = decimal.Parse(elementoTimbrado.Attribute("Version").Value);
				comprobante.TimbreFiscal.UUID = elementoTimbrado.Attribute("UUID").Value;
				comprobante.TimbreFiscal.Fecha = DateTime.Parse(elementoTimbrado.Attribute("FechaTimbrado").Value);
				comprobante.TimbreFiscal.RfcProvCertif = elementoTimbrado.Attribute("RfcProvCertif").Value;
				if (elementoTimbrado.Attribute("Leyenda") != null) comprobante.TimbreFiscal.Leyenda = elementoTimbrado.Attribute("Leyenda").Value;
				comprobante.TimbreFiscal.SelloCFD = elementoTimbrado.Attribute("SelloCFD").Value;
				comprobante.TimbreFiscal.NumeroCertificadoSAT = elementoTimbrado.Attribute("NoCertificadoSAT").Value;
				comprobante.TimbreFiscal.SelloSAT = elementoTimbrado.Attribute("SelloSAT").Value;
			}
			catch (Exception ex)
			{
				comprobante.ErrorTimbrado = ex.Message;
				throw new Exception(string.Format("Error al timbrar el comprobante fiscal. Cadena Original: {0}. Comprobante: {1}", comprobante.CadenaOriginal, comprobante.ContenidoXML), ex);
			}
		}

		/// <summary>
		/// Método para cancelar comprobantes fiscales
		/// </summary>
		/// <param name="folios"></param>
		/// <param name="rfcEmisor"></param>
		/// <param name="certificado"></param>
		/// <param name="serviceUrl"></param>
		public string Cancelar(string[] folios, string rfcEmisor, CFDCertificadoInfo certificado, string serviceUrl)
		{
			try
			{
				// The key is loaded to check that PasswordPK opens it. The strings encoded here
				// are not sent, because the service takes the raw certificate and key bytes.
				Cert cert = new Cert();
				cert.LoadFromBinary(certificado.Certificado.Content);

				PrivateKey privateKey = new PrivateKey();
				var respuesta = privateKey.LoadPkcs8Encrypted(certificado.LlavePrivada.Content, certificado.PasswordPK);
				if (!respuesta) throw new BusinessException("Error al cargar la llave privada del certificado.");

				Crypt2 crypt = new Crypt2();
				crypt.UnlockComponent("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
				String encoded = crypt.Encode(certificado.LlavePrivada.Content, "base64".ToLower());

				if (!respuesta) throw new BusinessException("Error al codificar la llave privada a base 64");

				string certEnc = cert.GetEncoded().Replace(Environment.NewLine, string.Empty);

				EndpointAddress endpointAddress = new EndpointAddress(serviceUrl);

				Binding serviceBindings = GetServiceBindings(serviceUrl);

				WSForcogsaClient wsForcogsa = new WSForcogsaClient(serviceBindings, endpointAddress);

				// The request time is local time without a zone offset, in yyyy-MM-ddTHH:mm:ss
				// form.
				wsCancelacionResponse response = wsForcogsa.Cancelacion_1(rfcEmisor, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), folios, certificado.Certificado.Content, certificado.LlavePrivada.Content, certificado.PasswordPK, _Token);

				return response.acuse;
			}
			catch (Exception ex)
			{
				throw new Exception("Error al cancelar los comprobantes fiscales.", ex);
			}
		}

		/// <summary>
		/// Consulta de RFC inscrito; no disponible en este PAC
		/// </summary>
		public string ConsultaRfcInscrito(string rfc, string serviceUrl)
		{
			// This provider offers only sign-in, stamping and cancellation. Every other operation
			// throws.
			throw new NotSupportedException("Operación no disponible para el PAC Formas Digitales");
		}

		/// <summary>
		/// Consulta de solicitudes de cancelación pendientes; no disponible en este PAC
		/// </summary>
		/// <param name="rfcReceptor"></param>
		/// <param name="serviceUrl"></param>
		/// <returns></returns>
		public string[] ObtenerPeticionesPendientes(string rfcReceptor, string serviceUrl)
		{
			throw new NotSupportedException("Operación no disponible para el PAC Formas Digitales");
		}

		/// <summary>
		/// Respuesta de aceptación o rechazo de cancelación; no disponible en este PAC
		/// </summary>
		/// <returns></returns>
		public string ProcesarRespuestaAceptacionRechazo(string[] folios, string rfcReceptor, bool aceptacion, CFDCertificadoInfo certificado, string serviceUrl)
		{
			throw new NotSupportedException("Operación no disponible para el PAC Formas Digitales");
		}

		/// <summary>
		/// Consulta de CFDI relacionados; no disponible en este PAC
		/// </summary>
		/// <param name="rfcEmisor"></param>
		/// <param name="uuid"></param>
		/// <param name="certificado"></param>
		/// <param name="serviceUrl"></param>
		/// <returns></returns>
		public string ConsultaRelacionados(string rfcEmisor, string uuid, CFDCertificadoInfo certificado, string serviceUrl)
		{
			throw new NotSupportedException("Operación no disponible para el PAC Formas Digitales");
		}

		#endregion

	}
}
