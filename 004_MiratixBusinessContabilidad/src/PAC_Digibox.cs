namespace Miratix.Business.Contabilidad
{
	using Miratix.Business.Contabilidad.Digibox.AceptacionRechazo;
	using Miratix.Business.Contabilidad.Digibox.Autenticacion;
	using Miratix.Business.Contabilidad.Digibox.Cancelacion;
	using Miratix.Business.Contabilidad.Digibox.Timbrado;
	using Miratix.Kernel.Business;
	using Miratix.Kernel.Common;
	using Chilkat;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.Text;
	using System.Xml;
	using System.Xml.Linq;
	using System.Xml.Serialization;

	/// <summary>
	/// Servicio de timbrado para el PAC Digibox
	/// </summary>
	public class PAC_Digibox : IPAC
    {
		#region Variables privadas

		/// <summary>
		/// Empty until sign-in succeeds. Every later call sends this token, so IniciarSesion must
		/// run first on the same instance.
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
			// All service clients use this binding. Limits are set to the maximum so a large
			// stamped XML or acuse is not rejected by the 64 KB default message size.
			BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
			basicHttpBinding.MaxBufferSize = int.MaxValue;
			basicHttpBinding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
			basicHttpBinding.MaxReceivedMessageSize = int.MaxValue;
			basicHttpBinding.AllowCookies = true;

			// This is a substring test. Any URL containing "https" gets transport (TLS) security,
			// and anything else is sent without security.
			if (url.Contains("https"))
			{
				basicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
			}

			return basicHttpBinding;
		}
		#endregion

		#region Metodos públicos

		/// <summary>
		/// Metodo para iniciar sesión a PAC Digibox
		/// </summary>
		public void IniciarSesion(string rfc,string usuario, string password, string serviceUrl)
		{
			try
			{
				// Signs in only while no token is held. Once it is set, later calls reuse it, even
				// with other credentials or another URL.
				if (_Token == string.Empty)
				{
					EndpointAddress endpointAddress = new EndpointAddress(serviceUrl);

					Binding serviceBindings = GetServiceBindings(serviceUrl);

					wsAutenticacionSoapClient wsAutenticacionSOAP = new wsAutenticacionSoapClient(serviceBindings, endpointAddress);
					//Llamar a servicio de autenticación
					this._Token = wsAutenticacionSOAP.AutenticarBasico(usuario, password);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Error al iniciar sesión en el PAC Digibox", ex);
			}
		}

		/// <summary>
		///  Obtiene el documento en formato texto plano con decalración XML, las instrucciones de procesamiento o las definiciones de tipos
		/// </summary>
		/// <param name="xmlDoc">XmlDocument: Document</param>
		/// <returns>String</returns>
		private String GetXmlString(XmlDocument xmlDoc)
		{
			StringBuilder sb = new StringBuilder();

			StringWriterWithEncoding stringWriterWithEncoding = new StringWriterWithEncoding(sb, new UTF8Encoding());

			xmlDoc.Save(stringWriterWithEncoding);

			string sResult = sb.ToString();

			return sResult;
		}

		/// <summary>
		/// Método para timbrar un comprobante fiscal
		/// </summary>
		/// <param name="comprobante"></param>
		/// <param name="serviceUrl"></param>
		public void Timbrar(ComprobanteFiscalInfo comprobante, string serviceUrl)
		{
			// The endpoint and client are created outside the try, so a malformed URL throws
			// unwrapped and leaves ErrorTimbrado unset.
			EndpointAddress endpointAddress = new EndpointAddress(serviceUrl);

			Binding serviceBindings = GetServiceBindings(serviceUrl);

			wsTimbradoSoapClient wsTimbradoSoapClient = new wsTimbradoSoapClient(serviceBindings, endpointAddress);

			try
			{
				// CFDI 3 namespace. Addenda and Complemento are looked up only under it.
				var xmlns = (XNamespace)"http://www.sat.gob.mx/cfd/3";

				//Obtener el XML del nodo principal para timbrarlo - este paso es necesario para simplificar el XML del Comprobante Fiscal
				XElement cfdiPruebaC = XElement.Parse(comprobante.ContenidoXML);

				//Obtener el nodo de la addenda y removerlo del XML del CFD para poder timbrarlo
				XElement addenda = cfdiPruebaC.Element(xmlns + "Addenda");
				// The addenda is left out of the document sent for stamping and is put back
				// afterwards as the last child of the root.
				if (addenda != null)
				{
					addenda.Remove();
				}

				//Consumir servicio de timbrado - enviar XML y token
				String xmlTimbrado = wsTimbradoSoapClient.TimbrarXML(cfdiPruebaC.ToString(), this._Token);

				//Obtener el XML del Timbrado
				XElement elementoTimbrado = XElement.Parse(xmlTimbrado);

				//Obtener el elemento Complemento del Comprobante Fiscal
				IEnumerable<XElement> complementoElementX = from el in cfdiPruebaC.Descendants(xmlns + "Complemento")
															select el;

				//Obtener el primer elemento, ya que se puede regresar una colección por la naturaleza de la consulta
				XElement complementoElemento = complementoElementX.First();

				//Agregar el resultado devuelto del WS al elemento Complemento para obtener el XML CFD completo
				complementoElemento.Add(elementoTimbrado);

				//Incluir la addenda en el XML para regresar el XML completo
				cfdiPruebaC.Add(addenda);

				// The stamp now sits in the first cfdi:Complemento, which must already exist or
				// First throws. Add ignores a null addenda, so a comprobante without one is
				// unchanged.
				comprobante.ContenidoXML = cfdiPruebaC.ToString();

				comprobante.DocumentoXML = new XmlDocument();
				comprobante.DocumentoXML.LoadXml(comprobante.ContenidoXML);

				// The service replies with the TimbreFiscalDigital element itself, so its
				// attributes are read from the root. All except Leyenda are required. A missing
				// one throws here, after ContenidoXML and DocumentoXML were already replaced.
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
				// The message is kept on the comprobante for the caller. The wrapping exception
				// carries the original string and the XML as it stood at the failure.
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
				// The key is loaded only to check that PasswordPK opens it. What is sent is the
				// original encrypted key file in base64, plus the password.
				Cert cert = new Cert();
				cert.LoadFromBinary(certificado.Certificado.Content);

				PrivateKey privateKey = new PrivateKey();
				var respuesta = privateKey.LoadPkcs8Encrypted(certificado.LlavePrivada.Content, certificado.PasswordPK);
				if (!respuesta) throw new BusinessException("Error al cargar la llave privada del certificado.");

				Crypt2 crypt = new Crypt2();
				crypt.UnlockComponent("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
				String encoded = crypt.Encode(certificado.LlavePrivada.Content, "base64".ToLower());

				if (!respuesta) throw new BusinessException("Error al codificar la llave privada a base 64");

				// GetEncoded gives the certificate in base64. Line breaks are removed so the
				// service gets one continuous string.
				string certEnc = cert.GetEncoded().Replace(Environment.NewLine, string.Empty);

				EndpointAddress endpointAddress = new EndpointAddress(serviceUrl);

				Binding serviceBindings = GetServiceBindings(serviceUrl);

				wsCancelacionSoapClient wsCancelacionSOAP = new wsCancelacionSoapClient(serviceBindings, endpointAddress);

				// The provider's reply is returned as is, without checking its status.
				return wsCancelacionSOAP.CancelarCSD(certEnc, encoded, certificado.PasswordPK, rfcEmisor, folios, _Token);
			}
			catch (Exception ex)
			{
				throw new Exception("Error al cancelar los comprobantes fiscales.", ex);
			}
		}

		/// <summary>
		/// serviceUrl is a format string: {0} takes the RFC and {1} the session token. Failures
		/// come back as text starting with "Error: " instead of an exception, and only WebException
		/// is caught.
		/// </summary>
		public string ConsultaRfcInscrito(string rfc, string serviceUrl)
		{
			string result = string.Empty;

			WebRequest request = WebRequest.Create(string.Format(serviceUrl, rfc, this._Token));
			request.Method = "GET";

			try
			{
				var response = request.GetResponse() as HttpWebResponse;
				if (response.StatusCode == HttpStatusCode.OK)
				{
					using (Stream responseStream = response.GetResponseStream())
					{
						StreamReader reader = new StreamReader(responseStream, Encoding.UTF8);
						result = reader.ReadToEnd();
					}
				}
				else
				{
					result = "Status Code: " + response.StatusCode + ", Status Description: " + response.StatusDescription;
					result = "Error: " + result;
				}

			}
			catch (WebException ex)
			{
				// No response means the request never got an HTTP answer. Otherwise the body the
				// server sent with the error status is returned.
				if (ex.Response == null)
				{
					result = "Error: " + ex.Message;
				}
				else
				{
					using (Stream stream = ex.Response.GetResponseStream())
					{
						using (StreamReader reader = new StreamReader(stream))
						{
							result = "Error: " + reader.ReadToEnd();
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Invocar el método de consulta o listado de solicitudes de cancelación para que el PAC 
		/// regrese las solicitudes de cancelación pendientes por revisión para el RFC Receptor,
		/// el cual es definido en el parámetro rfcReceptor
		/// </summary>
		/// <param name="rfcReceptor"></param>
		/// <param name="serviceUrl"></param>
		/// <returns></returns>
		public string[] ObtenerPeticionesPendientes(string rfcReceptor, string serviceUrl)
		{
			try
			{
				EndpointAddress endpointAddress = new EndpointAddress(serviceUrl);
				Binding serviceBindings = GetServiceBindings(serviceUrl);
				AceptacionRechazoSoapClient client = new AceptacionRechazoSoapClient(serviceBindings, endpointAddress);

				AcusePeticionesPendientes result = client.ObtenerPeticionesPendientes(rfcReceptor, _Token);

				// The code is compared as text, so it is trimmed first. 1101 is taken as no
				// pending requests and yields an empty array rather than an error.
				switch (result.CodEstatus.Trim())
				{
					case "1100": //Respuesta exitosa
						return result.UUID;
					case "1101":
						return new string[0];
					case "300":
						throw new BusinessException("Usuario No Válido");
					case "301":
						throw new BusinessException("XML Mal Formado");
					default:
						throw new BusinessException("Error al procesar la respuesta bajo el código " + result.CodEstatus);
				}

			}
			catch (BusinessException bex)
			{
				// Business errors pass through with their status text, and everything else is
				// wrapped below.
				throw bex;
			}
			catch (Exception ex)
			{
				throw new Exception("Error al obtener las peticiones pendientes de cancelación", ex);
			}
		}

		/// <summary>
		/// Invocar el método de procesar respuesta, para que el PAC tome en cuenta la decisión
		/// del receptor ya sea aceptar o rechazar la petición de cancelación de sus folios CFDi.
		/// </summary>
		/// <returns></returns>
		public string ProcesarRespuestaAceptacionRechazo(string[] folios, string rfcReceptor, bool aceptacion, CFDCertificadoInfo certificado, string serviceUrl)
		{
			try
			{
				// Same certificate and key preparation as Cancelar: the key file is sent in base64
				// and the certificate as a single base64 line.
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

				AceptacionRechazoSoapClient client = new AceptacionRechazoSoapClient(serviceBindings, endpointAddress);

				AcuseAceptacionRechazo result = client.ProcesarRespuestaAceptacionRechazo(certEnc, encoded, certificado.PasswordPK, rfcReceptor, folios, aceptacion, _Token);

				return this.SerializeAcuse<AcuseAceptacionRechazo>(result);
			}
			catch (Exception ex)
			{
				throw new Exception("Error al obtener las peticiones pendientes de cancelación", ex);
			}
		}

		/// <summary>
		/// Método para consutlar los CFB relacionados con un UUID
		/// </summary>
		/// <param name="rfcEmisor"></param>
		/// <param name="uuid"></param>
		/// <param name="certificado"></param>
		/// <param name="serviceUrl"></param>
		/// <returns></returns>
		public string ConsultaRelacionados(string rfcEmisor, string uuid, CFDCertificadoInfo certificado, string serviceUrl)
		{
			try
			{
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
				// Related invoices are queried through the cancellation service client.
				wsCancelacionSoapClient client = new wsCancelacionSoapClient(serviceBindings, endpointAddress);

				ConsultaRelacionados result = client.ProcesarRespuestaConsultaRelacionado(certEnc, encoded, certificado.PasswordPK, rfcEmisor, uuid, _Token);

				return this.SerializeAcuse<ConsultaRelacionados>(result);
			}
			catch (Exception ex)
			{
				throw new Exception("Error al obtener los comprobantes relacionados", ex);
			}
		}

		/// <summary>
		/// Serializa un acuse de cancelación en formato XML
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="element"></param>
		/// <returns></returns>
		private string SerializeAcuse<T>(T element)
		{
			try
			{
				// StringWriter is UTF-16, so the XML declaration reads encoding="utf-16".
				StringWriter stringWriter = new StringWriter();
				XmlSerializer xmlSerilizer = new XmlSerializer(typeof(T));
				xmlSerilizer.Serialize(stringWriter, element);
				return stringWriter.ToString();
			}
			catch (Exception ex)
			{
				throw new Exception("Error al serializar el acuse", ex);
			}
		}

		#endregion
	}
}
