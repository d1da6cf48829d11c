/*
 * Handles electronic tax receipts (CFDI): it reads their XML into ComprobanteFiscalInfo objects,
 * builds and signs new ones, has them stamped by a PAC, cancels them, checks their status with the
 * SAT, renders them to PDF and stores them through stored procedures. Parse is the hub: GetDetail
 * calls it on every load, so stored XML is always re-read through converters picked by the version
 * attributes. The usual order is Generar (validate, take a folio, sign, Update), then Timbrar
 * (refused once a UUID exists), then Cancelar. Server.Cache holds the type lists, the compiled
 * XSLT and the PAC instances. Every database call uses the Connection and Transaction given to the
 * constructor, except LogErrorTimbrado, which opens its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Text;
using System.Linq;
using System.Xml.Serialization;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Tracing;
using Miratix.Kernel.Queue;
using System.Xml.Xsl;
using System.Xml.XPath;
using Miratix.Business.Contabilidad.SAT.Validacion;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Reflection;
using Miratix.Business.Contabilidad.ComprobanteFiscal;
using Miratix.Business.Utils.Barcode;
using Miratix.Kernel.Printing;
using Microsoft.Reporting.WebForms;
using Miratix.Business.Contabilidad.Nomina;
using Miratix.Business.Contabilidad.Datasets;
using Miratix.Kernel.General;
using Miratix.Business.Utils;
using Miratix.Business.Contabilidad.Properties;
using Newtonsoft.Json;
using System.Net.Mail;
using static Miratix.Business.Contabilidad.Datasets.InformesDS;
using FileInfo = Miratix.Kernel.Business.FileInfo;

namespace Miratix.Business.Contabilidad
{
	/// <summary>
	/// Document service for receipts, bound to the Accounting.Comprobantes header table and the
	/// ComprobantesDet detail table through the base constructor. Most public methods wrap any
	/// failure in a BusinessException with a Spanish message. Some methods rethrow a
	/// BusinessException unchanged, so the caller sees the innermost message.
	/// </summary>
	public class ComprobanteFiscalService : DocumentService<ComprobanteFiscalInfo, ComprobanteFiscalDetail>
	{
		#region "Metodos generales"

		/// <summary>
		/// Returns the boolean that the Accounting function gives for the UUID. The scalar is cast
		/// straight to bool, so a null or non-boolean result fails the cast. That failure, like a
		/// database error, reaches the caller as the wrapped BusinessException.
		/// </summary>
		public bool ExistsUUID(string UUID)
		{
			try
			{
				FunctionSQL fx = new FunctionSQL("Accounting", "fxComprobanteUUIDExists", this.Connection, this.Transaction);
				fx.Parameters.Add("@UUID", DbType.String).Value = UUID;
				return (bool)fx.GetScalar();
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al verificar la existencia del comprobante fiscal.", exception);
			}
		}

		/// <summary>
		/// Returns the catalog of receipt types. The list is read from the database at most once
		/// per day, then served from Server.Cache under a fixed key. GetTipoComprobante and Update
		/// search this list.
		/// </summary>
		public List<TipoComprobanteInfo> LoadTiposComprobante()
		{
			List<TipoComprobanteInfo> list = null;
			String cacheItem = "Accounting_TiposComprobante";

			// On a cache hit the stored list is returned with no database call, so the try/catch
			// below only guards the miss path.
			if (Server.Cache.Contains(cacheItem))
			{
				list = (List<TipoComprobanteInfo>)Server.Cache[cacheItem];
			}
			else
			{
				try
				{
					FunctionSQL function = new FunctionSQL("Accounting",
						"fxComprobantesTipos",
						this.Connection,
						this.Transaction);

					DataTable dt = function.GetTable();
					list = dt.ToList<TipoComprobanteInfo>();
					// The catalog is cached for one day from this add. New types in the table stay
					// invisible until the entry expires or is removed.
					Server.Cache.Add(cacheItem, list, TimeSpan.FromDays(1));
				}
				catch (Exception exception)
				{
					throw new BusinessException("Error al cargar la lista de tipos de comprobante.", exception);
				}
			}
			return list;
		}

		/// <summary>
		/// Same cache-or-load pattern as LoadTiposComprobante, for relation types between receipts,
		/// under its own key. GetTipoRelacion searches the result.
		/// </summary>
		public List<TipoRelacionInfo> LoadTiposRelacion()
		{
			List<TipoRelacionInfo> list = null;
			String cacheItem = "Accounting_TiposRelacion";

			if (Server.Cache.Contains(cacheItem))
			{
				list = (List<TipoRelacionInfo>)Server.Cache[cacheItem];
			}
			else
			{
				try
				{
					FunctionSQL function = new FunctionSQL("Accounting",
						"fxTiposRelacion",
						this.Connection,
						this.Transaction);

					DataTable dt = function.GetTable();
					list = dt.ToList<TipoRelacionInfo>();
					Server.Cache.Add(cacheItem, list, TimeSpan.FromDays(1));
				}
				catch (Exception exception)
				{
					throw new BusinessException("Error al cargar la lista de tipos de relación entre comprobantes.", exception);
				}
			}
			return list;
		}

		/// <summary>
		/// Fills an existing ComprobanteFiscalInfo from raw CFDI XML. Order: read the root version,
		/// build the base receipt with the matching converter, then load each complement (stamp,
		/// local taxes, payroll, payments) only when its version is above zero, then the addenda.
		/// Finally it keeps the text, the parsed document and a file descriptor. Any failure,
		/// including an unknown version, becomes one "Error al analizar" BusinessException.
		/// </summary>
		public virtual void Parse(string xml, ComprobanteFiscalInfo comprobante)
		{
			try
			{
				XmlDocument xmlComprobante = new XmlDocument();
				// LoadXml throws on malformed text; the outer catch turns that into the parse
				// error.
				xmlComprobante.LoadXml(xml);

				// GetVersion throws when the root has neither Version nor version. A document with
				// no version therefore fails here before any converter runs.
				decimal version = GetVersion(xmlComprobante);
				decimal versionTimbre = GetVersionTimbre(version, xmlComprobante);
				String ns_cfd_3 = "http://www.sat.gob.mx/cfd/3";

				XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlComprobante.NameTable);
				nsManager.AddNamespace("cfdi", ns_cfd_3);

				// Only 3.2 and 3.3 have converters. Any other version throws from GetCFDConverter,
				// and the receipt object is left as it was.
				ComprobanteConverter cfdConverter = GetCFDConverter(version, nsManager);
				cfdConverter.Convert(xmlComprobante, ref comprobante);

				// GetVersionTimbre returns 0 when no TimbreFiscalDigital node exists, so unstamped
				// XML skips the stamp and QR steps entirely.
				if (versionTimbre > 0)
				{
					TimbreConverter timbreConverter = GetTimbreConverter(versionTimbre, nsManager);
					timbreConverter.CargarTimbreFiscal(comprobante.TimbreFiscal, xmlComprobante);
					// The QR image is built only after the stamp is loaded, because GetQrString
					// needs the UUID from the stamp as well as the seal.
					comprobante.QrCode = GetQrCode(comprobante);
				}

				// Local taxes, payroll and payments follow the same rule as the stamp: the getter
				// returns 0 when the complement node is missing, and the complement object is
				// created only when the version is positive.
				decimal versionImpuestosLocales = GetVersionImpuestosLocales(version, xmlComprobante);

				if (versionImpuestosLocales > 0)
				{
					comprobante.ImpuestosLocales = new ImpuestosLocalesInfo();
					ImpuestosLocalesConverter impuestosConverter = GetImpuestosLocalesConverter(versionImpuestosLocales, nsManager);
					impuestosConverter.CargarImpuestos(comprobante.ImpuestosLocales, xmlComprobante);
				}

				// Payroll is looked up only in the nomina12 namespace. A payroll complement in
				// another namespace gives version 0 and is not loaded.
				decimal versionNomina = GetVersionNomina(version, xmlComprobante);

				if (versionNomina > 0)
				{
					comprobante.Nomina = new Miratix.Business.Contabilidad.Nomina.NominaInfo();
					NominaConverter nominaConverter = GetNominaConverter(versionNomina, nsManager);
					nominaConverter.CargarComplementoNomina(comprobante.Nomina, xmlComprobante);
				}

				// GetVersionPago swallows its own errors and returns 0, so a payment complement
				// with an unreadable Version is skipped silently, not reported.
				decimal versionPago = GetVersionPago(version, xmlComprobante);

				if (versionPago > 0)
				{
					comprobante.Pago = new List<global::Miratix.Business.Contabilidad.ComprobanteFiscal.PagoInfo>();
					PagoConverter pagoConverter = GetPagoConverter(versionPago, nsManager);
					pagoConverter.CargarComplementoPago(comprobante, xmlComprobante);
				}

				// The addenda is looked up as a direct child of the root in the CFDI 3 namespace.
				XmlElement xmlAdenda = (XmlElement)xmlComprobante.SelectSingleNode("/cfdi:Comprobante/cfdi:Addenda", nsManager);

				if (xmlAdenda != null)
				{
					AdendaConverter converter = GetAdendaConverter(xmlAdenda, nsManager);

					if (converter != null)
					{
						// The converter decides the addenda type through CreateInstance and then
						// fills it. When GetAdendaConverter returns null, Addenda keeps whatever
						// value it had.
						comprobante.Addenda = converter.CreateInstance();
						converter.CargarAdenda(comprobante.Addenda, xmlAdenda, nsManager);
					}
				}

				// Strips a leading XML declaration before keeping the text. For example, an input
				// that starts with the declaration and then the root element yields only the root
				// element's markup: IndexOf finds the first "?>", Substring skips its two
				// characters, and Trim removes the line break. Input without a declaration is kept
				// unchanged.
				if (xml.StartsWith("<?xml"))
				{
					Int32 firstIndex = xml.IndexOf("?>");
					comprobante.ContenidoXML = xml.Substring(firstIndex + 2).Trim();
				}
				else
					comprobante.ContenidoXML = xml;

				comprobante.DocumentoXML = xmlComprobante;

				// A file descriptor is created only when there is none or its ID is empty. A
				// receipt loaded by GetDetail already has its stored file, so re-parsing does not
				// replace that link. The owner is "CFD_" followed by the current year and month.
				if (comprobante.Archivo == null || comprobante.Archivo.ID == Guid.Empty)
				{
					comprobante.Archivo = new FileInfo("xml", "CFD_" + DateTime.Today.ToString("yyyyMM"));
					comprobante.Archivo.Content = Encoding.UTF8.GetBytes(comprobante.ContenidoXML);
					comprobante.Archivo.Extension = "xml";
				}

			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al analizar el documento xml.", exception);
			}
		}

		/// <summary>
		/// Convenience overload that parses into a new receipt object and returns it. Errors come
		/// from the main Parse.
		/// </summary>
		public ComprobanteFiscalInfo Parse(string xml)
		{
			ComprobanteFiscalInfo comprobante = new ComprobanteFiscalInfo();
			this.Parse(xml, comprobante);
			return comprobante;
		}

		/// <summary>
		/// Binding for the SAT query client: unlimited buffer, reader quotas and message size
		/// (2147483647 is int.MaxValue), so large responses are not rejected.
		/// </summary>
		private Binding GetValidationServiceBinding()
		{
			BasicHttpBinding binding = new BasicHttpBinding();
			binding.MaxBufferSize = int.MaxValue;
			// XmlDictionaryReaderQuotas.Max lifts the depth, string-length and array-length limits
			// that would otherwise reject large SOAP replies.
			binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
			binding.MaxReceivedMessageSize = 2147483647;
			binding.AllowCookies = true;
			// Transport security makes WCF require an https endpoint address, so the configured
			// UrlConsultaCFDI must use https.
			binding.Security.Mode = BasicHttpSecurityMode.Transport;
			return binding;
		}

		/// <summary>
		/// Finds the receipt ID for a UUID with an Accounting function, then loads the full receipt
		/// through GetDetail. Only the first row is used if several match.
		/// </summary>
		public virtual ComprobanteFiscalInfo GetDetailByUUID(string uuid)
		{
			try
			{
				FunctionSQL fx = new FunctionSQL("Accounting", "fxComprobanteFiscalByUUID", this.Connection, this.Transaction);
				fx.Parameters.Add("@UUID", DbType.String).Value = uuid;
				DataTable dt = fx.GetTable();

				// With no rows, the not-found exception below is thrown inside the try. The catch
				// then wraps it again, so callers get "Error al cargar..." with the not-found
				// message as the inner exception.
				if (dt.Rows.Count > 0)
				{
					DataRow row = dt.Rows[0];
					String identity = row["IdComprobante"].ToString();
					ComprobanteFiscalInfo comprobante = this.GetDetail(identity);
					return comprobante;
				}

				// uuid.ToString() on a null UUID would throw here. That error is wrapped by the
				// same catch.
				throw new BusinessException("No se encontró un comprobante fiscal con UUID: " + uuid.ToString());
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al cargar el comprobante con folio fiscal: " + uuid.ToString(), exception);
			}
		}

		/// <summary>
		/// Same lookup-then-GetDetail pattern as GetDetailByUUID, keyed by series, folio and
		/// company. The not-found case is likewise wrapped twice.
		/// </summary>
		public virtual ComprobanteFiscalInfo GetDetailBySerieFolio(string serie, long folio, int idEmpresa)
		{
			try
			{
				FunctionSQL fx = new FunctionSQL("Accounting", "fxComprobanteFiscalBySerieFolio", this.Connection, this.Transaction);
				fx.Parameters.Add("@Serie", DbType.String).Value = serie;
				fx.Parameters.Add("@Folio", DbType.Int64).Value = folio;
				fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				DataTable dt = fx.GetTable();

				if (dt.Rows.Count > 0)
				{
					DataRow row = dt.Rows[0];
					String identity = row["IdComprobante"].ToString();
					ComprobanteFiscalInfo comprobante = this.GetDetail(identity);
					return comprobante;
				}

				throw new BusinessException("No se encontró un comprobante fiscal " + serie + " - " + folio);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al cargar el comprobante fiscal: " + serie + " - " + folio, exception);
			}
		}

		/// <summary>
		/// Returns the stored XML text of a receipt. The Accounting function gives the file GUID,
		/// FileService gives the bytes, and the bytes are decoded as UTF-8. Unlike GetDetail it
		/// does not parse anything.
		/// </summary>
		public String GetXml(String idComprobante)
		{
			try
			{
				FunctionSQL fx = new FunctionSQL("Accounting", "fxComprobanteArchivo", this.Connection, this.Transaction);
				fx.Parameters.Add("@IdComprobante", DbType.String).Value = idComprobante;
				// The scalar is cast directly to Guid; a missing receipt or DBNull fails the cast
				// and is reported through the wrapped exception.
				Guid fileID = (Guid)fx.GetScalar();

				FileService file = new FileService(this.SessionID,
					this.Connection,
					this.Transaction);

				byte[] data = file.GetContent(fileID);

				UTF8Encoding encoding = new UTF8Encoding();
				String xml = encoding.GetString(data);
				return xml;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener el contenido xml del comprobante fiscal: " +
					idComprobante, exception);
			}
		}

		/// <summary>
		/// Builds a download link to the stored XML. It loads the full receipt, so the XML is
		/// parsed as a side effect.
		/// </summary>
		public FileLink GetXmlFile(String idComprobante)
		{
			try
			{
				ComprobanteFiscalInfo comprobante = this.GetDetail(idComprobante);

				FileLink fileLink = new FileLink();

				// The file name is the series followed by the folio, for example series "A" and
				// folio 125 give "A125.xml". An empty series gives just "125.xml".
				fileLink.FileName = comprobante.Serie +
					comprobante.Folio.ToString() + ".xml";
				fileLink.Uri = comprobante.Archivo.FileUri;

				return fileLink;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener el Uri del archivo xml asociado al comprobante: " + idComprobante, exception);
			}
		}

		/// <summary>
		/// Loads the receipt only to obtain its file ID, then replaces the stored XML content
		/// through the other overload.
		/// </summary>
		public void UpdateXml(String idComprobante, String xml)
		{
			try
			{
				ComprobanteFiscalInfo comprobante = this.GetDetail(idComprobante);
				this.UpdateXml(comprobante, xml);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar el contenido xml del comprobante. ID: " +
					idComprobante, exception);
			}
		}

		/// <summary>
		/// Overwrites the bytes of the existing file in place. The file ID stays the same, so the
		/// receipt row keeps pointing at it and no database column of the receipt changes.
		/// </summary>
		public void UpdateXml(ComprobanteFiscalInfo comprobante, String xml)
		{
			try
			{
				UTF8Encoding encoding = new UTF8Encoding();
				byte[] data = encoding.GetBytes(xml);

				FileService file = new FileService(this.SessionID,
					this.Connection,
					this.Transaction);

				// Archivo must already carry the ID of a saved file. For a receipt built by Parse
				// on new XML the ID is whatever the FileInfo constructor assigned.
				file.Update(comprobante.Archivo.ID, data);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar el contenido xml del comprobante. ID: " +
					comprobante.Identity, exception);
			}
		}

		#region "Generar XML y Timbrar del comprobante fiscal"

		/// <summary>
		/// Pre-check run by Generar and RegeneraXML before any folio is taken. It throws a
		/// BusinessException on the first missing required field. A null field fails on Trim with a
		/// NullReferenceException, which the callers also wrap.
		/// </summary>
		private void Validate(ComprobanteFiscalInfo comprobante)
		{
			if (comprobante.LugarExpedicion.Trim() == string.Empty)
				throw new BusinessException("No se estableció el lugar de expedición del comprobante fiscal.");
			if (comprobante.Emisor.RFC.Trim() == string.Empty)
				throw new BusinessException("No se estableció rfc del emisor.");
			// A regime of "0" counts as unset as well as an empty one, so a default numeric value
			// is rejected.
			if (comprobante.Emisor.RegimenFiscal.Trim() == string.Empty || comprobante.Emisor.RegimenFiscal == "0")
				throw new BusinessException("No se estableció el régimen fiscal del emisor.");
			if (comprobante.Receptor.RFC.Trim() == string.Empty)
				throw new BusinessException("No se estableció el rfc del receptor.");
			if (comprobante.Receptor.UsoCFDI.Trim() == string.Empty)
				throw new BusinessException("No se estableció el atributo Uso de CFDI del receptor.");
			// Rejects a total below the total of transferred taxes. For example, total 100 with
			// transferred taxes 116 fails; equal values pass.
			if (comprobante.Total < comprobante.Impuestos.TotalTraslados)
				throw new BusinessException("El monto total del comprobante no puede ser menor al impuesto de la misma.");
			// The lambda throws on the first concept missing its product or unit key, so only that
			// concept is named in the message even if others are also missing keys.
			comprobante.Details.ForEach(concepto =>
			{
				if (concepto.ClaveSAT.Trim() == string.Empty)
					throw new BusinessException("El concepto: " + concepto.Codigo + "-" + concepto.Descripcion + " no tiene asignado la clave fiscal de productos y servicios.");
				if (concepto.ClaveUnidadMedida.Trim() == string.Empty)
					throw new BusinessException("El concepto: " + concepto.Codigo + "-" + concepto.Descripcion + " no tiene asignado la clave fiscal de la unidad de medida.");
			});
		}

		/// <summary>
		/// Generates with the receipt date set to the current UTC time minus two hours. For
		/// example, at 18:00 UTC the receipt date becomes 16:00 with a zero offset.
		/// </summary>
		public virtual ComprobanteFiscalInfo Generar(Int32 idSerie, ComprobanteFiscalInfo comprobante)
		{
			return this.Generar(idSerie, comprobante, DateTimeOffset.UtcNow.AddHours(-2));
		}

		/// <summary>
		/// Builds, signs and saves a new receipt. In order: validate, load the series and its
		/// certificate, embed the certificate, take a folio, set date, version 3.3 and issuer flag,
		/// default the currency, let the addenda read the receipt, render the XML, compute the
		/// original string and the seal, then render the XML again so it carries them, and store
		/// everything through Update. Stamping is a separate later step (Timbrar).
		/// </summary>
		public virtual ComprobanteFiscalInfo Generar(Int32 idSerie, ComprobanteFiscalInfo comprobante, DateTimeOffset fechaComprobante)
		{
			ComprobanteFiscalInfo comprobanteGenerado = null;

			try
			{
				this.Validate(comprobante);

				SerieFiscalService serieService = new SerieFiscalService(this.SessionID,
					this.Connection,
					this.Transaction);

				// The series and its certificate both come from service caches, keyed by series ID
				// and certificate ID.
				SerieFiscalInfo serie = serieService.GetDetailFromCache(idSerie);

				CFDCertificadoService cfdCertificadoService = new CFDCertificadoService(this.SessionID,
					this.Connection,
					this.Transaction);

				CFDCertificadoInfo cfdCertificado = cfdCertificadoService.GetDetailFromCache(serie.IdCFDCertificado);


				Chilkat.Cert certificado = new Chilkat.Cert();
				certificado.LoadFromBinary(cfdCertificado.Certificado.Content);
				// GetEncoded gives the certificate as base64. The line breaks are removed so the
				// value fits in a single XML attribute.
				comprobante.Certificado = certificado.GetEncoded().Replace(Environment.NewLine, string.Empty);
				comprobante.NumeroCertificado = cfdCertificado.NumeroSerie;
				comprobante.IdSerie = idSerie;
				// The folio is requested from the series before the XML is built, because it is
				// part of the signed content.
				comprobante.Folio = serieService.CrearFolio(idSerie);
				comprobante.Fecha = fechaComprobante;
				comprobante.Version = 3.3M;
				comprobante.Serie = serie.Code;
				comprobante.Emitido = true;
				SetDivisa(comprobante);
				IncrustrarAddenda(comprobante);

				// First rendering: it does not yet hold the seal, and the original string is
				// computed from it.
				comprobante.DocumentoXML = comprobante.GetAsXmlDocument();

				// The original string comes from the XSLT transform of the unsigned document. Any
				// field changed after this point and before the second rendering would no longer
				// match the seal.
				comprobante.CadenaOriginal = GenerarCadenaOriginal(comprobante.DocumentoXML, comprobante.IdSucursal);
				// At this point TimbreFiscal holds no stamp yet, so this string is provisional.
				// Timbrar rebuilds it after stamping.
				comprobante.CadenaOriginalTimbre = GenerarCadenaOriginalTimbre(comprobante);
				// The seal signs the original string with the certificate's private key, using the
				// stored password. A wrong password makes GenerarSelloDigital throw and nothing is
				// saved.
				comprobante.Sello = GenerarSelloDigital(comprobante.CadenaOriginal, cfdCertificado.LlavePrivada.Content, cfdCertificado.PasswordPK);
				// A branch of 0 takes the certificate's branch. This happens after the original
				// string, so it does not alter the signed content.
				if (comprobante.IdSucursal == 0)
					comprobante.IdSucursal = cfdCertificado.IdBranch;

				#region "Regeneramos el xml para asígnale la cadena, el sello y el certificado"

				// Second rendering, now with Sello, Certificado and NumeroCertificado set.
				// ContenidoXML is the text that Update saves as a new file.
				comprobante.DocumentoXML = comprobante.GetAsXmlDocument();
				comprobante.ContenidoXML = comprobante.GetAsXmlString(comprobante.DocumentoXML);

				#endregion

				// Update creates the file and writes the header, taxes, relations, payments and
				// payroll rows, then activates the document.
				comprobanteGenerado = Update(comprobante);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al generar el comprobante fiscal.", exception);
			}

			return comprobanteGenerado;
		}
		/// <summary>
		/// Rebuilds and re-signs the XML of an existing receipt the same way Generar does,
		/// including a new folio and date. It then saves the XML as a new file and repoints the
		/// receipt given by IdComprobante at it. Unlike Generar it does not call Update, so only
		/// the file reference changes in the receipt row here.
		/// </summary>
		public void RegeneraXML(Int32 idSerie, ComprobanteFiscalInfo comprobante, DateTimeOffset fechaComprobante, string IdComprobante)
		{
			try
			{
				this.Validate(comprobante);

				SerieFiscalService serieService = new SerieFiscalService(this.SessionID,
					this.Connection,
					this.Transaction);

				SerieFiscalInfo serie = serieService.GetDetailFromCache(idSerie);

				CFDCertificadoService cfdCertificadoService = new CFDCertificadoService(this.SessionID,
					this.Connection,
					this.Transaction);

				CFDCertificadoInfo cfdCertificado = cfdCertificadoService.GetDetailFromCache(serie.IdCFDCertificado);

				Chilkat.Cert certificado = new Chilkat.Cert();
				certificado.LoadFromBinary(cfdCertificado.Certificado.Content);
				comprobante.Certificado = certificado.GetEncoded().Replace(Environment.NewLine, string.Empty);
				comprobante.NumeroCertificado = cfdCertificado.NumeroSerie;
				comprobante.IdSerie = idSerie;
				// A new folio is drawn here too, so the regenerated XML carries a different folio
				// from the first one. The procedure below only receives the file ID.
				comprobante.Folio = serieService.CrearFolio(idSerie);
				comprobante.Fecha = fechaComprobante;
				comprobante.Version = 3.3M;
				comprobante.Serie = serie.Code;
				comprobante.Emitido = true;
				SetDivisa(comprobante);
				IncrustrarAddenda(comprobante);

				comprobante.DocumentoXML = comprobante.GetAsXmlDocument();

				comprobante.CadenaOriginal = GenerarCadenaOriginal(comprobante.DocumentoXML, comprobante.IdSucursal);
				comprobante.CadenaOriginalTimbre = GenerarCadenaOriginalTimbre(comprobante);
				comprobante.Sello = GenerarSelloDigital(comprobante.CadenaOriginal, cfdCertificado.LlavePrivada.Content, cfdCertificado.PasswordPK);
				if (comprobante.IdSucursal == 0)
					comprobante.IdSucursal = cfdCertificado.IdBranch;

				#region "Regeneramos el xml para asígnale la cadena, el sello y el certificado"

				comprobante.DocumentoXML = comprobante.GetAsXmlDocument();
				comprobante.ContenidoXML = comprobante.GetAsXmlString(comprobante.DocumentoXML);

				#endregion

				// CreateFile always saves a new file; the previous file is left in storage and
				// only the link changes.
				comprobante.Archivo = CreateFile(comprobante.ContenidoXML);
				// Repoints the receipt row at the new file. The ID passed as a parameter is used,
				// not comprobante.Identity.
				StoredProcedure sp1 = new StoredProcedure("Accounting", "spComprobanteUpdateArchivo", this.Connection, this.Transaction);
				sp1.Parameters.Add("@IdComprobante", DbType.String).Value = IdComprobante;
				sp1.Parameters.Add("@IdArchivo", DbType.Guid).Value = comprobante.Archivo.ID;
				sp1.Execute();
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al generar el comprobante fiscal.", exception);
			}
		}

		/// <summary>
		/// Rebuilds the addenda inside the receipt and writes the resulting ContenidoXML over the
		/// stored file. Validation errors raised as BusinessException pass through unchanged;
		/// anything else is wrapped.
		/// </summary>
		public void RegenerarAdenda(ComprobanteFiscalInfo comprobante)
		{
			try
			{
				comprobante.RegenerarAdenda();
				this.UpdateXml(comprobante, comprobante.ContenidoXML);
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al generar la adenda", exception);
			}
		}

		/// <summary>
		/// Returns the inner markup of the stored addenda, or an empty string when there is none.
		/// The receipt is loaded through a second service that shares the connection but no
		/// transaction. ReemplazarAdenda puts back the same wrapper that is removed here.
		/// </summary>
		public string GetAddenda(string documentId)
		{
			XNamespace ns = "http://www.sat.gob.mx/cfd/3";
			ComprobanteFiscalInfo comprobante = new ComprobanteFiscalInfo();
			// The second service has no transaction, so reads through it do not see uncommitted
			// changes made under this service's transaction.
			ComprobanteFiscalService Service = new ComprobanteFiscalService(
				this.SessionID,
				this.Connection);
			comprobante = Service.GetDetail(documentId);

			// Parses the stored text again with LINQ to XML. Element() looks only at direct
			// children of the root, matching where CFDI places the addenda.
			XElement xmlComprobante = XElement.Parse(comprobante.ContenidoXML);
			XElement xmlAdenda = xmlComprobante.Element(ns + "Addenda");

			if(xmlAdenda != null)
            {
				String addenda = xmlAdenda.ToString();

				// The wrapper is removed as literal text. The opening tag is matched together with
				// its namespace declaration and a CRLF, and the closing tag on its own, so only
				// the content between them remains.
				addenda = addenda.Replace("<cfdi:Addenda xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\">\r\n", "");
				addenda = addenda.Replace("</cfdi:Addenda>", "");
				return addenda;
            }
            else
            {
				return "";
            }
		}

		/// <summary>
		/// Replaces the addenda of a stored receipt with the given markup. It wraps the markup in a
		/// CFDI Addenda element, removes the existing addenda and appends the new one as the last
		/// child of the root. It then overwrites the stored file. No database column of the receipt
		/// changes.
		/// </summary>
		public void ReemplazarAdenda(string documentId, String addenda)
        {
			// The markup may contain several sibling elements because the wrapper gives them a
			// single root. It must still be well-formed, or XElement.Parse below throws before
			// anything is saved.
			addenda = "<cfdi:Addenda xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\">\r\n" + addenda + "</cfdi:Addenda>";

			XNamespace ns = "http://www.sat.gob.mx/cfd/3";
			ComprobanteFiscalInfo comprobante = new ComprobanteFiscalInfo();
			ComprobanteFiscalService Service = new ComprobanteFiscalService(
				this.SessionID,
				this.Connection);
			comprobante = Service.GetDetail(documentId);

			XElement xmlComprobante = XElement.Parse(comprobante.ContenidoXML);
			// Element() returns null when the receipt has no addenda; the new one is then simply
			// added.
			XElement xmlAdenda = xmlComprobante.Element(ns + "Addenda");

			if (xmlAdenda != null)
			{
				xmlAdenda.Remove();
			}

			// Parsing happens after the stored XML is loaded but before UpdateXml, so malformed
			// input leaves the stored file untouched.
			XElement adenda = XElement.Parse(addenda);

			xmlComprobante.Add(adenda);

			// ToString on an XElement writes no XML declaration, so the saved file starts directly
			// with the root element.
			Service.UpdateXml(comprobante, xmlComprobante.ToString());
		}



		/// <summary>
		/// Stamps a signed receipt through the company's PAC and stores the result. The chain
		/// series, certificate, company, PAC comes from service caches. The cached PAC object logs
		/// in and stamps, and the stamp fields, ContenidoXML and ErrorTimbrado are then read back
		/// from the same receipt object. After storing, it queues the email and destination jobs.
		/// Failures there are logged and do not undo the stamp.
		/// </summary>
		public virtual ComprobanteFiscalInfo Timbrar(ComprobanteFiscalInfo comprobante)
		{
			PACInfo pacInfo = null;

			try
			{
				// Refuses a second stamp: a non-empty UUID means the receipt was already stamped.
				// Trim throws on a null UUID, which the outer catch wraps.
				if (comprobante.TimbreFiscal.UUID.Trim() != string.Empty)
				{
					throw new BusinessException("El comprobante fiscal " + comprobante.Identity + " ya tiene un timbre fiscal.");
				}

				SerieFiscalService serieService = new SerieFiscalService(this.SessionID,
					this.Connection,
					this.Transaction);

				// The series stored on the receipt decides the certificate, and the certificate
				// decides the company, whose IdPac selects the stamping provider.
				SerieFiscalInfo serie = serieService.GetDetailFromCache(comprobante.IdSerie);

				CFDCertificadoService cfdCertificadoService = new CFDCertificadoService(this.SessionID,
					this.Connection,
					this.Transaction);

				CFDCertificadoInfo cfdCertificado = cfdCertificadoService.GetDetailFromCache(serie.IdCFDCertificado);

				EmpresaService empresaService = new EmpresaService(this.SessionID,
					this.Connection,
					this.Transaction);
				EmpresaInfo empresa = empresaService.GetDetailFromCache(cfdCertificado.IdCompany);

				PACService pacService = new PACService(this.SessionID,
					this.Connection,
					this.Transaction);
				pacInfo = pacService.GetDetailFromCache(empresa.IdPac);



				// The PAC ID is recorded on the receipt before stamping, so ComprobanteTimbreUPD
				// stores which provider stamped it.
				comprobante.IdPAC = pacInfo.Identity;
				// With tracing on, the original string is written to the event log before the
				// call, so the exact signed content can be compared with the PAC response.
				if (Server.TraceEnabled)
					EventLog.WriteEntry("Timbrando comprobante: " +
						comprobante.Identity + ". Cadena original: " +
						comprobante.CadenaOriginal, EventLogType.Information);

				// renew false reuses the cached PAC instance. IniciarSesion is called on it each
				// time before stamping.
				IPAC timbrador = GetTimbrador(pacInfo, false);
				timbrador.IniciarSesion(empresa.Contribuyente.RFC, pacInfo.Usuario, pacInfo.Password, pacInfo.UrlLogin);
				// The PAC implementation works on the receipt object itself; everything persisted
				// below is read back from comprobante after this call.
				timbrador.Timbrar(comprobante, pacInfo.UrlTimbrado);

				// When the PAC reports an error text, the cached instance is dropped and a fresh
				// one is created and cached. The result is not used further in this call; the next
				// stamp starts from the fresh instance.
				if (comprobante.ErrorTimbrado != string.Empty)
				{
					timbrador = GetTimbrador(pacInfo, true);
				}

				// Rebuilds the stamp's original string now that the TimbreFiscal fields hold the
				// PAC's values, replacing the provisional one from Generar.
				comprobante.CadenaOriginalTimbre = GenerarCadenaOriginalTimbre(comprobante);
				// Saves the stamped XML as a new file; ComprobanteTimbreUPD then points the
				// receipt at it.
				comprobante.Archivo = CreateFile(comprobante.ContenidoXML);

				// Stores the stamp data and file reference for this receipt. IdComprobante
				// together with FechaSys identifies the row in this procedure, as in the other
				// Accounting procedures here.
				StoredProcedure sp = new StoredProcedure("Accounting", "ComprobanteTimbreUPD", this.Connection, this.Transaction);
				sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
				sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
				sp.Parameters.Add("@FechaTimbrado", DbType.DateTime).Value = comprobante.TimbreFiscal.Fecha;
				sp.Parameters.Add("@UUID", DbType.String).Value = comprobante.TimbreFiscal.UUID;
				sp.Parameters.Add("@Archivo", DbType.Guid).Value = comprobante.Archivo.ID;
				sp.Parameters.Add("@NumCertificadoSAT", DbType.String).Value = comprobante.TimbreFiscal.NumeroCertificadoSAT;
				sp.Parameters.Add("@SelloSAT", DbType.String).Value = comprobante.TimbreFiscal.SelloSAT;
				sp.Parameters.Add("@CadenaOriginalCert", DbType.String).Value = comprobante.CadenaOriginalTimbre;
				sp.Parameters.Add("@IdPAC", DbType.Int32).Value = comprobante.IdPAC;
				sp.Execute();

				// Sending is best effort: any error is logged and recorded in the receipt's error
				// field, and stamping still counts as successful.
				try
				{
					// Email is queued only when the issuer RFC equals the company's own RFC, so
					// receipts issued under another RFC are not mailed from here.
					if (comprobante.Emisor.RFC == empresa.Contribuyente.RFC)
						this.Enviar(comprobante);
				}
				catch (Exception exception)
				{
					EventLog.WriteEntry("Error al generar tarea de envío de comprobante fiscal: " +
						comprobante.Identity + "\r\n" + exception.ToString(),
						EventLogType.Error);

					// On a send failure it stores the current ErrorTimbrado text, not the send
					// exception, which goes only to the event log.
					StoredProcedure sp2 = new StoredProcedure("Accounting", "ComprobanteErrorUPD", this.Connection, this.Transaction);
					sp2.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
					sp2.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
					sp2.Parameters.Add("@ErrorTimbrado", DbType.String).Value = comprobante.ErrorTimbrado;
					sp2.Execute();
				}

				// A destination of 0 means none (ComprobantesDestinosList lists 0 as "Sin
				// Destino"). Only positive IDs queue a destination job, with the same RFC rule as
				// email.
				if (comprobante.IdDestino > 0)
				{
					try
					{
						if (comprobante.Emisor.RFC == empresa.Contribuyente.RFC)
							this.EnviarDestino(comprobante);
					}
					catch (Exception exception)
					{
						EventLog.LogException(exception);
					}
				}

				return comprobante;
			}
			catch (Exception exception)
			{
				// Records the PAC error through LogErrorTimbrado, which uses its own connection
				// and commits independently. The record therefore survives even if the caller
				// rolls back its transaction.
				if(comprobante?.ErrorTimbrado != string.Empty)
					LogErrorTimbrado(comprobante.Identity, comprobante.FechaSys, comprobante.ErrorTimbrado);

				// After any failure the cached PAC instance is replaced, provided the PAC was
				// resolved before the failure.
				if (pacInfo != null)
					this.GetTimbrador(pacInfo, true);

				throw new BusinessException("Error en el proceso de timbrado del comprobante fiscal: " + comprobante.Identity, exception);
			}
		}

		/// <summary>
		/// Lets the attached addenda copy whatever it needs from the receipt before the XML is
		/// rendered. Without an addenda nothing happens.
		/// </summary>
		public void IncrustrarAddenda (ComprobanteFiscalInfo comprobante)
        {
			if (comprobante.Addenda != null)
            {
				comprobante.Addenda.LoadInfo(comprobante);
			}
        }

		/// <summary>
		/// Cancels one UUID with the PAC linked to the certificate's company and returns the
		/// acknowledgment text from the PAC. Storing that acknowledgment is left to the caller.
		/// </summary>
		protected string CancelarTimbreFiscal(String UUID, CFDCertificadoInfo certificado)
		{
			try
			{
				EmpresaService empresaService = new EmpresaService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				EmpresaInfo empresa = empresaService.GetDetailFromCache(certificado.IdCompany);

				PACService pacService = new PACService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				PACInfo pac = pacService.GetDetailFromCache(empresa.IdPac);

				IPAC timbrador = GetTimbrador(pac);
				timbrador.IniciarSesion(empresa.Contribuyente.RFC, pac.Usuario, pac.Password, pac.UrlLogin);
				// The PAC interface cancels in batches; a single UUID is sent as a one-element
				// array.
				String[] UUIDArray = new String[] { UUID };
				String acuse = timbrador.Cancelar(UUIDArray, empresa.Contribuyente.RFC, certificado, pac.UrlCancelacion);
				return acuse;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al cancelar el timbre fiscal del comprobante: " + UUID.ToString(), exception);
			}
		}

		/// <summary>
		/// Overload that drops the acknowledgment ID. It stores the acknowledgment and checks it
		/// exactly like the overload below.
		/// </summary>
		private void UpdateAcuseCancelacion(string uuid, String acuseCancelacion, string idComprobante, DateTime fechaComprobante, String tipoAcuse = "CANCELACION")
		{
			int idAcuse = 0;
			UpdateAcuseCancelacion(uuid, acuseCancelacion, idComprobante, fechaComprobante, out idAcuse, tipoAcuse);
		}

		/// <summary>
		/// Stores an acknowledgment through AcuseService and, for cancellation and accept/reject
		/// types, checks that it contains a successful answer for the given UUID. Other types, such
		/// as CONSULTA_SAT, are only stored. idAcuse returns the stored acknowledgment's ID.
		/// </summary>
		private void UpdateAcuseCancelacion(string uuid, String acuseCancelacion, String idComprobante, DateTime fechaComprobante, out int idAcuse, String tipoAcuse = "CANCELACION")
		{
			try
			{
				AcuseService acuseService = new AcuseService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				// The acknowledgment is saved before its folios are checked, so a rejected answer
				// is still recorded within the caller's transaction before the exception below.
				AcuseInfo acuse = acuseService.Update(acuseCancelacion, tipoAcuse, idComprobante, fechaComprobante);
				idAcuse = acuse.IdAcuse;

				// Both cancellation and accept/reject acknowledgments list a status per folio, so
				// they share the same check; every other type falls through with no check.
				switch (tipoAcuse)
				{
					case ("ACEPTACION_RECHAZO_SOLICITUD"):
					case ("CANCELACION"):

						// Matches the UUID case-insensitively. No match throws the "no response"
						// error. More than one match makes SingleOrDefault throw
						// InvalidOperationException, which the last catch wraps as a registration
						// error.
						AcuseFolioInfo folio = acuse.AcuseFolios.Where(r => r.Folio?.ToLower() == uuid.ToLower()).SingleOrDefault();

						if (folio == null)
							throw new BusinessException("El acuse no cuenta con una respuesta del SAT");
						// The status code is looked up in AcuseService's status catalog. An entry
						// flagged as an error aborts with the code and its description.
						AcuseEstatusInfo estatus = acuseService.GetAcuseEstatus(folio.Estatus);
						if (estatus.Error)
							throw new BusinessException(folio.Estatus + " - " + estatus.Descripcion);
						break;
				}


			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al registrar el acuse de cancelación", exception);
			}
		}

		/// <summary>
		/// Cancels a stored receipt and returns the acknowledgment text. The caller's
		/// validaCancelacion is replaced by an RFC test, so it has no effect here. Three flags
		/// drive the flow, and their values depend only on whether the issuer is the configured
		/// test RFC. The local cancel (ComprobanteCancel plus Deactivate) runs when the SAT already
		/// shows the receipt cancelled or when the PAC cancelled it.
		/// </summary>
		public virtual String Cancelar(String idComprobante, bool validaCancelacion = true)
		{
			try
			{
				ComprobanteFiscalInfo comprobante = this.GetDetail(idComprobante);

				SerieFiscalService serieService = new SerieFiscalService(this.SessionID,
					this.Connection,
					this.Transaction);

				SerieFiscalInfo serie = serieService.GetDetailFromCache(comprobante.IdSerie);

				CFDCertificadoService cfdCertificadoService = new CFDCertificadoService(this.SessionID,
					this.Connection,
					this.Transaction);

				CFDCertificadoInfo cfdCertificado = cfdCertificadoService.GetDetailFromCache(serie.IdCFDCertificado);



				String acuseCancelacion = String.Empty;
				bool validaAceptacion = false;
				bool cancelaSAT = false;
				bool saveAcuse = true;
				// For the test RFC: validaAceptacion true, validaCancelacion false, saveAcuse
				// false. It is cancelled at the PAC without querying the SAT and without storing
				// acknowledgments. For any other RFC all three flip.
				String RfcPruebas = Server.Configuration.GetValue("Configuracion/Contabilidad/Certificado", "RfcPrueba");
				// A null configuration value matches no RFC string, so every receipt then takes
				// the non-test path.
				validaAceptacion = comprobante.Emisor.RFC == RfcPruebas;
				validaCancelacion = comprobante.Emisor.RFC != RfcPruebas;
				saveAcuse = comprobante.Emisor.RFC != RfcPruebas;

				// The SAT query stores its acknowledgment only while the receipt is still active
				// locally (saveAcuse is !Cancelado).
				if (saveAcuse)
					cancelaSAT = this.CanceladoSAT(idComprobante, !comprobante.Cancelado, null, comprobante);
				else
					cancelaSAT = false;

				// Already cancelled both at the SAT and locally: return the stored acknowledgment
				// without any further call.
				if (cancelaSAT && comprobante.Cancelado)
				{
					return comprobante.AcuseCancelacion;
				}

				// Trace for an unstamped non-test receipt: CanceladoSAT gets "Cancelable sin
				// aceptación" from GetConsultaSAT, so cancelaSAT is false. This block is skipped
				// for the empty UUID, and validaAceptacion stays false, so nothing changes and an
				// empty string is returned.
				if (!cancelaSAT && comprobante.TimbreFiscal.UUID != String.Empty)
				{
					// Valida la cancelación
					if (validaCancelacion)
					{
						// Only cancellation without acceptance proceeds. A receipt the SAT reports
						// as needing the receiver's approval stops here with an exception.
						validaAceptacion = EsCancelableSinAceptacion(idComprobante, true, null, comprobante);

						if (!validaAceptacion)
						{
							throw new BusinessException("El comprobante requiere aprobación de cancelación");
						}
					}

					// The acknowledgment is stored and checked only outside the test RFC.
					// UpdateAcuseCancelacion throws when the SAT's answer for this UUID carries an
					// error status.
					acuseCancelacion = CancelarTimbreFiscal(comprobante.TimbreFiscal.UUID, cfdCertificado);
					if (saveAcuse)
						this.UpdateAcuseCancelacion(comprobante.TimbreFiscal.UUID, acuseCancelacion, comprobante.Identity, comprobante.FechaSys, "CANCELACION");
				}

				// Uses the non-short-circuit |, which gives the same result as || here since both
				// operands are plain booleans. Example: a receipt the SAT already shows cancelled
				// but still active locally is cancelled locally with an empty acknowledgment.
				if (validaAceptacion | cancelaSAT)
				{
					StoredProcedure sp = new StoredProcedure("Accounting", "ComprobanteCancel", this.Connection, this.Transaction);
					sp.Parameters.Add("@IdComprobante", DbType.String).Value = idComprobante;
					sp.Parameters.Add("@Acuse", DbType.String).Value = acuseCancelacion;
					sp.Execute();
					this.Deactivate(idComprobante);
				}

				return acuseCancelacion;
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al cancelar el comprobante fiscal: " + idComprobante, exception);
			}
		}

		/// <summary>
		/// Cancels a UUID with no local receipt row, using the certificate of the branch's income
		/// series. With validation on, it first asks the SAT, using the QR string, whether the UUID
		/// can be cancelled without acceptance. That query stores no acknowledgment. The
		/// cancellation is then recorded in CancelacionesUPD by UUID.
		/// </summary>
		public String Cancelar(Int32 idSucursal, String uuid, String qrString, bool validaCancelacion = true)
		{
			try
			{
				// With validation off, the SAT query is skipped entirely and the PAC is called
				// directly.
				if (!validaCancelacion || this.EsCancelableSinAceptacion(null, false, qrString))
				{
					SucursalService sucursalService = new SucursalService(this.SessionID,
						this.Connection,
						this.Transaction);

					SucursalInfo sucursal = sucursalService.GetDetailFromCache(idSucursal);

					SerieFiscalService serieService = new SerieFiscalService(this.SessionID,
						this.Connection,
						this.Transaction);

					// The certificate always comes from the branch's income series, whatever type
					// the cancelled receipt had.
					SerieFiscalInfo serie = serieService.GetDetailFromCache(sucursal.IdSerieIngreso);

					CFDCertificadoService cfdCertificadoService = new CFDCertificadoService(this.SessionID,
						this.Connection,
						this.Transaction);

					CFDCertificadoInfo cfdCertificado = cfdCertificadoService.GetDetailFromCache(serie.IdCFDCertificado);


					String acuseCancelacion = this.CancelarTimbreFiscal(uuid, cfdCertificado);

					// There is no local receipt, so the acknowledgment is stored with an empty
					// receipt ID and DateTime.MinValue as its date. The SAT status check still
					// applies.
					this.UpdateAcuseCancelacion(uuid, acuseCancelacion, string.Empty, DateTime.MinValue);

					// The cancellation time is the server's local time with its offset.
					StoredProcedure sp = new StoredProcedure("Accounting", "CancelacionesUPD", this.Connection, this.Transaction);
					sp.Parameters.Add("@UUID", DbType.String).Value = uuid;
					sp.Parameters.Add("@FechaCancelacion", DbType.DateTimeOffset).Value = DateTimeOffset.Now;
					sp.Parameters.Add("@AcuseCancelacion", DbType.String).Value = acuseCancelacion;
					sp.Execute();
					return acuseCancelacion;
				}
				else
				{
					throw new BusinessException("El comprobante fiscal " + uuid + " requiere solicitud de cancelacíón");
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al cancelar el comprobante fiscal " + uuid, exception);
			}
		}

		#endregion

		#endregion

		#region "Métodos de listado y búsqueda"

		/// <summary>
		/// Lists receipts for a company, taxpayer and type over a date range.
		/// </summary>
		public virtual DataTable LoadList(Int32 IdEmpresa, Int32 IdContribuyente, Int32 IdComprobanteTipo, DateTime FechaIni, DateTime FechaFin)
		{
			try
			{
				FunctionSQL fx = new FunctionSQL("Accounting", "fxComprobantesFiscalesList", this.Connection, this.Transaction);

				fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
				fx.Parameters.Add("@IdContribuyente", DbType.Int32).Value = IdContribuyente;
				fx.Parameters.Add("@IdComprobanteTipo", DbType.Int32).Value = IdComprobanteTipo;
				// Only the date part of each bound is sent, as short-date text, so the times of
				// day in FechaIni and FechaFin are ignored.
				fx.Parameters.Add("@FechaIni", DbType.DateTime).Value = FechaIni.ToShortDateString();
				fx.Parameters.Add("@FechaFin", DbType.DateTime).Value = FechaFin.ToShortDateString();

				DataTable table = fx.GetTable();
				return table;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener la lista de los comprobantes fiscales.", exception);
			}
		}

		/// <summary>
		/// Returns the addendas available to a company for a combo box.
		/// </summary>
		public virtual DataTable LoadListAddendas(Int32 IdEmpresa)
		{
			try
			{
				FunctionSQL fx = new FunctionSQL("Accounting", "fxAddendasCBO", this.Connection, this.Transaction);

				fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;

				DataTable table = fx.GetTable();
				return table;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener la lista de las Addendas.", exception);
			}
		}

		/// <summary>
		/// Keyword search of receipts within a branch and taxpayer, mapped to ComprobanteFiscalItem
		/// through ToList.
		/// </summary>
		public List<ComprobanteFiscalItem> BuscarComprobantes(int idBranch, String keyword, int idContribuyente)
		{
			List<ComprobanteFiscalItem> list = null;

			try
			{
				FunctionSQL function = new FunctionSQL("Accounting",
					"fxComprobantesFiscalesSearch",
					this.Connection,
					this.Transaction);

				function.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
				function.Parameters.Add("@Keyword", DbType.String).Value = keyword;
				function.Parameters.Add("@IdContribuyente", DbType.Int32).Value = idContribuyente;
				DataTable dt = new DataTable();
				function.Fill(dt);
				list = dt.ToList<ComprobanteFiscalItem>();
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al buscar comprobante fiscal.", exception);
			}

			return list;
		}

		/// <summary>
		/// Receipts for the client portal, from the Sales schema function, filtered by client and
		/// offset-aware date range.
		/// </summary>
		public DataTable PortalClientes(int idCliente,
			DateTimeOffset fechaIni,
			DateTimeOffset fechaFin)
		{
			DataTable dt = new DataTable();

			try
			{
				// This is the only lookup in the class that reads from the Sales schema.
				FunctionSQL fx = new FunctionSQL("Sales",
					"fxComprobantesPortalClientes",
					this.Connection,
					this.Transaction);

				fx.Parameters.Add("@IdCliente", DbType.Int32).Value = idCliente;
				fx.Parameters.Add("@FechaIni", DbType.DateTimeOffset).Value = fechaIni;
				fx.Parameters.Add("@FechaFin", DbType.DateTimeOffset).Value = fechaFin;
				fx.Fill(dt);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al buscar comprobante fiscal.", exception);
			}

			return dt;
		}

		/// <summary>
		/// Receipts recorded on a given system date.
		/// </summary>
		public DataTable LoadComprobantesByFechaSys(DateTime fecha)
		{
			try
			{
				FunctionSQL fx = new FunctionSQL("Accounting",
					"fxComprobantesByFechaSys",
					this.Connection,
					this.Transaction);

				fx.Parameters.Add("@FechaSys", DbType.DateTime).Value = fecha;
				return fx.GetTable();
			}
			catch (Exception ex)
			{
				// Wraps failures in a plain Exception, so callers that catch only
				// BusinessException do not catch errors from here.
				throw new Exception("Ocurrió un problema al consultar los comprobantes por fecha del sistema.", ex);
			}
		}

		/// <summary>
		/// True when the Accounting function reports a count above zero for the receipt. Like
		/// LoadComprobantesByFechaSys, it wraps errors in a plain Exception.
		/// </summary>
		public bool CancelacionPendiente(string idComprobante)
		{
			try
			{
				FunctionSQL fx = new FunctionSQL("Accounting",
					"fxCancelacionPendiente",
					this.Connection,
					this.Transaction);

				fx.Parameters.Add("@IdComprobante", DbType.String).Value = idComprobante;
				// The scalar goes through ToString and Convert.ToInt32, so a text or numeric count
				// both work. For example, 2 gives true and 0 gives false.
				return Convert.ToInt32(fx.GetScalar().ToString()) > 0;
			}
			catch (Exception ex)
			{
				throw new Exception("Ocurrió un problema al consultar la petición de cancelación", ex);
			}
		}
		#endregion

		#region "Métodos requeridos para la generación del xml del comprobante fiscal"

		/// <summary>
		/// Reads the CFDI version from the root element in the CFDI 3 namespace. Version 3.3 writes
		/// "Version" and 3.2 writes "version", so both spellings are tried, capitalized first.
		/// </summary>
		protected virtual decimal GetVersion(XmlDocument xmlComprobante)
		{
			decimal version = default(decimal);
			XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlComprobante.NameTable);
			nsManager.AddNamespace("cfd", "http://www.sat.gob.mx/cfd/3");

			XmlElement xmlRoot = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante", nsManager);

			// If the root is not a Comprobante in that namespace, xmlRoot is null and this access
			// throws. Parse reports that as its generic error.
			if (xmlRoot.Attributes["Version"] != null)
				version = decimal.Parse(xmlRoot.GetAttribute("Version"));
			else if (xmlRoot.Attributes["version"] != null)
				version = decimal.Parse(xmlRoot.GetAttribute("version"));
			else
				throw new BusinessException("No se logró determinar la versión del comprobante");
			return version;
		}

		/// <summary>
		/// Returns the version of the TimbreFiscalDigital complement, or 0 when the receipt is
		/// unstamped or the node has no version attribute. Parse uses 0 to skip stamp loading.
		/// </summary>
		protected virtual decimal GetVersionTimbre(decimal versionCFD, XmlDocument xmlComprobante)
		{
			decimal version = default(decimal);

			XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlComprobante.NameTable);
			nsManager.AddNamespace("cfd", "http://www.sat.gob.mx/cfd/3");
			nsManager.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");

			XmlElement xmlTimbre = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/tfd:TimbreFiscalDigital", nsManager);

			// Both attribute spellings are accepted for the stamp. A node with neither gives 0, so
			// the stamp is then treated as absent.
			if (xmlTimbre != null)
			{
				if (xmlTimbre.Attributes["Version"] != null)
					version = decimal.Parse(xmlTimbre.GetAttribute("Version"));
				else if (xmlTimbre.Attributes["version"] != null)
					version = decimal.Parse(xmlTimbre.GetAttribute("version"));
			}

			return version;
		}

		/// <summary>
		/// Version of the local-taxes complement, or 0 when missing.
		/// </summary>
		protected virtual decimal GetVersionImpuestosLocales(decimal versionCFD, XmlDocument xmlComprobante)
		{
			decimal version = default(decimal);
			XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlComprobante.NameTable);
			nsManager.AddNamespace("cfd", "http://www.sat.gob.mx/cfd/3");
			nsManager.AddNamespace("implocal", "http://www.sat.gob.mx/implocal");
			XmlElement xmlImpuestoslocales = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/implocal:ImpuestosLocales", nsManager);

			if (xmlImpuestoslocales != null)
			{
				// Only the lowercase "version" attribute is read here. A node with a capitalized
				// attribute gives 0 and local taxes are not loaded.
				if (xmlImpuestoslocales.Attributes["version"] != null)
					version = decimal.Parse(xmlImpuestoslocales.GetAttribute("version"));
			}

			return version;
		}

		/// <summary>
		/// Version of the payroll complement in the nomina12 namespace, or 0 when missing. Only the
		/// capitalized attribute is read.
		/// </summary>
		protected virtual decimal GetVersionNomina(decimal versionCFD, XmlDocument xmlComprobante)
		{
			decimal version = default(decimal);
			XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlComprobante.NameTable);
			nsManager.AddNamespace("cfd", "http://www.sat.gob.mx/cfd/3");
			nsManager.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
			XmlElement xmlNomina = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/nomina12:Nomina", nsManager);

			if (xmlNomina != null)
			{
				if (xmlNomina.Attributes["Version"] != null)
					version = decimal.Parse(xmlNomina.GetAttribute("Version"));
			}

			return version;
		}

		/// <summary>
		/// Version of the payments complement, or 0. Unlike the other getters it catches every
		/// exception. An unparseable Version, for example, yields 0 and the payment data is skipped
		/// without error.
		/// </summary>
		protected virtual decimal GetVersionPago(decimal versionCFD, XmlDocument xmlComprobante)
		{
			decimal version = default(decimal);
			try
			{
				XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlComprobante.NameTable);
				nsManager.AddNamespace("cfd", "http://www.sat.gob.mx/cfd/3");
				nsManager.AddNamespace("pago10", "http://www.sat.gob.mx/Pagos");
				XmlElement xmlPago = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/pago10:Pagos", nsManager);

				if (xmlPago != null)
				{
					if (xmlPago.Attributes["Version"] != null)
						version = decimal.Parse(xmlPago.GetAttribute("Version"));
				}
			}
			catch (Exception)
            {
            }
			// Returns whatever was parsed before any exception, which is 0 here because the
			// assignment comes last.
			return version;
		}

		/// <summary>
		/// Picks the base receipt converter. The converter receives this service, while the
		/// complement converters get only the namespace manager.
		/// </summary>
		protected virtual ComprobanteConverter GetCFDConverter(Decimal version, XmlNamespaceManager nsManager)
		{
			// Decimal equality ignores trailing zeros, so a Version of "3.30" parses to 3.30M and
			// still matches 3.3M.
			if (version == 3.2M)
				return new ComprobanteConverter_3_2(this, nsManager);
			else if (version == 3.3M)
				return new ComprobanteConverter_3_3(this, nsManager);
			else
				throw new BusinessException("No se ha declarado un convertidor CFD para la versión: " + version.ToString());
		}

		/// <summary>
		/// Stamp converters exist for stamp versions 1.0 and 1.1; anything else throws and aborts
		/// Parse.
		/// </summary>
		protected virtual TimbreConverter GetTimbreConverter(Decimal version, XmlNamespaceManager nsManager)
		{
			if (version == 1.0M)
				return new TimbreConverter_1_0(nsManager);
			else if (version == 1.1M)
				return new TimbreConverter_1_1(nsManager);
			else
				throw new BusinessException("No se ha declarado un convertidor para la versión del timbre fiscal especificado: " + version.ToString("##0.0"));
		}

		/// <summary>
		/// Only local-taxes version 1.0 is supported. The "##0.0" format prints one decimal, for
		/// example 2 becomes "2.0".
		/// </summary>
		protected virtual ImpuestosLocalesConverter GetImpuestosLocalesConverter(Decimal version, XmlNamespaceManager nsManager)
		{
			if (version == 1.0M)
				return new ImpuestosLocalesConverter_1_0(nsManager);
			else
				throw new BusinessException("No se ha declarado un convertidor para la versión del nodo de impuestos locales: " + version.ToString("##0.0"));
		}


		/// <summary>
		/// Only payroll version 1.2 is supported, handled by Nomina_1_2.
		/// </summary>
		protected virtual NominaConverter GetNominaConverter(Decimal version, XmlNamespaceManager nsManager)
		{
			if (version == 1.2M)
				return new Nomina_1_2(nsManager);
			else
				throw new BusinessException("No se ha declarado un convertidor para la versión del nodo de nomina: " + version.ToString("##0.0"));
		}


		/// <summary>
		/// Only payments version 1.0 is supported. Version 2.0 would make Parse fail, while a
		/// missing complement is fine.
		/// </summary>
		protected virtual PagoConverter GetPagoConverter(Decimal version, XmlNamespaceManager nsManager)
		{
			if (version == 1.0M)
				return new PagoConverter_1_0(nsManager);
			else
				throw new BusinessException("No se ha declarado un convertidor para la versión del nodo de pago: " + version.ToString("##0.0"));
		}

		protected virtual AdendaConverter GetAdendaConverter(XmlElement xmlAdenda, XmlNamespaceManager nsManager)
		{
			// El conversor se elige por el primer elemento de la addenda, el que escribe cada tipo de addenda.
			// Los de AMECE, OXXO, Dalvolio y WalMart no leen lo que escriben sus addendas (rutas desde la raíz
			// del documento, segmentos en otras posiciones), así que esas addendas se siguen sin cargar.
			XmlElement contenido = (XmlElement)xmlAdenda.SelectSingleNode("*");
			// LocalName ignores the prefix, so the first child element is matched by name alone.
			// An addenda with no element child gives a null name and takes the default branch.
			switch (contenido?.LocalName)
			{
				case "ADDENDA_CLEY": return new AddendaCasaLeyConverter();
				default: return null;
			}
		}

		/// <summary>
		/// Saves the XML as a new UTF-8 file through FileService and returns the saved descriptor,
		/// whose ID callers store as the receipt's file. The owner is "cfd-" plus the current year
		/// and month. Each call adds a new file, even for unchanged XML.
		/// </summary>
		protected virtual FileInfo CreateFile(String xml)
		{
			try
			{
				FileService Service = new FileService(this.SessionID,
					this.Connection,
					this.Transaction);

				FileInfo file = new FileInfo();
				// This owner prefix is lowercase with a dash, while Parse uses "CFD_" for the
				// descriptors it creates.
				file.Owner = "cfd-" + DateTime.Today.ToString("yyyyMM");
				file.ContentType = "xml";

				UTF8Encoding encoding = new UTF8Encoding();
				file.Content = encoding.GetBytes(xml);

				// The descriptor returned by Save, not the local one, carries the ID callers
				// persist.
				return Service.Save(file);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al generar el archivo del comprobante", exception);
			}
		}

		/// <summary>
		/// Produces the CFDI 3.3 original string by running an XSLT over the receipt document. The
		/// compiled stylesheet is cached for a day under one key. It comes from the user's branch
		/// template when that exists, with extension paths rewritten to local files, or else from
		/// the embedded resource. The output is trimmed before it is returned.
		/// </summary>
		protected virtual String GenerarCadenaOriginal(XmlDocument xmlComprobante, Int32 idSucursal)
		{
			StringBuilder buffer = new StringBuilder();

			try
			{
				XPathNavigator xpathNavigator = xmlComprobante.CreateNavigator();
				XslCompiledTransform xslt = null;
				// The key contains no branch, so the first branch to build the stylesheet decides
				// which one every branch uses until the cache entry expires.
				String key = "CadenaOriginalXSLT_V3_3";

				// On a cache hit none of the template lookups run; the stored compiled transform
				// is reused.
				if (!Server.Cache.Contains(key))
				{
					xslt = new XslCompiledTransform();

					// Folder substituted into the embedded stylesheet's [UTILITY_PATH]
					// placeholder, so its relative includes resolve under the application's XSLT
					// folder.
					String utilityPath = Server.ApplicationFolder + @"\XSLT";
					String cadenaoriginal = null;

					PlantillaComprobanteService plantillaService = new PlantillaComprobanteService(
							 this.SessionID,
							 this.Connection,
							 this.Transaction);

					// Template lookup is keyed by the session user's branch and by the cache key
					// name used as the template code.
					if (plantillaService.Exists(this.Session.User.IdBranch, key))
					{
						PlantillaComprobanteInfo plantilla = plantillaService.Create();
						plantillaService.GetDetail(this.Session.User.IdBranch, key, plantilla, true);

						FileService fileService = new FileService(this.SessionID, this.Connection, this.Transaction);
						Boolean hasRulesFile = fileService.Exists(plantilla.Plantilla);
						if (hasRulesFile)	//si existe la plantilla la obtenemos de la bd
						{
							// A template row whose file is missing leaves cadenaoriginal null, so
							// the embedded resource is used.
							cadenaoriginal = Encoding.UTF8.GetString(fileService.GetContent(plantilla.Plantilla)); //obtenemos la configuracion guardada
							// Extensions are child templates that the main stylesheet references
							// by path; each is resolved to a file on the file server below.
							List<PlantillaExtensionInfo> extensiones = plantillaService.LoadExtensiones(plantilla.Identity);//obtenemos las extensiones hijo de esta plantilla

							//iteramos cada una las extensiones
							foreach (PlantillaExtensionInfo extension in extensiones)
							{
								// A new service is created for every extension while the plantilla
								// variable is reused for the extension's template.
								plantillaService = new PlantillaComprobanteService(this.SessionID, this.Connection, this.Transaction);
								plantilla = plantillaService.Create();
								plantillaService.GetDetail(this.Session.User.IdBranch, extension.Extension, plantilla, true);

								fileService = new FileService(this.SessionID, this.Connection, this.Transaction);

								if (fileService.Exists(plantilla.Plantilla))
								{
									FileInfo fileExtension = fileService.Load(plantilla.Plantilla);
									// The stored file path is relative to the file server root; a
									// separator is inserted between the two.
									String PathExtension = Server.FileServerPath + @"\" + fileExtension.FilePath;

									if (System.IO.File.Exists(PathExtension))
									{
										System.IO.FileInfo fi = new System.IO.FileInfo(PathExtension);
										// Replaces each occurrence of the extension's stored
										// reference with the absolute local path, so the XSLT
										// loader can open it. A reference whose file is missing on
										// disk stays as it was.
										cadenaoriginal = cadenaoriginal.Replace(extension.Path, fi.FullName); //REEMPLAZAMOS LA REFERENCIA 
									}
								}
							}
						}
					}

					// The placeholder replacement applies only to the embedded resource; a
					// stylesheet from the database is used as stored.
					cadenaoriginal = cadenaoriginal ?? Resources.cadenaoriginal_3_3.Replace("[UTILITY_PATH]", utilityPath);
					// Decoding the UTF-8 preamble gives the single byte-order-mark character. A
					// stylesheet text that starts with it would not load as XML, so it is removed.
					String token = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetPreamble());

					if (cadenaoriginal.StartsWith(token))
					{
						cadenaoriginal = cadenaoriginal.Replace(token, string.Empty);
					}

					// The stylesheet is loaded from text through an XmlReader. Relative includes
					// therefore resolve against the working directory, which is why absolute paths
					// are substituted above.
					using (StringReader reader = new StringReader(cadenaoriginal))
					{
						XmlReader xmlReader = XmlReader.Create(reader);
						xslt.Load(xmlReader);
						// The transform is cached only after Load succeeds, so a failing
						// stylesheet is rebuilt on the next call, not cached.
						Server.Cache.Add(key, xslt, TimeSpan.FromDays(1));
					}
				}
				else
					xslt = (XslCompiledTransform)Server.Cache[key];

				StringWriter writer = new StringWriter(buffer);
				// The transform writes straight into buffer through the StringWriter.
				xslt.Transform(xpathNavigator, null, writer);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al generar la cadena original del CFDI.", exception);
			}

			// Trimming removes whitespace the stylesheet may emit around the string, so the seal
			// is computed over the exact pipe-delimited text.
			return buffer.ToString().Trim();
		}

		/// <summary>
		/// Signs the original string: the encrypted PKCS#8 key is opened with its password and
		/// moved into an RSA object as XML. The UTF-8 bytes of the string are signed with SHA-256,
		/// and the signature is returned in base64 as the receipt's Sello.
		/// </summary>
		protected String GenerarSelloDigital(String cadenaOriginal, Byte[] llavePrivada, String passwordPK)
		{
			try
			{
				bool bSuccess = true;

				Chilkat.PrivateKey chilkatPrivKey = new Chilkat.PrivateKey();
				// A false return here almost always means the password does not match; it is
				// reported before any signing is attempted.
				bSuccess = chilkatPrivKey.LoadPkcs8Encrypted(llavePrivada, passwordPK);
				if (!bSuccess)
					throw new BusinessException("Error al cargar la llave privada. Revise el password de la misma.");
				// The key is passed through its XML form because that is what the RSA object's
				// ImportPrivateKey takes.
				String privateKey = chilkatPrivKey.GetXml();

				Chilkat.Rsa rsa = new Chilkat.Rsa();
				bSuccess = rsa.UnlockComponent("<CHILKAT_RSA_UNLOCK_CODE>");
				bSuccess = rsa.ImportPrivateKey(privateKey);
				if (!bSuccess)
					throw new BusinessException("Error al importar la llave privada: " + rsa.LastErrorText);

				// Base64 output, UTF-8 input encoding and big-endian byte order are set together
				// so the signature is emitted in standard form.
				rsa.EncodingMode = "base64";
				rsa.Charset = "utf-8";
				rsa.LittleEndian = false;
				// SignStringENC hashes the text with SHA-256 and returns the signature encoded as
				// set above.
				String val = rsa.SignStringENC(cadenaOriginal, "sha-256");

				return val;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al generar el sello digital.", exception);
			}
		}

		/// <summary>
		/// Returns the PAC client for a provider. It loads the provider's assembly by name, creates
		/// the class by name with reflection, and caches the instance under the assembly and class
		/// names. renew drops any cached instance first, so a fresh one is created.
		/// </summary>
		public IPAC GetTimbrador(PACInfo pac, bool renew = false)
		{
			// Two PAC records that share assembly and class share one cache entry, even when their
			// credentials differ.
			String cacheKey = pac.Ensamblado + "_" + pac.Clase;

			// Removing before the lookup forces the miss branch, so renew always ends with a newly
			// created and cached instance.
			if (renew)
				Server.Cache.Remove(cacheKey);

			if (Server.Cache.Contains(cacheKey))
			{
				return (IPAC)Server.Cache[cacheKey];
			}
			else
			{
				// Cache lifetime in minutes comes from configuration. For example, "30" keeps an
				// instance 30 minutes, while a missing or non-numeric value leaves 0 and falls
				// back to 60.
				String Token = Server.Configuration.GetValue("Configuracion/PAC/Token", "Time");
				Int32 intToken = 0;
				int.TryParse(Token, out intToken);
				Assembly assemblyPAC = Assembly.Load(pac.Ensamblado);
				// The class name is matched case-insensitively. An unknown class makes
				// CreateInstance return null, and that null would be cached.
				IPAC timbrador = (IPAC)assemblyPAC.CreateInstance(pac.Clase, true);
				// Caching the instance keeps any login state from IniciarSesion for later
				// stampings and cancellations until the entry expires.
				Server.Cache.Add(cacheKey, timbrador, TimeSpan.FromMinutes(intToken == 0 ? 60 : intToken));
				return timbrador;
			}
		}

		/// <summary>
		/// Builds the stamp's original string from the TimbreFiscal fields in the fixed order
		/// version, UUID, stamp date, CFDI seal, SAT seal. The result is enclosed in "||". For
		/// example, version 1.1, UUID u, seals a and b give
		/// "||1.1|u|&lt;date&gt;T&lt;time&gt;Z|a|b||". It is rebuilt in Timbrar once the stamp is
		/// known.
		/// </summary>
		protected String GenerarCadenaOriginalTimbre(ComprobanteFiscalInfo comprobante)
		{
			StringBuilder buffer = new StringBuilder();

			buffer.Append("||");
			buffer.Append(comprobante.TimbreFiscal.Version + "|");
			buffer.Append(comprobante.TimbreFiscal.UUID + "|");
			// The date and time use fixed formats with a literal "T" and a 24-hour clock. "Z" is
			// appended as text; the stored value is not converted to UTC.
			buffer.Append(comprobante.TimbreFiscal.Fecha.ToString("yyyy-MM-dd") + "T" +
				comprobante.TimbreFiscal.Fecha.ToString("HH:mm:ss") + "Z|");
			buffer.Append(comprobante.TimbreFiscal.SelloCFD + "|");
			buffer.Append(comprobante.TimbreFiscal.SelloSAT + "||");

			return buffer.ToString();
		}

		/// <summary>
		/// Builds the SAT verification URL that goes into the QR code. It holds the UUID, the
		/// issuer and receiver RFCs, the total and the last eight characters of the seal. It
		/// returns null unless both UUID and seal are non-empty.
		/// </summary>
		protected String GetQrString(ComprobanteFiscalInfo comprobante)
		{
			// An unstamped or unsigned receipt yields null. GetConsultaSAT turns that into a "not
			// specified" error.
			if (comprobante.TimbreFiscal.UUID != String.Empty && comprobante.Sello != String.Empty)
			{
				String url = "https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx";
				StringBuilder buffer = new StringBuilder();
				buffer.Append(url);
				buffer.Append("?id=" + comprobante.TimbreFiscal.UUID);
				// An ampersand inside an RFC is written as &amp; so it does not split the query
				// string.
				buffer.Append("&re=" + comprobante.Emisor.RFC.Replace("&", "&amp;"));
				buffer.Append("&rr=" + comprobante.Receptor.RFC.Replace("&", "&amp;"));
				// The total is written with 17 integer digits and 6 decimals, left-padded with
				// zeros. For example, 1234.5 becomes "00000000000001234.500000".
				buffer.Append("&tt=" + comprobante.TotalOriginal.ToString("00000000000000000.000000"));
				// The last eight seal characters are escaped because base64 may contain +, / and
				// =. For example, "xY+z/8Q=" is sent as "xY%2Bz%2F8Q%3D". A seal shorter than
				// eight characters makes Substring throw.
				buffer.Append("&fe=" + Uri.EscapeDataString(comprobante.Sello.Substring(comprobante.Sello.Length - 8, 8)));
				return buffer.ToString();
			}
			else
				return null;
		}

		/// <summary>
		/// Renders the verification string from GetQrString as a JPEG QR image and returns its
		/// bytes. Parse stores these in QrCode, and the print dataset embeds them.
		/// </summary>
		public Byte[] GetQrCode(ComprobanteFiscalInfo comprobante)
		{
			String qrContent = this.GetQrString(comprobante);

			if (qrContent != String.Empty)
			{
				CodeGenerator generator = new CodeGenerator();
				var image = CodeGenerator.GenerateQrCode(qrContent);
				MemoryStream stream = new MemoryStream();
				// The image is encoded as JPEG into memory, and the stream's underlying buffer is
				// returned.
				image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
				byte[] bytes = stream.GetBuffer();
				stream.Close();
				stream.Dispose();
				return bytes;
			}
			else
				return null;
		}

		/// <summary>
		/// Finds a type by its key in the cached catalog; returns null when no entry matches, which
		/// Update handles with its fallback.
		/// </summary>
		protected TipoComprobanteInfo GetTipoComprobante(String clave)
		{
			List<TipoComprobanteInfo> list = this.LoadTiposComprobante();
			return list.Find(new Predicate<TipoComprobanteInfo>(item => item.Clave == clave));
		}

		/// <summary>
		/// Finds a type by numeric ID in the same cached list; null when absent.
		/// </summary>
		protected TipoComprobanteInfo GetTipoComprobante(Int32 idTipoComprobante)
		{
			List<TipoComprobanteInfo> list = this.LoadTiposComprobante();
			return list.Find(new Predicate<TipoComprobanteInfo>(item => item.ID == idTipoComprobante));
		}

		/// <summary>
		/// Finds a relation type by key in the cached relation catalog; null when absent.
		/// </summary>
		protected TipoRelacionInfo GetTipoRelacion(String clave)
		{
			List<TipoRelacionInfo> list = this.LoadTiposRelacion();
			return list.Find(new Predicate<TipoRelacionInfo>(item => item.TipoRelacion == clave));
		}

		/// <summary>
		/// Defaults the currency to the cached MXN entry only when none is set, so a currency
		/// chosen by the caller is kept. Generar and RegeneraXML call it before rendering.
		/// </summary>
		protected internal void SetDivisa(ComprobanteFiscalInfo comprobante)
		{
			DivisaService divisaService = new DivisaService(this.SessionID,
				this.Connection,
				this.Transaction);

			// The service is created even when a currency is already set; only the lookup depends
			// on the null check.
			if (comprobante.Divisa == null)
			{
				comprobante.Divisa = divisaService.GetDetailFromCache("MXN");
			}
		}

		/// <summary>
		/// Always replaces the receipt's currency with the cached entry for the given code and
		/// returns it. A code the cache does not know sets whatever the service returns for it.
		/// </summary>
		protected internal DivisaInfo SetDivisa(ComprobanteFiscalInfo comprobante, String codigoDivisa)
		{
			DivisaService divisaService = new DivisaService(this.SessionID,
				this.Connection,
				this.Transaction);

			DivisaInfo divisa = divisaService.GetDetailFromCache(codigoDivisa);

			comprobante.Divisa = divisa;
			return divisa;
		}
		#endregion
		#region "Reportes del comprobante fiscal"

		/// <summary>
		/// Text for the printed place of issue. A branch gives "town, state, C.P. postal code";
		/// otherwise the company gives "town, state" without a postal code. With neither ID set, it
		/// throws, and the throw is wrapped like any other failure.
		/// </summary>
		private String GetLugarExpedicion(ComprobanteFiscalInfo comprobante)
		{
			try
			{
				EmpresaService empresaService = new EmpresaService(this.SessionID,
					this.Connection,
					this.Transaction);

				// The branch wins over the company whenever both are set.
				if (comprobante.IdSucursal > 0)
				{
					SucursalService sucursalService = new SucursalService(this.SessionID,
						this.Connection,
						this.Transaction);

					SucursalInfo sucursal = sucursalService.GetDetailFromCache(comprobante.IdSucursal);

					// For example, town T, state S and postal code 12345 produce "T, S, C.P.
					// 12345".
					return sucursal.SucursalBase.Domicilio.Poblacion.Nombre +
						", " + sucursal.SucursalBase.Domicilio.Poblacion.Municipio.Estado.Nombre +
						", C.P. " + sucursal.SucursalBase.Domicilio.CodigoPostal;
				}
				else if (comprobante.IdEmpresa > 0)
				{
					EmpresaInfo empresa = empresaService.GetDetailFromCache(comprobante.IdEmpresa);

					// The company form omits the postal code, for example "T, S".
					return empresa.Contribuyente.Domicilio.Poblacion.Nombre +
						", " + empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Nombre;
				}

				throw new BusinessException("No se estableció la empresa a la que pertenece la factura.");
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al cargar el lugar de expedición.", exception);
			}
		}

		/// <summary>
		/// Looks up a payment form by code. Any failure, including an unknown code, returns a
		/// placeholder with an empty code and a single-payment name, so printing goes on.
		/// </summary>
		private FormaPagoInfo GetFormaPago(String codigoFormaPago)
		{
			try
			{
				FormaPagoService FormaPagoService = new FormaPagoService(this.SessionID,
					this.Connection,
					this.Transaction);

				FormaPagoInfo formaPago = FormaPagoService.GetDetailFromCache(codigoFormaPago);

				return formaPago;
			}
			catch (Exception)
			{
				// This fallback hides database errors as well as unknown codes; the printed name
				// is then the fixed text.
				FormaPagoInfo formaPago = new FormaPagoInfo();
				formaPago.Code = "";
				formaPago.Nombre = "PAGO EN UNA SOLA EXHIBICIÓN";
				return formaPago;
			}
		}

		/// <summary>
		/// Printable title for a receipt type key. Keys other than I, E, P and N are returned as
		/// they are, so "T" prints as "T".
		/// </summary>
		private String GetNombreComprobante(String clave)
		{
			//comprobantes permitidos son ingreso, egreso, nómina, pago.
			if (clave == "I")
				return "Factura electrónica";
			else if (clave == "E")
				return "Nota de egreso";
			else if (clave == "P")
				return "Pago";
			else if (clave == "N")
				return "Recibo de nómina";
			else
				return clave;

		}

		/// <summary>
		/// Builds the single-row header table for the report: identifiers, currency, place of
		/// issue, both parties' addresses, totals in figures and words, seals, original strings,
		/// the QR image and the cancellation data. For 3.3 and later it also adds the fiscal regime
		/// and CFDI use names. Any failure is reported as one header error.
		/// </summary>
		private ComprobanteFiscalDataTable GetComprobantePrintInfo(ComprobanteFiscalInfo comprobante)
		{
			ComprobanteFiscalDataTable comprobanteTable = new ComprobanteFiscalDataTable();
			ComprobanteFiscalRow comprobanteRow = comprobanteTable.NewComprobanteFiscalRow();

			try
			{
				comprobanteRow.UUID = comprobante.TimbreFiscal.UUID;
				comprobanteRow.Serie = comprobante.Serie;
				comprobanteRow.Folio = comprobante.Folio;
				comprobanteRow.Fecha = comprobante.Fecha;
				comprobanteRow.TipoComprobante = GetNombreComprobante(comprobante.TipoComprobante);
				comprobanteRow.Moneda = comprobante.Divisa.Code + "-" + comprobante.Divisa.Nombre;
				comprobanteRow.TipoCambio = comprobante.TipoCambio;
				comprobanteRow.LugarExpedicion = GetLugarExpedicion(comprobante);
				comprobanteRow.SerieCertificado = comprobante.NumeroCertificado;
				comprobanteRow.SerieCertificadoSAT = comprobante.TimbreFiscal.NumeroCertificadoSAT;

				comprobanteRow.RfcEmisor = comprobante.Emisor.RFC;
				comprobanteRow.NombreEmisor = comprobante.Emisor.Nombre;

				EmpresaService empresaService = new EmpresaService(this.SessionID,
						this.Connection,
						this.Transaction);
				EmpresaInfo empresa = empresaService.GetDetailFromCache(comprobante.IdEmpresa);

				comprobanteRow.RfcReceptor = comprobante.Receptor.RFC;
				comprobanteRow.NombreReceptor = comprobante.Receptor.Nombre;

				ContribuyenteService contribuyenteService = new ContribuyenteService(this.SessionID,
						this.Connection,
						this.Transaction);

				ContribuyenteInfo ContEmisor = contribuyenteService.GetDetailFromCache(comprobante.IdContribuyente);

				#region Validar RFC de emisor para añadir datos de sucursal
				// Address layout depends on who issued the receipt. When the issuer RFC differs
				// from the company's, the "Sucursal" fields get the company address and the
				// "Emisor" fields get the taxpayer address. When they match, the two swap. The
				// receiver block is the same in both cases.
				if (comprobanteRow.RfcEmisor != empresa.Contribuyente.RFC)
				{
					#region "Datos para comprobantes generados por la sucursal "
					comprobanteRow.CalleSucursal = empresa.Contribuyente.Domicilio.Calle;
					comprobanteRow.ColoniaSucursal = empresa.Contribuyente.Domicilio.Colonia;
					comprobanteRow.NumExtSucursal = empresa.Contribuyente.Domicilio.NumeroExterior;
					comprobanteRow.NumIntSucursal = empresa.Contribuyente.Domicilio.NumeroInterior;
					comprobanteRow.CPSucursal = empresa.Contribuyente.Domicilio.CodigoPostal;
					comprobanteRow.MunicipioSucursal = empresa.Contribuyente.Domicilio.Poblacion.Municipio.Nombre;
					comprobanteRow.EstadoSucursal = empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Nombre +
						", " + empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Pais.Nombre;
					#endregion

					#region "Datos para nodo de emisor"
					comprobanteRow.CalleEmisor = ContEmisor.Domicilio.Calle;
					comprobanteRow.NumExtEmisor = ContEmisor.Domicilio.NumeroExterior;
					comprobanteRow.NumIntEmisor = ContEmisor.Domicilio.NumeroInterior;
					comprobanteRow.ColoniaEmisor = ContEmisor.Domicilio.Colonia;
					comprobanteRow.CPEmisor = ContEmisor.Domicilio.CodigoPostal;
					comprobanteRow.MunicipioEmisor = ContEmisor.Domicilio.Poblacion.Municipio.Nombre;
					comprobanteRow.EstadoEmisor = ContEmisor.Domicilio.Poblacion.Municipio.Estado.Nombre +
						", " + ContEmisor.Domicilio.Poblacion.Municipio.Estado.Pais.Nombre;
					#endregion
					#region "Datos para nodo de receptor"
					comprobanteRow.CalleReceptor = comprobante.Receptor.Domicilio.Calle;
					comprobanteRow.ColoniaReceptor = comprobante.Receptor.Domicilio.Colonia;
					comprobanteRow.NumExtReceptor = comprobante.Receptor.Domicilio.NumeroExterior;
					comprobanteRow.NumIntReceptor = comprobante.Receptor.Domicilio.NumeroInterior;
					comprobanteRow.CPReceptor = comprobante.Receptor.Domicilio.CodigoPostal;
					comprobanteRow.MunicipioReceptor = comprobante.Receptor.Domicilio.Municipio;
					comprobanteRow.EstadoReceptor = comprobante.Receptor.Domicilio.Estado + ", " + comprobante.Receptor.Domicilio.Pais;
					#endregion

				}
				else
				{
					#region "Datos para comprobantes genarados por la matriz"
					// Issued under the company's own RFC: the "Sucursal" block shows the taxpayer
					// loaded from IdContribuyente, and the issuer block shows the company.
					comprobanteRow.CalleSucursal = ContEmisor.Domicilio.Calle;
					comprobanteRow.ColoniaSucursal = ContEmisor.Domicilio.Colonia;
					comprobanteRow.NumExtSucursal = ContEmisor.Domicilio.NumeroExterior;
					comprobanteRow.NumIntSucursal = ContEmisor.Domicilio.NumeroInterior;
					comprobanteRow.CPSucursal = ContEmisor.Domicilio.CodigoPostal;
					comprobanteRow.MunicipioSucursal = ContEmisor.Domicilio.Poblacion.Municipio.Nombre;
					comprobanteRow.EstadoSucursal = ContEmisor.Domicilio.Poblacion.Municipio.Estado.Nombre +
						", " + ContEmisor.Domicilio.Poblacion.Municipio.Estado.Pais.Nombre;
					#endregion
					#region "Datos para nodo de emisor"
					comprobanteRow.CalleEmisor = empresa.Contribuyente.Domicilio.Calle;
					comprobanteRow.NumExtEmisor = empresa.Contribuyente.Domicilio.NumeroExterior;
					comprobanteRow.NumIntEmisor = empresa.Contribuyente.Domicilio.NumeroInterior;
					comprobanteRow.ColoniaEmisor = empresa.Contribuyente.Domicilio.Colonia;
					comprobanteRow.CPEmisor = empresa.Contribuyente.Domicilio.CodigoPostal;
					comprobanteRow.MunicipioEmisor = empresa.Contribuyente.Domicilio.Poblacion.Municipio.Nombre;
					comprobanteRow.EstadoEmisor = empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Nombre +
						", " + empresa.Contribuyente.Domicilio.Poblacion.Municipio.Estado.Pais.Nombre;
					#endregion
					#region "Datos para nodo de receptor"
					comprobanteRow.CalleReceptor = comprobante.Receptor.Domicilio.Calle;
					comprobanteRow.ColoniaReceptor = comprobante.Receptor.Domicilio.Colonia;
					comprobanteRow.NumExtReceptor = comprobante.Receptor.Domicilio.NumeroExterior;
					comprobanteRow.NumIntReceptor = comprobante.Receptor.Domicilio.NumeroInterior;
					comprobanteRow.CPReceptor = comprobante.Receptor.Domicilio.CodigoPostal;
					comprobanteRow.MunicipioReceptor = comprobante.Receptor.Domicilio.Municipio;
					comprobanteRow.EstadoReceptor = comprobante.Receptor.Domicilio.Estado + ", " + comprobante.Receptor.Domicilio.Pais;
					#endregion
				}
				#endregion

				comprobanteRow.SubTotal = comprobante.SubTotal;
				comprobanteRow.Descuentos = comprobante.Descuentos;
				comprobanteRow.Total = comprobante.Total;
				// The amount in words uses the currency code, so it changes with the receipt's
				// currency.
				comprobanteRow.TotalLetra = Number.ToText(comprobante.Total, "Ma", comprobante.Divisa.Code);
				comprobanteRow.MetodoPago = comprobante.MetodoPago;
				// The payment form is printed only when the receipt has one; otherwise both
				// columns keep their row defaults.
				if (comprobante.FormaPago != String.Empty)
				{
					var formaPago = GetFormaPago(comprobante.FormaPago);
					comprobanteRow.ClaveFormaPago = comprobante.FormaPago;
					comprobanteRow.FormaPago = formaPago.Nombre;
				}

				comprobanteRow.SelloCFDI = comprobante.Sello;
				comprobanteRow.SelloSAT = comprobante.TimbreFiscal.SelloSAT;
				comprobanteRow.CadenaOriginal = comprobante.CadenaOriginal;
				comprobanteRow.CadenaOriginalSAT = comprobante.CadenaOriginalTimbre;
				comprobanteRow.FechaCertificacion = comprobante.TimbreFiscal.Fecha;
				comprobanteRow.QrCode = GetQrCode(comprobante);

				comprobanteRow.Cancelado = comprobante.Cancelado;
				comprobanteRow.FechaCancelacion = comprobante.FechaCancelacion.Date;
				comprobanteRow.Referencia = comprobante.Referencia;
				#region TAGS v3.3
				// Version 3.2 receipts skip these lookups. For 3.3 and later the regime must be
				// numeric text, for example "601", because it is parsed with Int32.Parse.
				if (comprobante.Version >= 3.3M)
				{
					// A non-numeric regime throws here and aborts the whole header, not just this
					// field.
					var regimenFiscal = empresaService.GetRegimenFiscalByID(Int32.Parse(comprobante.Emisor.RegimenFiscal));
					comprobanteRow.RegimenFiscal = regimenFiscal.ID + "-" + regimenFiscal.Nombre;
					var usoCFDI = empresaService.GetUsoCFDIByCode(comprobante.Receptor.UsoCFDI);
					comprobanteRow.UsoCFDI = usoCFDI.Codigo + "-" + usoCFDI.Nombre;
				}
				#endregion
				comprobanteTable.AddComprobanteFiscalRow(comprobanteRow);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener la información de impresión de la raíz.", exception);
			}

			return comprobanteTable;
		}

		/// <summary>
		/// One print row per concept with its codes, quantity, unit, description, unit price,
		/// discount and amount. Taxes are not included here; GetConceptosDetailPrintInfo carries
		/// them.
		/// </summary>
		private ComprobanteConceptosDataTable GetConceptosPrintInfo(ComprobanteFiscalInfo comprobante)
		{
			ComprobanteConceptosDataTable Conceptos = new ComprobanteConceptosDataTable();

			try
			{
				comprobante.Details.ForEach(concepto =>
				{
					ComprobanteConceptosRow conceptoRow = Conceptos.NewComprobanteConceptosRow();
					conceptoRow.CodigoConcepto = concepto.Codigo;
					conceptoRow.ClaveProductoServicio = concepto.ClaveSAT;
					conceptoRow.Cantidad = concepto.Cantidad;
					conceptoRow.UnidadMedida = concepto.UnidadMedida;
					conceptoRow.ClaveUnidadMedida = concepto.ClaveUnidadMedida;
					conceptoRow.Descripcion = concepto.Descripcion;

					#region Desglose de conceptos
					conceptoRow.PrecioUnitario = concepto.ValorUnitario;
					conceptoRow.Descuento = concepto.Descuento;
					conceptoRow.Importe = concepto.Importe;
					#endregion

					Conceptos.AddComprobanteConceptosRow(conceptoRow);
				});
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener la información de impresión de los conceptos.", exception);
			}

			return Conceptos;
		}

		/// <summary>
		/// One print row per concept tax: a concept with no taxes gives one row, and otherwise each
		/// transfer and each withholding gives its own row. The rows of one concept share a 1-based
		/// ID taken from the concept's position. For example, a first concept with one transfer and
		/// one withholding gives two rows with ID 1.
		/// </summary>
		private ComprobanteConceptosImpDataTable GetConceptosDetailPrintInfo(ComprobanteFiscalInfo comprobante)
		{
			ComprobanteConceptosImpDataTable Conceptos = new ComprobanteConceptosImpDataTable();

			try
			{
				// The counter is captured by the lambda and increases once per concept, not once
				// per row.
				int IdConcepto = 0;
				comprobante.Details.ForEach(concepto =>
				{
					IdConcepto++;

					// A concept counts as tax-free only when it has neither transfers nor
					// withholdings.
					if (concepto.Impuestos.Traslados.Count == 0 && concepto.Impuestos.Retenciones.Count == 0)
					{
						ComprobanteConceptosImpRow conceptoRow = Conceptos.NewComprobanteConceptosImpRow();
						conceptoRow.ID = IdConcepto;
						conceptoRow.CodigoConcepto = concepto.Codigo;
						conceptoRow.ClaveProductoServicio = concepto.ClaveSAT;
						// For 3.3 and later the product category is looked up once per row, so a
						// concept with several taxes repeats the lookup.
						if(comprobante.Version >= 3.3M)
                        {
							CategoriaArticulosService categoriaArticulosService = new CategoriaArticulosService(this.SessionID,
							this.Connection,
							this.Transaction);

							CategoriaArticulosInfo categoriaArticulos = new CategoriaArticulosInfo();
							categoriaArticulosService.GetDetail(0, conceptoRow.ClaveProductoServicio, categoriaArticulos, false);
							conceptoRow.CategoriaProductoServicio = categoriaArticulos.Nombre;
						}
						conceptoRow.Cantidad = concepto.Cantidad;
						conceptoRow.UnidadMedida = concepto.UnidadMedida;
						conceptoRow.ClaveUnidadMedida = concepto.ClaveUnidadMedida;
						conceptoRow.Descripcion = concepto.Descripcion;

						conceptoRow.PrecioUnitario = concepto.ValorUnitario;
						conceptoRow.Descuento = concepto.Descuento;
						conceptoRow.Importe = concepto.Importe;

						Conceptos.AddComprobanteConceptosImpRow(conceptoRow);
					}
					else
					{
						// Each transfer copies the concept fields and adds the tax code, factor,
						// rate and tax amount.
						concepto.Impuestos.Traslados.ForEach(Impuesto =>
						{
							ComprobanteConceptosImpRow conceptoRow = Conceptos.NewComprobanteConceptosImpRow();
							conceptoRow.ID = IdConcepto;
							conceptoRow.CodigoConcepto = concepto.Codigo;
							conceptoRow.ClaveProductoServicio = concepto.ClaveSAT;
							if (comprobante.Version >= 3.3M)
							{
								CategoriaArticulosService categoriaArticulosService = new CategoriaArticulosService(this.SessionID,
								this.Connection,
								this.Transaction);

								CategoriaArticulosInfo categoriaArticulos = new CategoriaArticulosInfo();
								categoriaArticulosService.GetDetail(0, conceptoRow.ClaveProductoServicio, categoriaArticulos, false);
								conceptoRow.CategoriaProductoServicio = categoriaArticulos.Nombre;
							}
							conceptoRow.Cantidad = concepto.Cantidad;
							conceptoRow.UnidadMedida = concepto.UnidadMedida;
							conceptoRow.ClaveUnidadMedida = concepto.ClaveUnidadMedida;
							conceptoRow.Descripcion = concepto.Descripcion;

							conceptoRow.PrecioUnitario = concepto.ValorUnitario;
							conceptoRow.Descuento = concepto.Descuento;
							conceptoRow.Importe = concepto.Importe;
							conceptoRow.CodigoImpuesto = Impuesto.Impuesto;
							conceptoRow.TasaOCuota = Impuesto.TasaOCuota;
							conceptoRow.TipoFactor = Impuesto.TipoFactor;
							// A "Cuota" rate is divided by 100 for printing; "Tasa" and other
							// factors keep the stored value. For example, a cuota of 2.5 prints as
							// 0.025.
							if (Impuesto.TipoFactor == "Cuota") conceptoRow.TasaOCuota = conceptoRow.TasaOCuota / 100;

							conceptoRow.Impuesto = ImpuestoInfo.GetNombre(conceptoRow.CodigoImpuesto);
							conceptoRow.ImporteImpuesto = Impuesto.Importe;
							Conceptos.AddComprobanteConceptosImpRow(conceptoRow);
						});

						// Withholding rows do not set TipoFactor and do not apply the Cuota
						// adjustment.
						concepto.Impuestos.Retenciones.ForEach(Impuesto =>
						{
							ComprobanteConceptosImpRow conceptoRow = Conceptos.NewComprobanteConceptosImpRow();
							conceptoRow.ID = IdConcepto;
							conceptoRow.CodigoConcepto = concepto.Codigo;
							conceptoRow.ClaveProductoServicio = concepto.ClaveSAT;
							if (comprobante.Version >= 3.3M)
							{
								CategoriaArticulosService categoriaArticulosService = new CategoriaArticulosService(this.SessionID,
								this.Connection,
								this.Transaction);

								CategoriaArticulosInfo categoriaArticulos = new CategoriaArticulosInfo();
								categoriaArticulosService.GetDetail(0, conceptoRow.ClaveProductoServicio, categoriaArticulos, false);
								conceptoRow.CategoriaProductoServicio = categoriaArticulos.Nombre;
							}
							conceptoRow.Cantidad = concepto.Cantidad;
							conceptoRow.UnidadMedida = concepto.UnidadMedida;
							conceptoRow.ClaveUnidadMedida = concepto.ClaveUnidadMedida;
							conceptoRow.Descripcion = concepto.Descripcion;

							conceptoRow.PrecioUnitario = concepto.ValorUnitario;
							conceptoRow.Descuento = concepto.Descuento;
							conceptoRow.Importe = concepto.Importe;
							conceptoRow.CodigoImpuesto = Impuesto.Impuesto;
							conceptoRow.TasaOCuota = Impuesto.TasaOCuota;
							conceptoRow.Impuesto = ImpuestoInfo.GetNombre(conceptoRow.CodigoImpuesto);
							conceptoRow.ImporteImpuesto = Impuesto.Importe;


							Conceptos.AddComprobanteConceptosImpRow(conceptoRow);
						});
					}

				});
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener la información de impresión de los conceptos.", exception);
			}

			return Conceptos;
		}

		/// <summary>
		/// Builds the tax summary rows. Transfers and withholdings across all concepts are grouped
		/// by tax code, factor and rate, and their amounts summed. Local taxes follow, one row
		/// each. Transfers are tagged "T" and withholdings "R"; local rows get neither tag.
		/// </summary>
		private ComprobanteImpuestosDataTable GetImpuestosPrintInfo(ComprobanteFiscalInfo comprobante)
		{
			ComprobanteImpuestosDataTable Impuestos = new ComprobanteImpuestosDataTable();

			try
			{
				// Grouping example: two concepts with tax 002 at Tasa 0.16 and amounts 16 and 32
				// give one row with amount 48.
				var conceptosTraslados = (from d in comprobante.Details
										  from i in d.Impuestos.Traslados
										  group i by new { i.Impuesto, i.TipoFactor, i.TasaOCuota } into g
										  select new { g.Key.Impuesto, Tasa = g.Key.TasaOCuota, g.Key.TipoFactor, Importe = g.Sum(x => x.Importe) });
				#region "Trasladados"

				foreach (var g in conceptosTraslados)
				{
					#region "Agregamos los traslados"
					ComprobanteImpuestosRow impuestoRow = Impuestos.NewComprobanteImpuestosRow();
					impuestoRow.Impuesto = ImpuestoInfo.GetNombre(g.Impuesto);
					impuestoRow.TipoFactor = g.TipoFactor;
					impuestoRow.TasaOCuota = g.Tasa;
					impuestoRow.Importe = g.Importe;
					// The T/R tag lets the report keep transfers and withholdings apart.
					impuestoRow.TipoAplicacion = "T";

					if (impuestoRow.TipoFactor == "Tasa")
					{
						// Rates are stored as fractions, so 0.16 prints as "(16.00%)". N2 uses the
						// current culture's number format.
						impuestoRow.Impuesto = impuestoRow.Impuesto + " (" + (impuestoRow.TasaOCuota * 100).ToString("N2") + "%)";
					}
					Impuestos.AddComprobanteImpuestosRow(impuestoRow);
					#endregion
				}

				// Withholdings are grouped the same way and their names get the suffix "
				// Retenido".
				var conceptosRetenciones = (from d in comprobante.Details
											from i in d.Impuestos.Retenciones
											group i by new { i.Impuesto, i.TipoFactor, i.TasaOCuota } into g
											select new
											{
												g.Key.Impuesto,
												g.Key.TipoFactor,
												Tasa = g.Key.TasaOCuota,
												Importe = g.Sum(x => x.Importe)
											});

				foreach (var g in conceptosRetenciones)
				{
					#region "Agregamos las retenciones"
					ComprobanteImpuestosRow impuestoRow = Impuestos.NewComprobanteImpuestosRow();
					impuestoRow.Impuesto = ImpuestoInfo.GetNombre(g.Impuesto) + " Retenido";
					impuestoRow.TipoFactor = g.TipoFactor;
					impuestoRow.TasaOCuota = g.Tasa;
					impuestoRow.Importe = g.Importe;
					impuestoRow.TipoAplicacion = "R";

					if (impuestoRow.TipoFactor == "Tasa")
					{
						impuestoRow.Impuesto = impuestoRow.Impuesto + " (" + (impuestoRow.TasaOCuota * 100).ToString("N2") + "%)";
					}

					Impuestos.AddComprobanteImpuestosRow(impuestoRow);
					#endregion
				}
				#endregion

				#region "Locales"
				// Local taxes are copied one row per entry without grouping; the complement exists
				// only when Parse found it.
				if (comprobante.ImpuestosLocales != null)
				{

					comprobante.ImpuestosLocales.Traslados.ForEach(traslado =>
					{
						ComprobanteImpuestosRow impuestoRow = Impuestos.NewComprobanteImpuestosRow();
						impuestoRow.Impuesto = traslado.Impuesto;
						impuestoRow.TasaOCuota = traslado.Tasa;
						impuestoRow.Importe = traslado.Importe;

						Impuestos.AddComprobanteImpuestosRow(impuestoRow);
					});

					comprobante.ImpuestosLocales.Retenciones.ForEach(retencion =>
					{
						ComprobanteImpuestosRow impuestoRow = Impuestos.NewComprobanteImpuestosRow();
						impuestoRow.Impuesto = retencion.Impuesto;
						impuestoRow.TasaOCuota = retencion.Tasa;
						impuestoRow.Importe = retencion.Importe;
						Impuestos.AddComprobanteImpuestosRow(impuestoRow);
					});
				}
				#endregion

			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener la información de impresión de los impuestos.", exception);
			}

			return Impuestos;
		}

		/// <summary>
		/// Builds subtotal rows by VAT rate, using concept amounts and discounts rather than tax
		/// amounts. Tax code 002 is the one the row labels call IVA. Concepts with no 002 transfer
		/// at all fall into one "Subtotal (IVA 0%)" row. Concepts with a 002 Tasa transfer are
		/// summed per rate.
		/// </summary>
		private ComprobanteSubtotalesDataTable GetSubtotalesPrintInfo(ComprobanteFiscalInfo comprobante)
		{
			ComprobanteSubtotalesDataTable Subtotales = new ComprobanteSubtotalesDataTable();

			try
			{
				// A concept with any 002 transfer, whatever its factor, is left out of this group.
				var exento = comprobante.Details.Where(d => d.Impuestos.Traslados.Count(x => x.Impuesto == "002") == 0);

				// Groups the transfers of concepts that carry a 002 Tasa transfer by rate and
				// factor. Only the keys are used below; the summed tax amount is not printed.
				var subtotalPorcientos = (from d in comprobante.Details
										  from i in d.Impuestos.Traslados
										  where d.Impuestos.Traslados.Count(x => x.Impuesto == "002" && x.TipoFactor == "Tasa") > 0
										  group i by new { i.TasaOCuota, i.TipoFactor } into g
										  select new { Tasa = g.Key.TasaOCuota, g.Key.TipoFactor, Importe = g.Sum(x => x.Importe) });

				// Example: concepts of 100 and 50 at 16% and one of 30 without VAT give "Subtotal
				// (IVA 0%)" = 30 and "Subtotal (IVA 16.00%)" = 150.
				if (exento.Count() > 0) // Desglose de subtotales con IVA exento.
				{
					ComprobanteSubtotalesRow subtotalesExento = Subtotales.NewComprobanteSubtotalesRow();
					subtotalesExento.Concepto = "Subtotal (IVA 0%)";
					subtotalesExento.Importe = exento.Sum(x => x.Importe);
					subtotalesExento.Descuento = exento.Sum(x => x.Descuento);
					Subtotales.AddComprobanteSubtotalesRow(subtotalesExento);
				}

				// One row per rate and factor group; groups whose factor is not "Tasa" produce no
				// row.
				foreach (var grupo in subtotalPorcientos) // Desglose de subtotales si hubo uno o más traslados con  IVA .
				{
					if (grupo.TipoFactor == "Tasa")
					{
						ComprobanteSubtotalesRow subtotalesR = Subtotales.NewComprobanteSubtotalesRow();
						subtotalesR.Concepto = "Subtotal (IVA " + (grupo.Tasa * 100).ToString("N2") + "%)";
						// The row sums whole concept amounts whose 002 transfer has this rate. A
						// concept with two VAT rates would count in both rows.
						subtotalesR.Importe = comprobante.Details.Where(d => d.Impuestos.Traslados.Count(x => x.Impuesto == "002" && x.TasaOCuota == grupo.Tasa) > 0).Sum(x => x.Importe);
						subtotalesR.Descuento = comprobante.Details.Where(d => d.Impuestos.Traslados.Count(x => x.Impuesto == "002" && x.TasaOCuota == grupo.Tasa) > 0).Sum(x => x.Descuento);
						Subtotales.AddComprobanteSubtotalesRow(subtotalesR);
					}

				}
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al calcular los subtotales.", exception);
			}

			return Subtotales;
		}

		/// <summary>
		/// One print row per payment of the payments complement, with operation number, ordering
		/// and beneficiary accounts and chain type. Receipts without payments give an empty table.
		/// </summary>
		private ComprobantePagoDataTable GetPagosPrintInfo(ComprobanteFiscalInfo comprobante)
		{
			ComprobantePagoDataTable ComprobantesPagos = new ComprobantePagoDataTable();

			try
			{
				if (comprobante.Pago != null)
				{
					foreach (var Pago in comprobante.Pago)
					{
						ComprobantePagoRow pagoRow = ComprobantesPagos.NewComprobantePagoRow();
						pagoRow.NumOperacion = Pago.NumOperacion;
						pagoRow.RfcEmisorCtaOrd = Pago.RfcEmisorCtaOrd;
						pagoRow.NomBancoOrdExt = Pago.NomBancoOrdExt;
						pagoRow.CtaOrdenante = Pago.CtaOrdenante;
						pagoRow.RfcEmisorCtaBen = Pago.RfcEmisorCtaBen;
						pagoRow.CtaBeneficiario = Pago.CtaBeneficiario;
						pagoRow.TipoCadPago = Pago.TipoCadPago;

						ComprobantesPagos.AddComprobantePagoRow(pagoRow);
					}
				}
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener la información de impresión de los pagos.", exception);
			}

			return ComprobantesPagos;
		}

		/// <summary>
		/// One print row per related document across all payments, carrying its series, folio,
		/// UUID, currency, exchange rate, method, installment and balances. The payment form code
		/// is copied to every row, but its name is looked up only once.
		/// </summary>
		private ComprobantesRelacionadosDataTable GetPagosRelacionadosPrintInfo(ComprobanteFiscalInfo comprobante)
		{
			bool comprobantePagoLoaded = false;
			ComprobantesRelacionadosDataTable PagosRel = new ComprobantesRelacionadosDataTable();

			try
			{
				if (comprobante.Pago != null)
				{
					//usamos un for para validar por cada pago a recibo y mostraremos cada uno de los documentos relacionados
					foreach (ComprobanteFiscal.PagoInfo Pago in comprobante.Pago)
					{
						Pago.DocumentosRelacionados.ForEach(pago =>
						{
							// se agrega el datatable de relacionados a PAGOS.

							ComprobantesRelacionadosRow pagoRow = PagosRel.NewComprobantesRelacionadosRow();
							pagoRow.ClaveFormaPago = Pago.FormaPagoP;
							// The flag is shared across all payments, so only the first row gets
							// FormaPago; the name comes from the payment form service for the
							// receipt's branch.
							if (!comprobantePagoLoaded)
							{
								FormaPagoService FormaPagoService = new FormaPagoService(this.SessionID,
									this.Connection,
									this.Transaction);

								FormaPagoInfo formaPago = new FormaPagoInfo();
								FormaPagoService.GetDetail(comprobante.IdSucursal, Pago.FormaPagoP, formaPago, false);

								pagoRow.FormaPago = formaPago.Nombre;
								comprobantePagoLoaded = true;
							}

							pagoRow.Serie = pago.Serie;
							// The folio must be numeric. long.Parse throws on empty or
							// alphanumeric folios, and the whole table then fails with the wrapped
							// error.
							pagoRow.Folio = long.Parse(pago.Folio);
							pagoRow.IdDocumento = pago.IdDocumento;
							pagoRow.MonedaDR = pago.MonedaDR;
							pagoRow.TipoCambioDR = pago.TipoCambioDR;
							pagoRow.MetodoPagoDR = pago.MetodoPagoDR;
							pagoRow.NumParcialidad = pago.NumParcialidad;
							pagoRow.ImpSaldoAnt = pago.ImpSaldoAnt;
							pagoRow.ImpPagado = pago.ImpPagado;
							pagoRow.ImpSaldoInsoluto = pago.ImpSaldoInsoluto;
							PagosRel.Rows.Add(pagoRow);

						});
					}
				}
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener la información de impresión de los pagos relacionados.", exception);
			}

			return PagosRel;
		}

		/// <summary>
		/// Fills the report's data sources: a one-row header with the company logo, plus the seven
		/// tables built above. Each is registered under the dataset name the report definition
		/// uses, so renaming a table here breaks the binding in the definition.
		/// </summary>
		protected void SetPrintInfo(ComprobanteFiscalInfo comprobante, EmpresaInfo empresa, LocalReport report)
		{
			try
			{
				EncabezadoDataTable encabezadoTable = new EncabezadoDataTable();
				EncabezadoRow encabezado = encabezadoTable.NewEncabezadoRow();

				// The logo is loaded only when the company has one; otherwise the header row keeps
				// a null logo.
				if (empresa.EmpresaBase.Logo.ID != Guid.Empty)
				{
					FileService fileService = new FileService(this.SessionID,
							this.Connection,
							this.Transaction);

					encabezado.Logo = fileService.GetContent(empresa.EmpresaBase.Logo.ID);
				}

				encabezadoTable.AddEncabezadoRow(encabezado);

				ComprobanteFiscalDataTable raiz = GetComprobantePrintInfo(comprobante);
				ComprobanteConceptosDataTable conceptos = GetConceptosPrintInfo(comprobante);
				ComprobanteConceptosImpDataTable conceptosDetailed = GetConceptosDetailPrintInfo(comprobante);
				ComprobanteImpuestosDataTable impuestos = GetImpuestosPrintInfo(comprobante);
				ComprobanteSubtotalesDataTable subtotales = GetSubtotalesPrintInfo(comprobante);
				ComprobantePagoDataTable pagos = GetPagosPrintInfo(comprobante);
				ComprobantesRelacionadosDataTable pagosRel = GetPagosRelacionadosPrintInfo(comprobante);

				// ReportDataSource names must match the DataSet names inside the RDLC definition,
				// or the report fails when it renders.
				report.DataSources.Add(new ReportDataSource("Encabezado", encabezadoTable));
				report.DataSources.Add(new ReportDataSource("Comprobante", raiz));
				report.DataSources.Add(new ReportDataSource("Conceptos", conceptos));
				report.DataSources.Add(new ReportDataSource("ConceptosDetailed", conceptosDetailed));
				report.DataSources.Add(new ReportDataSource("Impuestos", impuestos));
				report.DataSources.Add(new ReportDataSource("Subtotales", subtotales));
				report.DataSources.Add(new ReportDataSource("ComprobantesPago", pagos));
				report.DataSources.Add(new ReportDataSource("ComprobantesRelacionados", pagosRel));
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al cargar la información de impresión del comprobante.", exception);
			}
		}

		private FormatoInfo GetFormatoComprobante(EmpresaInfo empresa, String tipoComprobante)
		{
			Int32 idFormatoComprobante = 0;

			FormatoService formatoService = new FormatoService(this.SessionID,
						this.Connection,
						this.Transaction);

			// The fallback means types such as "T" print with the ingreso layout.
			if (tipoComprobante == "I")
				idFormatoComprobante = empresa.IdFormatoIngreso;
			else if (tipoComprobante == "E")
				idFormatoComprobante = empresa.IdFormatoEgreso;
			else if (tipoComprobante == "N")
				idFormatoComprobante = empresa.IdFormatoReciboNomina;
			else if (tipoComprobante == "P")
				idFormatoComprobante = empresa.IdFormatoPago;	
			else
				idFormatoComprobante = empresa.IdFormatoIngreso;

			// Format definitions come from the format service's cache.
			if (idFormatoComprobante > 0)
			{
				FormatoInfo formato = formatoService.GetDetailFromCache(idFormatoComprobante);
				return formato;
			}
			else
				throw new BusinessException("No se ha establecido el formato para los comprobantes de tipo: " +
					tipoComprobante + " en la empresa: " + empresa.Code + "-" + empresa.EmpresaBase.Nombre);
		}

		/// <summary>
		/// Renders one receipt to PDF bytes: it loads the company's format file as RDLC text, fills
		/// the data sources and renders letter-size pages with half-inch margins. There is no
		/// try/catch here; the public callers wrap errors.
		/// </summary>
		protected byte[] GenerarPdf(ComprobanteFiscalInfo comprobante)
		{
			EmpresaService empresaService = new EmpresaService(this.SessionID,
				this.Connection,
				this.Transaction);

			EmpresaInfo empresa = empresaService.GetDetailFromCache(comprobante.IdEmpresa);



			LocalReport report = new LocalReport();

			FormatoInfo formatoComprobante = GetFormatoComprobante(empresa, comprobante.TipoComprobante);
			UTF8Encoding encoding = new UTF8Encoding();
			// The format file holds the RDLC definition as UTF-8 text.
			String reportContent = encoding.GetString(formatoComprobante.Archivo.Content);

			StringReader reader = new StringReader(reportContent);
			// The definition must be loaded before data sources are added and before Refresh and
			// Render.
			report.LoadReportDefinition(reader);
			SetPrintInfo(comprobante, empresa, report);

			report.Refresh();
			string mimeType = string.Empty;
			string encoding2 = string.Empty;
			string extension = string.Empty;
			// Device settings for the PDF renderer: 8.5 by 11 inch pages with 0.5 inch margins on
			// all sides.
			String deviceInfo = "<DeviceInfo>" +
			  "  <OutputFormat>PDF</OutputFormat>" +
			  "  <PageWidth>8.5in</PageWidth>" +
			  "  <PageHeight>11in</PageHeight>" +
			  "  <MarginTop>0.5in</MarginTop>" +
			  "  <MarginLeft>0.5in</MarginLeft>" +
			  "  <MarginRight>0.5in</MarginRight>" +
			  "  <MarginBottom>0.5in</MarginBottom>" +
			  "</DeviceInfo>";
			Warning[] warnings;
			String[] streams;
			byte[] content = report.Render("PDF", deviceInfo, out mimeType, out encoding2, out extension, out streams, out warnings);
			return content;
		}

		/// <summary>
		/// Renders several receipts into one PDF call. Every receipt uses the same LocalReport:
		/// each pass reloads a definition and adds another set of data sources, and only one render
		/// runs after the loop.
		/// </summary>
		protected byte[] GenerarPdf(List<ComprobanteFiscalInfo> comprobantes)
		{
			LocalReport report = new LocalReport();

			// Each pass repeats the company and format lookups, so receipts may come from
			// different companies.
			foreach (ComprobanteFiscalInfo comprobante in comprobantes)
			{
				EmpresaService empresaService = new EmpresaService(this.SessionID, this.Connection, this.Transaction);

				EmpresaInfo empresa = empresaService.GetDetailFromCache(comprobante.IdEmpresa);


				FormatoInfo formatoComprobante = GetFormatoComprobante(empresa, comprobante.TipoComprobante);
				UTF8Encoding encoding = new UTF8Encoding();
				String reportContent = encoding.GetString(formatoComprobante.Archivo.Content);

				StringReader reader = new StringReader(reportContent);
				// Loading a definition replaces the previous one, so the definition of the last
				// receipt is the one rendered.
				report.LoadReportDefinition(reader);
				SetPrintInfo(comprobante, empresa, report);
			}

			report.Refresh();
			string mimeType = string.Empty;
			string encoding2 = string.Empty;
			string extension = string.Empty;
			String deviceInfo = "<DeviceInfo>" +
			  "  <OutputFormat>PDF</OutputFormat>" +
			  "  <PageWidth>8.5in</PageWidth>" +
			  "  <PageHeight>11in</PageHeight>" +
			  "  <MarginTop>0.5in</MarginTop>" +
			  "  <MarginLeft>0.5in</MarginLeft>" +
			  "  <MarginRight>0.5in</MarginRight>" +
			  "  <MarginBottom>0.5in</MarginBottom>" +
			  "</DeviceInfo>";
			Warning[] warnings;
			String[] streams;
			byte[] content = report.Render("PDF", deviceInfo, out mimeType, out encoding2, out extension, out streams, out warnings);
			return content;
		}

		/// <summary>
		/// Loads a receipt by ID and returns its PDF bytes, wrapping any error with the receipt ID.
		/// </summary>
		public byte[] GenerarPdf(String idComprobanteFiscal)
		{
			try
			{
				ComprobanteFiscalInfo comprobante = this.GetDetail(idComprobanteFiscal);
				return this.GenerarPdf(comprobante);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al generar el PDF del comprobante fiscal: " +
					idComprobanteFiscal, exception);
			}
		}

		/// <summary>
		/// Returns a link to a temporary PDF of the receipt and reuses one generated earlier the
		/// same day. A lookup keyed by receipt ID and today's date finds an existing link. When
		/// none exists or refresh is set, the PDF is rendered, saved as a temporary file and
		/// registered with ArchivosTempUPD.
		/// </summary>
		public FileLink GenerarPdfTemporal(String idComprobanteFiscal, Boolean refresh = false)
		{
			try
			{
				FileLink fileLink = new FileLink();
				// The reuse key is the receipt ID plus today's date at midnight, so a link is
				// reused only within the same calendar day.
				FunctionSQL fx = new FunctionSQL("dbo", "fxArchivosTempSel", this.Connection, this.Transaction);
				fx.Parameters.Add("@Referencia", DbType.String).Value = idComprobanteFiscal;
				fx.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = DateTime.Now.Date;

				DataTable dt = fx.GetTable();

				// Example: a first call today renders and registers; a second call today returns
				// the stored name and URI; tomorrow's first call renders again. refresh true
				// always renders.
				if (dt.Rows.Count == 0 | refresh)
				{
					ComprobanteFiscalInfo comprobante = this.GetDetail(idComprobanteFiscal);
					byte[] bytes = this.GenerarPdf(comprobante);
					FileService fileService = new FileService(this.SessionID,
						this.Connection,
						this.Transaction);
					TemporaryFileInfo temporaryFile = new TemporaryFileInfo();
					temporaryFile.Content = bytes;
					temporaryFile.ContentType = "pdf";
					temporaryFile.Extension = "pdf";
					TemporaryFileInfo file = fileService.Save(temporaryFile);

					fileLink.FileName = comprobante.Serie + comprobante.Folio.ToString() + ".pdf";
					fileLink.Uri = file.FileUri;

					// Registration passes refresh so the procedure can tell a forced rebuild from
					// a first creation.
					StoredProcedure sp = new StoredProcedure("dbo", "ArchivosTempUPD", this.Connection, this.Transaction);
					sp.Parameters.Add("@Referencia", DbType.String).Value = idComprobanteFiscal;
					sp.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = DateTime.Now.Date;
					sp.Parameters.Add("@IdArchivo", DbType.Guid).Value = file.ID;
					sp.Parameters.Add("@FileName", DbType.String).Value = fileLink.FileName;
					sp.Parameters.Add("@Uri", DbType.String).Value = fileLink.Uri;
					sp.Parameters.Add("@Refresh", DbType.Boolean).Value = refresh;
					sp.Execute();

					return fileLink;
				}
				else
				{
					// The stored row supplies the file name and URI; no rendering happens on this
					// path.
					DataRow row = dt.Rows[0];
					fileLink.FileName = fileLink.FileName = row["FileName"].ToString();
					fileLink.Uri = fileLink.Uri = row["Uri"].ToString();
					return fileLink;
				}
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al generar el archivo PDF temporal del comprobante: " +
					idComprobanteFiscal, exception);
			}
		}

		/// <summary>
		/// List version of GenerarPdfTemporal. It returns the URIs in input order, with the same
		/// daily reuse and refresh rules for each receipt.
		/// </summary>
		public List<string> GenerarPdfTemporal(List<String> comprobantes, Boolean refresh = false)
		{
			List<string> list = new List<string>();

			// The first failing receipt stops the loop and throws with that receipt's ID, so the
			// URIs gathered so far are not returned.
			foreach (String idComprobante in comprobantes)
			{
				try
				{
					FileLink fileLink = new FileLink();
					FunctionSQL fx = new FunctionSQL("dbo", "fxArchivosTempSel", this.Connection, this.Transaction);
					fx.Parameters.Add("@Referencia", DbType.String).Value = idComprobante;
					fx.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = DateTime.Now.Date;

					DataTable dt = fx.GetTable();

					if (dt.Rows.Count == 0 | refresh)
					{
						ComprobanteFiscalService comprobanteService = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
						ComprobanteFiscalInfo comprobante = comprobanteService.GetDetail(idComprobante);
						byte[] bytes = this.GenerarPdf(comprobante);
						FileService fileService = new FileService(this.SessionID,
							this.Connection,
							this.Transaction);
						TemporaryFileInfo temporaryFile = new TemporaryFileInfo();
						temporaryFile.Content = bytes;
						temporaryFile.ContentType = "pdf";
						temporaryFile.Extension = "pdf";
						TemporaryFileInfo file = fileService.Save(temporaryFile);

						fileLink.FileName = comprobante.Serie + comprobante.Folio.ToString() + ".pdf";
						fileLink.Uri = file.FileUri;

						StoredProcedure sp = new StoredProcedure("dbo", "ArchivosTempUPD", this.Connection, this.Transaction);
						sp.Parameters.Add("@Referencia", DbType.String).Value = idComprobante;
						sp.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = DateTime.Now.Date;
						sp.Parameters.Add("@IdArchivo", DbType.Guid).Value = file.ID;
						sp.Parameters.Add("@FileName", DbType.String).Value = fileLink.FileName;
						sp.Parameters.Add("@Uri", DbType.String).Value = fileLink.Uri;
						sp.Parameters.Add("@Refresh", DbType.Boolean).Value = refresh;
						sp.Execute();

						list.Add(fileLink.Uri);
					}
					else
					{
						DataRow row = dt.Rows[0];
						fileLink.FileName = fileLink.FileName = row["FileName"].ToString();
						fileLink.Uri = fileLink.Uri = row["Uri"].ToString();
						list.Add(fileLink.Uri);
					}

				}
				catch (Exception exception)
				{
					// The wrapped message names the receipt that failed.
					throw new BusinessException("Error al generar el archivo PDF temporal del comprobante: " +
						idComprobante, exception);
				}
			}

			return list;
		}

		/// <summary>
		/// Same steps as GenerarPdf by ID, only with the temporary-file wording in its error
		/// message.
		/// </summary>
		public byte[] GenerarPrintPdf(String idComprobanteFiscal)
		{
			try
			{
				ComprobanteFiscalInfo comprobante = this.GetDetail(idComprobanteFiscal);
				return this.GenerarPdf(comprobante);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al generar el archivo PDF temporal del comprobante: " +
					idComprobanteFiscal, exception);
			}
		}

		/// <summary>
		/// Queues an email with the receipt's PDF and XML to the taxpayer. An address set for this
		/// receipt type overrides the general one, and an empty address queues nothing.
		/// </summary>
		public void Enviar(ComprobanteFiscalInfo comprobante)
		{
			String correo = comprobante.Contribuyente.Correo;
			// The override is chosen by matching the per-type entry to the receipt's type key.
			ComprobanteCorreo comprobanteCorreo = comprobante.Contribuyente.ComprobantesCorreos.Find(new Predicate<ComprobanteCorreo>(item => item.ComprobanteTipoID == comprobante.TipoComprobante));
			if (comprobanteCorreo != null)
				correo = comprobanteCorreo.Correo;

			// Timbrar calls this after stamping, so the message quotes the new UUID.
			if (correo != string.Empty)
			{
				this.Enviar(comprobante.Identity,
					correo,
					"PDF con representación impresa y XML del comprobante fiscal: " +
					comprobante.TimbreFiscal.UUID);
			}
		}

		/// <summary>
		/// Nothing is mailed here: a job of type ACCOUNTING_SEND_CFD is enqueued with the receipt
		/// ID, address and message serialized as JSON. It is scheduled for now in UTC and uses the
		/// receipt ID as its reference.
		/// </summary>
		public void Enviar(String idComprobanteFiscal, String correo, String mensaje)
		{
			try
			{
				// An empty address returns quietly with no job and no error.
				if (correo == string.Empty)
					return;

				JobEnviarComprobante.Parameters parameters = new JobEnviarComprobante.Parameters();
				parameters.IdComprobanteFiscal = idComprobanteFiscal;
				parameters.Correo = correo;
				parameters.Mensaje = mensaje;

				JobService jobService = new JobService(this.SessionID, this.Connection, this.Transaction);
				Job job = new Job();
				// The job carries only the parameters; the receipt is read again when the job
				// runs.
				job.Parameters = JsonConvert.SerializeObject(parameters);
				job.Reference = idComprobanteFiscal;
				job.ScheduleDate = DateTimeOffset.Now.ToUniversalTime();
				jobService.EnqueueJob("ACCOUNTING_SEND_CFD", job);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al enviar el comprobante fiscal por correo electrónico.",
					exception);
			}
		}

		/// <summary>
		/// Sends the receipt to its configured destination, used by Timbrar when IdDestino is
		/// positive.
		/// </summary>
		private void EnviarDestino(ComprobanteFiscalInfo comprobante)
		{
			this.EnviarDestino(comprobante.Identity, comprobante.IdDestino);
		}

		/// <summary>
		/// Enqueues an ACCOUNTING_COMPROBANTES_DESTINOS job with the receipt and destination IDs as
		/// JSON, scheduled for now in UTC.
		/// </summary>
		public void EnviarDestino(String idComprobante, Int32 idDestino)
		{
			try
			{
				JobEnviarComprobantesDestinos.Parameters parameters = new JobEnviarComprobantesDestinos.Parameters();
				parameters.IdComprobante = idComprobante;
				parameters.IdComprobanteDestino = idDestino;

				JobService jobService = new JobService(this.SessionID, this.Connection, this.Transaction);
				Job job = new Job();
				job.Parameters = JsonConvert.SerializeObject(parameters);
				job.Reference = idComprobante;
				job.ScheduleDate = DateTimeOffset.Now.ToUniversalTime();
				jobService.EnqueueJob("ACCOUNTING_COMPROBANTES_DESTINOS", job);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al enviar el comprobante fiscal " + idComprobante +
					" al destino: " + idDestino.ToString(), exception);
			}
		}

		/// <summary>
		/// Lists invoices for the sending job within a date range. It runs on the connection only,
		/// without the current transaction.
		/// </summary>
		public DataTable EnvioFacturasLST(String IdEmpresa, DateTimeOffset FechaIni, DateTimeOffset FechaFin)
		{
			DataTable dt = new DataTable();
			try
			{
				FunctionSQL fx = new FunctionSQL("Credit", "fxFacturasEnvioJobLST", this.Connection);
				fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
				fx.Parameters.Add("@FechaIni", DbType.DateTimeOffset).Value = FechaIni;
				fx.Parameters.Add("@FechaFin", DbType.DateTimeOffset).Value = FechaFin;
				fx.Fill(dt);
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener la lista de facturas a enviar.", exception);
			}
			return dt;
		}

		/// <summary>
		/// Destination choices for a combo box. A fixed row with ID 0 and "Sin Destino" comes
		/// first, then every row of Accounting.ComprobantesDestinos. That 0 is the value Timbrar
		/// treats as no destination.
		/// </summary>
		public DataTable ComprobantesDestinosList()
		{
			DataTable dt = new DataTable();
			try
			{
				// UNION ALL keeps the fixed row even when a stored destination has the same name.
				SentenceSQL fx = new SentenceSQL("SELECT 0 AS ID, 'Sin Destino' AS Nombre UNION ALL " +
					"SELECT IdComprobanteDestino AS ID, Nombre FROM Accounting.ComprobantesDestinos", this.Connection);

				dt = fx.GetTable();
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al obtener la lista de envios para comprobantes.", exception);
			}
			return dt;
		}

		/// <summary>
		/// Creates a download batch of type ACCOUNTING_COMPROBANTES_DOWNLOAD for the given receipt
		/// IDs, tagged with the session user's company and branch.
		/// </summary>
		public LoteImpresionInfo LoteDescargaGenerar(List<string> IdComprobantes)
		{
			LoteImpresionService LoteDescargaService = new LoteImpresionService(Session.SessionID, this.Connection, this.Transaction);
			JobDescargarComprobantes.Parameters parameters = new JobDescargarComprobantes.Parameters();
			parameters.IdEmpresa = Session.User.IdCompany;
			parameters.IdSucursal = Session.User.IdBranch;
			parameters.Referencia = "Descarga de comprobantes";
			parameters.idComprobantes = IdComprobantes;
			return LoteDescargaService.Create("ACCOUNTING_COMPROBANTES_DOWNLOAD", parameters);
		}

		/// <summary>
		/// Enqueues one export job for the given receipts and returns the new job's ID.
		/// </summary>
		public Int32 LoteExportarGenerar(List<string> IdComprobantes)
		{
			JobExportarComprobantes.Parameters parameters = new JobExportarComprobantes.Parameters();
			parameters.idComprobantes = IdComprobantes;

			JobService jobService = new JobService(this.SessionID, this.Connection, this.Transaction);
			Job job = new Job();
			job.Parameters = JsonConvert.SerializeObject(parameters);
			// The reference is a fresh GUID, so each export is a separate job even for the same
			// receipts.
			job.Reference = Guid.NewGuid().ToString();
			job.ScheduleDate = DateTimeOffset.Now.ToUniversalTime();
			job.ReferenceDate = DateTime.Now;
			Job jobCreate = jobService.EnqueueJob("ACCOUNTING_COMPROBANTES_EXPORT", job);
			return jobCreate.ID;
		}

		/// <summary>
		/// Packs the stored XML of several receipts into a new zip under the file server's _temp_
		/// folder. It returns a link whose URI is relative to that folder. Entries are named series
		/// plus folio with ".xml", and folder paths are dropped.
		/// </summary>
		public FileLink GetXmlFileArr(List<String> IdComprobantesFiscal)
		{
			try

			{
				bool success;
				System.Guid dGuid = new System.Guid();

				dGuid = Guid.NewGuid();

				success = false;

				// The zip path is FileServerPath followed directly by "_temp_\", so FileServerPath
				// must end with a separator and the _temp_ folder must exist.
				Chilkat.Zip zip = new Chilkat.Zip();
				success = zip.UnlockComponent("<CHILKAT_ZIP_UNLOCK_CODE>");
				// Create a new .zip file...
				success = zip.NewZip(Server.FileServerPath.ToString() + @"_temp_\XML-" + dGuid.ToString() + ".zip");

				// Do not include a directory path.  We just want to
				// add an existing file to the zip.
				zip.DiscardPaths = true;

				// Each receipt is loaded in full, which also parses its XML, and its stored file
				// bytes are read by file ID.
				foreach (var IdComprobanteFiscal in IdComprobantesFiscal)
				{

					ComprobanteFiscalService comprobanteService = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
					ComprobanteFiscalInfo comprobante = new ComprobanteFiscalInfo();
					comprobante = comprobanteService.GetDetail(IdComprobanteFiscal);

					FileService Files = new FileService(this.SessionID,
											 this.Connection,
											 this.Transaction);
					// The bytes are the stored file exactly as saved.
					byte[] data = Files.GetContent(Guid.Parse(comprobante.Archivo.ID.ToString()));

					// Two receipts with the same series and folio would produce entries with the
					// same name.
					zip.AppendData(comprobante.Serie + comprobante.Folio + ".xml", data);
				};

				// Write the .zip file
				success = zip.WriteZipAndClose();
				FileLink fileLink = new FileLink();

				// The file name matches the zip's name on disk; the URI repeats the relative
				// folder.
				fileLink.FileName = "XML-" + dGuid + ".zip";

				// The URI is relative to the file server root, matching where NewZip created the
				// file.
				fileLink.Uri = @"_temp_\XML-" + dGuid + ".zip";

				return fileLink;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al generar el archivo Zip temporal de los comprobantes",
					exception);
			}

		}

		/// <summary>
		/// Same as GetXmlFileArr but with freshly rendered PDFs. Each PDF is also saved as a
		/// temporary file, and its bytes are added to the zip as series plus folio with ".pdf".
		/// </summary>
		public FileLink GenerarPdfTemporalArr(List<String> IdComprobantesFiscal)
		{
			try
			{
				bool success;
				System.Guid dGuid = new System.Guid();

				dGuid = Guid.NewGuid();

				success = false;
				Chilkat.Zip zip = new Chilkat.Zip();
				success = zip.UnlockComponent("<CHILKAT_ZIP_UNLOCK_CODE>");
				// Create a new .zip file...
				success = zip.NewZip(Server.FileServerPath.ToString() + @"_temp_\PDF-" + dGuid.ToString() + ".zip");

				// Do not include a directory path.  We just want to
				// add an existing file to the zip.
				zip.DiscardPaths = true;

				foreach (var IdComprobanteFiscal in IdComprobantesFiscal)
				{
					ComprobanteFiscalService comprobanteService = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
					ComprobanteFiscalInfo comprobante = comprobanteService.GetDetail(IdComprobanteFiscal);
					// Rendering goes through GenerarPdf, so every receipt needs a configured
					// format for its type.
					byte[] bytes = this.GenerarPdf(comprobante);
					FileService fileService = new FileService(this.SessionID,
							this.Connection,
							this.Transaction);
					TemporaryFileInfo temporaryFile = new TemporaryFileInfo();
					temporaryFile.Content = bytes;
					temporaryFile.ContentType = "pdf";
					temporaryFile.Extension = "pdf";
					TemporaryFileInfo file = fileService.Save(temporaryFile);
					var content = temporaryFile.Content;

					// The zip entry takes the bytes from the temporary file object that was just
					// saved.
					zip.AppendData(comprobante.Serie + comprobante.Folio + ".pdf", content);
				};
				// Write the .zip file
				success = zip.WriteZipAndClose();

				FileLink fileLink = new FileLink();

				fileLink.FileName = "PDF-" + dGuid + ".zip";

				fileLink.Uri = @"_temp_\PDF-" + dGuid + ".zip";

				return fileLink;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al generar el archivo Zip temporal de los comprobantes",
					exception);
			}
		}

		#endregion
		#region "Métodos de verificación"

		/// <summary>
		/// Returns the receipt ID for a UUID as text. A null or DBNull result throws a not-found
		/// BusinessException, which reaches the caller unchanged.
		/// </summary>
		public String GetComprobanteByUUID(String uuid)
		{
			try
			{
				FunctionSQL fx = new FunctionSQL("Accounting", "fxComprobanteByUUID", this.Connection, this.Transaction);
				fx.Parameters.Add("@UUID", DbType.String).Value = uuid;
				Object scalar = fx.GetScalar();

				// Both null and DBNull are checked because the scalar can come back as either when
				// no row matches.
				if (scalar == null || scalar == DBNull.Value)
				{
					throw new BusinessException("No se encontró un comprobante con el folio " + uuid);
				}

				return scalar.ToString();
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al consultar el identificador del comprobante", exception);
			}
		}

		/// <summary>
		/// Checks a QR verification string against the SAT. It returns true only for "Vigente" and
		/// throws for any other state, so it never returns false.
		/// </summary>
		public bool ValidarSAT(String qrString)
		{
			try
			{
				String acuse = String.Empty;
				String Estado = this.ConsultaSAT<String>(qrString, "Estado", out acuse, null, null);
				// Status text is compared exactly, so a change in case or accents in the SAT's
				// wording counts as not valid.
				Boolean validado = Estado == "Vigente";
				if (!validado)
				{
					throw new BusinessException("El comprobante no fue encontrado en la base de datos del SAT ó el comprobante ya está cancelado.");
				}
				return validado;
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Ocurrió un problema al validar el comprobante", exception);
			}
		}

		/// <summary>
		/// Asks the SAT about a stored receipt and stores the reply as a CONSULTA_SAT
		/// acknowledgment. It records the outcome with the time in ConmprobantesVerificacionesUPD,
		/// and throws when the receipt is not "Vigente". The records are written before the throw,
		/// inside the caller's transaction.
		/// </summary>
		public void ValidarComprobatenSAT(String idComprobante)
		{
			try
			{
				ComprobanteFiscalInfo comprobante = this.GetDetail(idComprobante);
				String qrString = GetQrString(comprobante);
				String acuse = String.Empty;
				String Estado = this.ConsultaSAT<String>(qrString, "Estado", out acuse, null, null);
				Boolean validado = Estado == "Vigente";
				// CONSULTA_SAT acknowledgments are stored without the folio status check used for
				// cancellations.
				this.UpdateAcuseCancelacion(comprobante.TimbreFiscal.UUID, acuse, comprobante.Identity, comprobante.FechaSys, "CONSULTA_SAT");

				// Registrar el resultado de la consulta al SAT
				StoredProcedure sp1 = new StoredProcedure("Accounting", "ConmprobantesVerificacionesUPD", this.Connection, this.Transaction);
				// The verification row carries the receipt key, the time of the check and the
				// boolean result.
				sp1.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
				sp1.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
				sp1.Parameters.Add("@Hora", DbType.DateTimeOffset).Value = DateTimeOffset.Now;
				sp1.Parameters.Add("@Vigente", DbType.Boolean).Value = validado;
				sp1.Execute();
				// Throwing after the writes keeps the failed check on record unless the caller
				// rolls back.
				if (!validado)
				{
					throw new BusinessException("El comprobante no fue encontrado en la base de datos del SAT ó el comprobante ya está cancelado.");
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Ocurrió un problema al validar el comprobante", exception);
			}
		}

		/// <summary>
		/// Queries the SAT for a stored receipt and returns whether it is "Vigente". Nothing is
		/// stored, and a non-current state returns false, not an exception.
		/// </summary>
		public bool ValidarComprobanteByIdComprobante(String idComprobante)
		{
			try
			{
				ComprobanteFiscalInfo comprobante = this.GetDetail(idComprobante);
				String qrString = GetQrString(comprobante);
				string acuse = string.Empty;
				String Estado = this.ConsultaSAT<String>(qrString, "Estado", out acuse, null, null);
				Boolean validado = Estado == "Vigente";
				return validado;
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Ocurrió un problema al validar el comprobante", exception);
			}
		}

		/// <summary>
		/// Same steps as ValidarComprobatenSAT: query, store the acknowledgment, record the
		/// verification, and throw when the receipt is not current.
		/// </summary>
		public void EstatusVigente(String idComprobante)
		{
			try
			{
				ComprobanteFiscalInfo comprobante = this.GetDetail(idComprobante);
				String qrString = GetQrString(comprobante);
				String acuse = String.Empty;
				String Estado = this.ConsultaSAT<String>(qrString, "Estado", out acuse, null, null);
				Boolean validado = Estado == "Vigente";
				this.UpdateAcuseCancelacion(comprobante.TimbreFiscal.UUID, acuse, comprobante.Identity, comprobante.FechaSys, "CONSULTA_SAT");

				// Registrar el resultado de la consulta al SAT
				StoredProcedure sp1 = new StoredProcedure("Accounting", "ConmprobantesVerificacionesUPD", this.Connection, this.Transaction);
				sp1.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
				sp1.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
				sp1.Parameters.Add("@Hora", DbType.DateTimeOffset).Value = DateTimeOffset.Now;
				sp1.Parameters.Add("@Vigente", DbType.Boolean).Value = validado;
				sp1.Execute();
				if (!validado)
				{
					throw new BusinessException("El comprobante no fue encontrado en la base de datos del SAT ó el comprobante ya está cancelado.");
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Ocurrió un problema al validar el comprobante", exception);
			}
		}

		/// <summary>
		/// True when the SAT reports the receipt "Cancelado". The query goes through
		/// GetConsultaSAT, so the acknowledgment is stored only when saveAcuse is set and a receipt
		/// object is known.
		/// </summary>
		public bool CanceladoSAT(String idComprobante, bool saveAcuse = true, String qrString = null, ComprobanteFiscalInfo comprobante = null)
		{
			try
			{
				String Estado = this.GetConsultaSAT(idComprobante, "Estado", null, saveAcuse, qrString, comprobante);
				return Estado == "Cancelado";
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Ocurrió un problema al validar el comprobante", exception);
			}
		}

		/// <summary>
		/// True when the SAT's cancellation status is "En proceso", meaning a cancellation is
		/// awaiting an answer.
		/// </summary>
		public bool CancelacionEnProceso(String idComprobante, bool saveAcuse = true, String qrString = null, ComprobanteFiscalInfo comprobante = null)
		{
			try
			{
				String Estado = this.GetConsultaSAT(idComprobante, "EstatusCancelacion", String.Empty, saveAcuse, qrString, comprobante);
				return Estado == "En proceso";
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al consultar el estatus de cancelación", exception);
			}
		}

		/// <summary>
		/// True for either "Cancelable sin aceptación" or "Cancelable con aceptación". Any other
		/// text, such as "No cancelable", gives false.
		/// </summary>
		public bool EsCancelable(String idComprobante, bool saveAcuse = true, String qrString = null, ComprobanteFiscalInfo comprobante = null)
		{
			try
			{
				String Estado = this.GetConsultaSAT(idComprobante, "EsCancelable", "Cancelable sin aceptación", saveAcuse, qrString, comprobante);
				return Estado == "Cancelable sin aceptación" || Estado == "Cancelable con aceptación";
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Ocurrió un problema al validar el comprobante", exception);
			}
		}

		/// <summary>
		/// True only for cancellation without acceptance. Cancelar uses this to decide whether to
		/// call the PAC or stop.
		/// </summary>
		public bool EsCancelableSinAceptacion(String idComprobante, bool saveAcuse = true, String qrString = null, ComprobanteFiscalInfo comprobante = null)
		{
			try
			{
				String Estado = this.GetConsultaSAT(idComprobante, "EsCancelable", "Cancelable sin Aceptación", saveAcuse, qrString, comprobante);
				return Estado == "Cancelable sin aceptación";
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Ocurrió un problema al validar el comprobante", exception);
			}
		}

		/// <summary>
		/// Reads the same EsCancelable property and compares it with the with-acceptance wording.
		/// </summary>
		public bool EsCancelableConAceptacion(String idComprobante, bool saveAcuse = true, String qrString = null, ComprobanteFiscalInfo comprobante = null)
		{
			try
			{
				String Estado = this.GetConsultaSAT(idComprobante, "EsCancelable", "Cancelable con aceptación", saveAcuse, qrString, comprobante);
				return Estado == "Cancelable con Aceptación";
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Ocurrió un problema al validar el comprobante", exception);
			}
		}

		/// <summary>
		/// Shared SAT query behind the status checks. It resolves a QR string from the given string
		/// or from the receipt, reads one named property of the SAT reply, and optionally stores
		/// the reply as a CONSULTA_SAT acknowledgment. An unstamped receipt returns "Cancelable sin
		/// aceptación" without contacting the SAT, whatever property was asked.
		/// </summary>
		private String GetConsultaSAT(String idComprobante, String propiedad, String defaultValue = null, bool saveAcuse = true, String qrString = null, ComprobanteFiscalInfo comprobante = null)
		{
			try
			{
				// The receipt is loaded only when neither a QR string nor a receipt object was
				// given.
				if (qrString == null && comprobante == null)
					comprobante = this.GetDetail(idComprobante);

				// This early return applies to every property. For "Estado" it yields a value
				// other than "Cancelado", so CanceladoSAT reports false for unstamped receipts.
				if (qrString == null && String.IsNullOrEmpty(comprobante.TimbreFiscal.UUID))
					return "Cancelable sin aceptación";

				if (qrString == null)
					qrString = this.GetQrString(comprobante);

				if (qrString == null)
					throw new Exception("Comprobante fiscal no especificado");

				String satAcuse = "";
				String respuesta = this.ConsultaSAT<String>(qrString, propiedad, out satAcuse, defaultValue, null);
				// With only a QR string there is no receipt to attach the acknowledgment to, so
				// nothing is stored even when saveAcuse is set.
				if (saveAcuse && comprobante != null) this.UpdateAcuseCancelacion(comprobante.TimbreFiscal.UUID, satAcuse, comprobante.Identity, comprobante.FechaSys, "CONSULTA_SAT");
				return respuesta;
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Ocurrió un problema al validar el comprobante", exception);
			}
		}

		/// <summary>
		/// Runs the SAT query unless an acknowledgment is passed in, serializes the reply to XML in
		/// satAcuse, and returns the property named by name cast to T. For example, name "Estado"
		/// returns acuse.Estado. "No Encontrado" throws with the status code and the QR string.
		/// </summary>
		public T ConsultaSAT<T>(String qrString, String name, out String satAcuse, T defaultValue, SAT.Validacion.Acuse acuse = null)
		{
			try
			{
				// Passing an existing acknowledgment lets several properties be read from a single
				// SAT call.
				if (acuse == null)
					acuse = this.ConsultaSAT(qrString);

				// A receipt unknown to the SAT is reported before serialization, so satAcuse is
				// not produced for it.
				if (acuse.Estado == "No Encontrado")
					throw new BusinessException(acuse.CodigoEstatus + "\r\n." + qrString);


				StringWriter writer = new StringWriter();
				XmlSerializer serializer = new XmlSerializer(typeof(SAT.Validacion.Acuse));
				// XmlSerializer produces the XML text stored later as the acknowledgment of a
				// CONSULTA_SAT query.
				serializer.Serialize(writer, acuse);
				satAcuse = writer.ToString();


				// The property is found by reflection. A wrong name or a null value both throw
				// "Parametro no definido", and a value that is not a T fails the cast.
				Object value = acuse.GetType().GetProperty(name)?.GetValue(acuse);
				if (value == null) throw new BusinessException("Parametro no definido en la consulta del SAT");
				return (T)value;
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al consultar el comprobante en el SAT.", exception);
			}
		}

		/// <summary>
		/// Calls the SAT's CFDI query web service with the QR string. It creates a new client on
		/// each call, using the configured URL and the unlimited HTTPS binding.
		/// </summary>
		private SAT.Validacion.Acuse ConsultaSAT(String qrString)
		{
			try
			{
				// The endpoint URL is read from configuration on every call.
				EndpointAddress address = new EndpointAddress(Server.Configuration.GetValue("Configuracion/Contabilidad/SAT", "UrlConsultaCFDI"));
				Binding binding = this.GetValidationServiceBinding();

				// The client uses the binding from GetValidationServiceBinding, so the endpoint
				// must be https.
				ConsultaCFDIServiceClient client = new ConsultaCFDIServiceClient(binding, address);
				SAT.Validacion.Acuse acuse = client.Consulta(qrString);
				return acuse;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al consultar el comprobante en el SAT.", exception);
			}
		}
		#endregion

		#region "Métodos para el manejo de cancelaciones"

		/// <summary>
		/// Asks the company's PAC for pending cancellation requests addressed to the company RFC
		/// and returns the PAC's answer as it comes.
		/// </summary>
		public String[] GetPeticionesPendientes(Int32 idCompany)
		{
			try
			{
				EmpresaService empresaService = new EmpresaService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				EmpresaInfo empresa = empresaService.GetDetailFromCache(idCompany);

				PACService pacService = new PACService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				PACInfo pac = pacService.GetDetailFromCache(empresa.IdPac);




				IPAC timbrador = GetTimbrador(pac);
				timbrador.IniciarSesion(empresa.Contribuyente.RFC, pac.Usuario, pac.Password, pac.UrlLogin);
				return timbrador.ObtenerPeticionesPendientes(empresa.Contribuyente.RFC, pac.UrlPeticionPendiente);
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al consultar peitciones pendientes", exception);
			}
		}

		/// <summary>
		/// Overload that discards the acknowledgment ID.
		/// </summary>
		public String AcetparRechazarSolicitud(Int32 idSucursal, Boolean aceptacion, String[] uuids, String idComprobante = "", DateTime fechaComprobante = default(DateTime))
		{
			int idAcuse;
			return AcetparRechazarSolicitud(idSucursal, aceptacion, uuids, out idAcuse, idComprobante, fechaComprobante);
		}

		/// <summary>
		/// Accepts or rejects cancellation requests for several UUIDs in one PAC call, using the
		/// certificate of the branch's income series. The same acknowledgment is then stored once
		/// per UUID, each checked for that UUID's status. idAcuse ends as the ID of the last one
		/// stored.
		/// </summary>
		public String AcetparRechazarSolicitud(Int32 idSucursal, Boolean aceptacion, String[] uuids, out int idAcuse, String idComprobante = "", DateTime fechaComprobante = default(DateTime))
		{
			try
			{
				idAcuse = 0;

				SucursalService sucursalService = new SucursalService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				SucursalInfo sucursal = sucursalService.GetDetailFromCache(idSucursal);

				EmpresaService empresaService = new EmpresaService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				EmpresaInfo empresa = empresaService.GetDetailFromCache(sucursal.IdCompany);

				SerieFiscalService serieService = new SerieFiscalService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				SerieFiscalInfo serie = serieService.GetDetailFromCache(sucursal.IdSerieIngreso);

				CFDCertificadoService cfdCertificadoService = new CFDCertificadoService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				CFDCertificadoInfo certificado = cfdCertificadoService.GetDetailFromCache(serie.IdCFDCertificado);

				ContribuyenteService contribuyenteService = new ContribuyenteService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				ContribuyenteInfo contribuyente = contribuyenteService.GetDetailFromCache(empresa.IdContribuyente);

				PACService pacService = new PACService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				PACInfo pac = pacService.GetDetailFromCache(empresa.IdPac);

				IPAC timbrador = GetTimbrador(pac);
				timbrador.IniciarSesion(empresa.Contribuyente.RFC, pac.Usuario, pac.Password, pac.UrlLogin);
				// A single request answers every UUID; the processing RFC is that of the company's
				// taxpayer record.
				String acuseCancelacion = timbrador.ProcesarRespuestaAceptacionRechazo(uuids, contribuyente.RFC, aceptacion, certificado, pac.UrlAceptacionRechazo);
				// Example: UUIDs A and B store the same acknowledgment twice, checked for A and
				// then for B. If A's status is an error, B is never stored.
				foreach (String uuid in uuids)
				{
					this.UpdateAcuseCancelacion(uuid, acuseCancelacion, idComprobante, fechaComprobante, out idAcuse, "ACEPTACION_RECHAZO_SOLICITUD");
				}

				return acuseCancelacion;
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al aceptar/rechazar la solicitud de cancelación", exception);
			}
		}

		#endregion

		#region "Bitácora de documentos"
		/// <summary>
		/// Records a stamping error for a receipt on a connection and transaction of its own,
		/// committed at once. The record therefore survives a rollback of the caller's work. Any
		/// failure is written to the event log and never thrown, so logging cannot mask the
		/// original error.
		/// </summary>
		public static void LogErrorTimbrado(String idComprobante, DateTime fechaSys, String exception)
		{
			try
			{
				// Being static and independent of the service's Connection, it can be called from
				// a catch block after the shared transaction has failed.
				IDbConnection connection = DataServices.OpenConnection();
				IDbTransaction transaction = null;

				try
				{
					// The error row commits alone; a failed insert rolls back only this
					// transaction.
					transaction = connection.BeginTransaction();

					StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesErroresUPD", connection, transaction);
					sp.Parameters.Add("@ID", DbType.String).Value = idComprobante;
					sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = fechaSys;
					sp.Parameters.Add("@Hora", DbType.DateTime).Value = DateTime.Now;
					sp.Parameters.Add("@ErrorTimbrado", DbType.String).Value = exception;
					sp.Execute();
					transaction.Commit();
				}
				catch (Exception exc)
				{
					if (transaction != null)
						transaction.Rollback();

					throw exc;
				}
				finally
				{
					DataServices.CloseConnection(connection);
				}
			}
			catch (Exception ex)
			{
				// Swallowing here ensures Timbrar's catch goes on to throw its own
				// BusinessException.
				EventLog.LogException(ex);
			}
		}


		#endregion

		#region "Constructores"

		/// <summary>
		/// Crea una instancia del servicio del comprobante fiscal
		/// </summary>
		/// <param name="sessionID">Identificador de la sesión</param>
		public ComprobanteFiscalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "Comprobantes", "ComprobantesDet", "ACCOUNTING_COMPROBANTE",
			"IdComprobante", sessionID)
		{
			// Connection and transaction may be null when created through the shorter
			// constructors; every SQL helper here receives them as they are.
			this.Connection = connection;
			this.Transaction = transaction;
		}

		#endregion
		#region "ICatalogActions generated code"

		/// <summary>
		/// Constructor without a transaction. Queries run on the connection outside any
		/// transaction.
		/// </summary>
		public ComprobanteFiscalService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
		{
		}

		/// <summary>
		/// Constructor with neither connection nor transaction; both stay null.
		/// </summary>
		public ComprobanteFiscalService(Guid sessionID) : this(sessionID, null)
		{
		}

		/// <summary>
		/// Internal constructor with an empty session ID.
		/// </summary>
		internal ComprobanteFiscalService() : this(System.Guid.Empty)
		{
		}

		public override ComprobanteFiscalInfo Create()
		{
			return new ComprobanteFiscalInfo();
		}

		/// <summary>
		/// Loads a receipt in three steps. The base reads the header and details. If a file is
		/// linked, its XML is parsed into the same object. Then the database columns are applied
		/// over the parsed values, so stored values such as issuer and receiver names win over the
		/// XML. The receiver's town names and the taxpayer are loaded when their IDs are positive.
		/// </summary>
		public override ComprobanteFiscalInfo GetDetail(String documentId)
		{
			// base.GetDetail has to run first because the DocInfo columns read below are used only
			// after it.
			ComprobanteFiscalInfo model = base.GetDetail(documentId);

			// The cast assumes the column is never DBNull; a receipt without a file must store
			// Guid.Empty.
			Guid idArchivo = (Guid)DocInfo["Archivo"];

			// Without a file no parsing happens, so XML-only fields such as the stamp keep their
			// defaults.
			if (idArchivo != Guid.Empty)
			{
				FileService fileService = new FileService(this.SessionID,
					this.Connection,
					this.Transaction);

				model.Archivo = fileService.Load(idArchivo);
				UTF8Encoding encoding = new UTF8Encoding();
				byte[] data = fileService.GetContent(model.Archivo.ID);
				String xml = encoding.GetString(data);
				// Parse keeps the already loaded Archivo because its ID is non-empty.
				this.Parse(xml, model);
			}
			// The casts below assume these columns are never DBNull; a null value fails with
			// InvalidCastException.
			model.IdSerie = (Int32)DocInfo["IdCFDSerie"];
			model.IdContribuyente = (Int32)DocInfo["IdContribuyente"];
			model.IdDocumento = DocInfo["IdDocumento"].ToString();
			model.FechaDocumento = (DateTime)DocInfo["FechaDocumento"];
			model.CadenaOriginal = DocInfo["CadenaOriginal"].ToString();
			model.CadenaOriginalTimbre = DocInfo["CadenaOriginalCert"].ToString();
			model.Credito = (Boolean)DocInfo["Credito"];
			model.DiasCredito = (Int32)DocInfo["DiasCredito"];
			model.IdAddenda = (Int32)DocInfo["IdComprobanteAddenda"];
			model.IdDestino = (Int32)DocInfo["IdComprobanteDestino"];
			model.GLNBuyer = DocInfo["GLNBuyer"].ToString();
			model.GLNSeller = DocInfo["GLNSeller"].ToString();
			model.GLNStore = DocInfo["GLNStore"].ToString();
			model.SellerID = DocInfo["SellerID"].ToString();
			model.Referencia = DocInfo["Referencia"].ToString();
			model.Observaciones = DocInfo["Observaciones"].ToString();
			model.Cancelado = (Boolean)DocInfo["Cancelado"];

			// The cancellation date is the one nullable column that is checked; otherwise
			// FechaCancelacion keeps its default.
			if (DocInfo["FechaCancelacion"] != DBNull.Value)
			{
				model.FechaCancelacion = (DateTimeOffset)DocInfo["FechaCancelacion"];
			}

			model.AcuseCancelacion = DocInfo["AcuseCancelacion"].ToString();
			model.ErrorTimbrado = DocInfo["ErrorTimbrado"].ToString();
			model.IdPAC = (Int32)DocInfo["IdPAC"];
			model.Emitido = (Boolean)DocInfo["Emitido"];
			model.IdEmpresa = (Int32)DocInfo["IdEmpresa"];
			model.IdSucursal = (Int32)DocInfo["IdSucursal"];
			model.Emisor.Nombre = DocInfo["NombreEmisor"].ToString();
			model.Receptor.Nombre = DocInfo["NombreReceptor"].ToString();
			model.Receptor.Domicilio.Calle = DocInfo["CalleReceptor"].ToString();
			model.Receptor.Domicilio.Colonia = DocInfo["ColoniaReceptor"].ToString();
			model.Receptor.Domicilio.NumeroExterior = DocInfo["NumExtReceptor"].ToString();
			model.Receptor.Domicilio.NumeroInterior = DocInfo["NumIntReceptor"].ToString();
			model.Receptor.Domicilio.CodigoPostal = DocInfo["CPReceptor"].ToString();
			// The receiver's town, state and country names are not stored on the receipt; they
			// come from the town ID.
			int idPoblacion = (int)DocInfo["IdPoblacionReceptor"];

			// An ID of 0 leaves the municipality, state and country from the parsed XML or the
			// defaults.
			if (idPoblacion > 0)
			{
				Miratix.Kernel.General.PoblacionService poblacionService = new Kernel.General.PoblacionService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				Miratix.Kernel.General.PoblacionInfo poblacion = poblacionService.Create();
				poblacionService.GetDetail(idPoblacion, poblacion, true);

				model.Receptor.Domicilio.Municipio = poblacion.Municipio.Nombre;
				model.Receptor.Domicilio.Estado = poblacion.Municipio.Estado.Nombre;
				model.Receptor.Domicilio.Pais = poblacion.Municipio.Estado.Pais.Nombre;
			}

			// The taxpayer is loaded into the existing Contribuyente object; Enviar reads its
			// email addresses.
			if (model.IdContribuyente > 0)
			{
				ContribuyenteService contribuyenteService = new ContribuyenteService(
					this.SessionID,
					this.Connection,
					this.Transaction);

				contribuyenteService.GetDetail(model.IdContribuyente, model.Contribuyente, false);
			}
			return model;
		}

		/// <summary>
		/// Saves a receipt. Each call saves ContenidoXML as a new file, adds the header parameters
		/// to SPUpdate and lets the base write the header. It then writes relations, summary taxes,
		/// payments and payroll under the new identity and activates the document. Generar calls
		/// this after signing.
		/// </summary>
		public override ComprobanteFiscalInfo Update(ComprobanteFiscalInfo comprobanteFiscal)
		{
			// The file is created first because its ID is one of the header parameters.
			comprobanteFiscal.Archivo = CreateFile(comprobanteFiscal.ContenidoXML);
			// Parameters are added before base.Update, which is expected to run SPUpdate with
			// them.
			this.SPUpdate.Parameters.Add("@UUID", DbType.String).Value = comprobanteFiscal.TimbreFiscal.UUID;
			this.SPUpdate.Parameters.Add("@Serie", DbType.String).Value = comprobanteFiscal.Serie;
			this.SPUpdate.Parameters.Add("@IdCFDSerie", DbType.Int32).Value = comprobanteFiscal.IdSerie;
			this.SPUpdate.Parameters.Add("@Folio", DbType.Int64).Value = comprobanteFiscal.Folio;
			this.SPUpdate.Parameters.Add("@FechaComprobante", DbType.DateTimeOffset).Value = comprobanteFiscal.Fecha;
			this.SPUpdate.Parameters.Add("@IdContribuyente", DbType.Int32).Value = comprobanteFiscal.IdContribuyente;
			this.SPUpdate.Parameters.Add("@IdDocumento", DbType.String).Value = comprobanteFiscal.IdDocumento;
			this.SPUpdate.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = comprobanteFiscal.FechaDocumento;
			this.SPUpdate.Parameters.Add("@Archivo", DbType.Guid).Value = comprobanteFiscal.Archivo.ID;
			this.SPUpdate.Parameters.Add("@RFCEmisor", DbType.String).Value = comprobanteFiscal.Emisor.RFC;
			this.SPUpdate.Parameters.Add("@RFCReceptor", DbType.String).Value = comprobanteFiscal.Receptor.RFC;
			this.SPUpdate.Parameters.Add("@NombreEmisor", DbType.String).Value = comprobanteFiscal.Emisor.Nombre;
			this.SPUpdate.Parameters.Add("@NombreReceptor", DbType.String).Value = comprobanteFiscal.Receptor.Nombre;
			this.SPUpdate.Parameters.Add("@CadenaOriginal", DbType.String).Value = comprobanteFiscal.CadenaOriginal;
			this.SPUpdate.Parameters.Add("@CadenaOriginalCert", DbType.String).Value = comprobanteFiscal.CadenaOriginalTimbre;
			this.SPUpdate.Parameters.Add("@SelloDigital", DbType.String).Value = comprobanteFiscal.Sello;
			this.SPUpdate.Parameters.Add("@SelloSAT", DbType.String).Value = comprobanteFiscal.TimbreFiscal.SelloSAT;
			this.SPUpdate.Parameters.Add("@NumCertificado", DbType.String).Value = comprobanteFiscal.NumeroCertificado;
			this.SPUpdate.Parameters.Add("@NumCertificadoSAT", DbType.String).Value = comprobanteFiscal.TimbreFiscal.NumeroCertificadoSAT;
			this.SPUpdate.Parameters.Add("@CalleReceptor", DbType.String).Value = comprobanteFiscal.Receptor.Domicilio.Calle;
			this.SPUpdate.Parameters.Add("@NumExtReceptor", DbType.String).Value = comprobanteFiscal.Receptor.Domicilio.NumeroExterior;
			this.SPUpdate.Parameters.Add("@NumIntReceptor", DbType.String).Value = comprobanteFiscal.Receptor.Domicilio.NumeroInterior;
			this.SPUpdate.Parameters.Add("@ColoniaReceptor", DbType.String).Value = comprobanteFiscal.Receptor.Domicilio.Colonia;
			this.SPUpdate.Parameters.Add("@CPReceptor", DbType.String).Value = comprobanteFiscal.Receptor.Domicilio.CodigoPostal;
			this.SPUpdate.Parameters.Add("@IdPoblacionReceptor", DbType.Int32).Value = comprobanteFiscal.Receptor.Domicilio.IdPoblacion;

			// The type is looked up by key first. When that fails, the long names "ingreso",
			// "egreso" and "traslado" map to I, E and T.
			TipoComprobanteInfo comprobanteTipo = GetTipoComprobante(comprobanteFiscal.TipoComprobante);
			if (comprobanteTipo == null)
			{
				// Example: "egreso" finds no key, so "E" is looked up and its ID is stored.
				if (comprobanteFiscal.TipoComprobante == "ingreso") comprobanteTipo = GetTipoComprobante("I");
				else if (comprobanteFiscal.TipoComprobante == "egreso") comprobanteTipo = GetTipoComprobante("E");
				else if (comprobanteFiscal.TipoComprobante == "traslado") comprobanteTipo = GetTipoComprobante("T");
			}
			// A type still unresolved is stored as ID 1.
			this.SPUpdate.Parameters.Add("@IdComprobanteTipo", DbType.Int32).Value = (comprobanteTipo != null ? comprobanteTipo.ID : 1);
			this.SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = comprobanteFiscal.Divisa.Identity;
			this.SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = comprobanteFiscal.TipoCambio;
			this.SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = comprobanteFiscal.SubTotal;
			this.SPUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = comprobanteFiscal.Descuentos;
			this.SPUpdate.Parameters.Add("@ImpTrasladados", DbType.Decimal).Value = comprobanteFiscal.Impuestos.TotalTraslados;
			this.SPUpdate.Parameters.Add("@ImpRetenidos", DbType.Decimal).Value = comprobanteFiscal.Impuestos.TotalRetenciones;
			this.SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = comprobanteFiscal.Total;
			this.SPUpdate.Parameters.Add("@Credito", DbType.Boolean).Value = comprobanteFiscal.Credito;
			this.SPUpdate.Parameters.Add("@DiasCredito", DbType.Int32).Value = comprobanteFiscal.DiasCredito;
			this.SPUpdate.Parameters.Add("@IdComprobanteAddenda", DbType.Int32).Value = comprobanteFiscal.IdAddenda;
			this.SPUpdate.Parameters.Add("@IdComprobanteDestino", DbType.Int32).Value = comprobanteFiscal.IdDestino;
			this.SPUpdate.Parameters.Add("@GLNBuyer", DbType.String).Value = comprobanteFiscal.GLNBuyer;
			this.SPUpdate.Parameters.Add("@GLNSeller", DbType.String).Value = comprobanteFiscal.GLNSeller;
			this.SPUpdate.Parameters.Add("@GLNStore", DbType.String).Value = comprobanteFiscal.GLNStore;
			this.SPUpdate.Parameters.Add("@SellerID", DbType.String).Value = comprobanteFiscal.SellerID;
			this.SPUpdate.Parameters.Add("@Version", DbType.Decimal).Value = comprobanteFiscal.Version;
			this.SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = comprobanteFiscal.Referencia;
			this.SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = comprobanteFiscal.Observaciones;
			this.SPUpdate.Parameters.Add("@Cancelado", DbType.Boolean).Value = comprobanteFiscal.Cancelado;
			this.SPUpdate.Parameters.Add("@FechaCancelacion", DbType.DateTimeOffset).Value = comprobanteFiscal.FechaCancelacion;
			this.SPUpdate.Parameters.Add("@AcuseCancelacion", DbType.String).Value = comprobanteFiscal.AcuseCancelacion;
			this.SPUpdate.Parameters.Add("@Emitido", DbType.Boolean).Value = comprobanteFiscal.Emitido;
			this.SPUpdate.Parameters.Add("@IdEmpresa", DbType.Int32).Value = comprobanteFiscal.IdEmpresa;


			// The child rows below need the identity and FechaSys that this call returns, so the
			// order must stay.
			ComprobanteFiscalInfo comprobanteActualizado = base.Update(comprobanteFiscal);

			// Relations are written per related UUID; a null ComprobantesRelacionados fails here
			// and aborts the rest.
			UpdateRelaciones(comprobanteActualizado, comprobanteFiscal.ComprobantesRelacionados);
			UpdateImpuestos(comprobanteActualizado, comprobanteFiscal.Impuestos);
			UpdatePagos(comprobanteActualizado, comprobanteFiscal.Pago);
			UpdateNomina(comprobanteActualizado, comprobanteFiscal.Nomina);

			// Activation comes last, after every child row has been written.
			this.Activate(comprobanteActualizado.Identity);

			return comprobanteActualizado;
		}

		public override ComprobanteFiscalDetail CreateDetail()
		{
			return new ComprobanteFiscalDetail();
		}

		protected override void GetDocumentDetail(ComprobanteFiscalInfo document)
		{
			base.GetDocumentDetail(document);
		}

		protected override void UpdateDetail(ComprobanteFiscalInfo document, ComprobanteFiscalDetail docDetail)
		{
			StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesDetUPD",
				this.Connection, this.Transaction);

			// The value 0 is sent in and replaced by the new ID on return.
			sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
			sp.Parameters.Add("@IdComprobante", DbType.String).Value = document.Identity;
			sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
			sp.Parameters.Add("@Codigo", DbType.String).Value = docDetail.Codigo;
			sp.Parameters.Add("@Descripcion", DbType.String).Value = docDetail.Descripcion;
			sp.Parameters.Add("@GTIN", DbType.String).Value = docDetail.GTIN;
			sp.Parameters.Add("@ClaveSAT", DbType.String).Value = docDetail.ClaveSAT;
			sp.Parameters.Add("@UnidadMedida", DbType.String).Value = docDetail.UnidadMedida;
			sp.Parameters.Add("@Cantidad", DbType.Decimal).Value = docDetail.Cantidad;
			sp.Parameters.Add("@PrecioUnitario", DbType.Decimal).Value = docDetail.ValorUnitario;
			sp.Parameters.Add("@ImpTrasladados", DbType.Decimal).Value = docDetail.ImpuestosTrasladados;
			sp.Parameters.Add("@ImpRetenidos", DbType.Decimal).Value = docDetail.ImpuestosRetenidos;
			sp.Parameters.Add("@Referencia", DbType.String).Value = docDetail.Referencia;
			sp.Execute();

			// The output is read back after Execute; its value must be an Int32 for the cast.
			Int32 idDetail = (Int32)sp.Parameters["@ID"].Value;
			UpdateImpuestosDetail(document, idDetail, docDetail);
		}

		protected override void ApplyActivity(ComprobanteFiscalInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<String, Object> options)
		{
			//Acciones que ocurren en las actividades
			if (activity.Tag == "ACTION_TAG")
			{
			}
		}

		protected override void CancelActivity(ComprobanteFiscalInfo document, DocumentTypeInfo docType, Activity activity)
		{
			//Acciones que ocurren al cancelar
			if (activity.Tag == "ACTION_TAG")
			{
			}
		}
		#endregion

		/// <summary>
		/// Writes one relation row for each related UUID, all with the same relation type. An empty
		/// list writes nothing.
		/// </summary>
		private void UpdateRelaciones(ComprobanteFiscalInfo comprobante, ComprobantesRelacionadosInfo relaciones)
		{
			try
			{
				// Relations are added one by one; repeated UUIDs in the list give repeated calls.
				foreach (String idRelacion in relaciones.Comprobantes)
				{
					StoredProcedure sp = new StoredProcedure("Accounting", "ComprobanteRelacionesUPD", this.Connection, this.Transaction);
					sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
					sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
					sp.Parameters.Add("@TipoRelacion", DbType.String).Value = relaciones.TipoRelacion;
					sp.Parameters.Add("@UUID", DbType.String).Value = idRelacion;
					sp.Execute();
				}
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar las relaciones del comprobante", exception);
			}
		}

		/// <summary>
		/// Writes one receipt-level transfer summary row with TipoAplicacion "T".
		/// </summary>
		private void UpdateTraslado(ComprobanteFiscalInfo comprobante, TrasladoInfo traslado)
		{
			try
			{
				StoredProcedure sp = new StoredProcedure("Accounting", "ComprobanteImpuestosUPD",
					this.Connection, this.Transaction);

				sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
				sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
				sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = traslado.IdImpuesto;
				sp.Parameters.Add("@Impuesto", DbType.String).Value = traslado.Impuesto;
				sp.Parameters.Add("@Importe", DbType.Decimal).Value = traslado.Importe;
				sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = "T";
				sp.Execute();
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar el resumen de traslados.", exception);
			}
		}

		/// <summary>
		/// Writes one receipt-level withholding summary row with TipoAplicacion "R", using the same
		/// procedure as transfers.
		/// </summary>
		private void UpdateRetencion(ComprobanteFiscalInfo comprobante, ComprobanteFiscal.RetencionInfo retencion)
		{
			try
			{
				StoredProcedure sp = new StoredProcedure("Accounting", "ComprobanteImpuestosUPD",
					this.Connection, this.Transaction);

				sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
				sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
				sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = retencion.IdImpuesto;
				sp.Parameters.Add("@Impuesto", DbType.String).Value = retencion.Impuesto;
				sp.Parameters.Add("@Importe", DbType.Decimal).Value = retencion.Importe;
				sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = "R";
				sp.Execute();
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar el resumen de retenciones.", exception);
			}
		}

		/// <summary>
		/// Writes the receipt-level tax summary: all withholdings first, then all transfers.
		/// </summary>
		private void UpdateImpuestos(ComprobanteFiscalInfo comprobante, ImpuestosInfo impuestos)
		{
			foreach (ComprobanteFiscal.RetencionInfo retencion in impuestos.Retenciones)
			{
				this.UpdateRetencion(comprobante, retencion);
			}

			foreach (TrasladoInfo traslado in impuestos.Traslados)
			{
				this.UpdateTraslado(comprobante, traslado);
			}
		}

		/// <summary>
		/// Writes one concept-level transfer with base, factor, rate and amount, tagged "T" and
		/// linked to the concept row ID.
		/// </summary>
		private void UpdateTrasladosDetail(ComprobanteFiscalInfo comprobante, Int32 idDetail, TrasladoConceptoInfo traslado)
		{
			try
			{
				StoredProcedure sp = new StoredProcedure("Accounting", "ComprobanteImpuestoDetUPD",
					this.Connection, this.Transaction);

				sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
				sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
				sp.Parameters.Add("@IdComprobanteDet", DbType.Int32).Value = idDetail;
				sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = traslado.IdImpuesto;
				sp.Parameters.Add("@Base", DbType.Decimal).Value = traslado.Base;
				sp.Parameters.Add("@Impuesto", DbType.String).Value = traslado.Impuesto;
				sp.Parameters.Add("@TipoFactor", DbType.String).Value = traslado.TipoFactor;
				sp.Parameters.Add("@TasaOCuota", DbType.Decimal).Value = traslado.TasaOCuota;
				sp.Parameters.Add("@Importe", DbType.Decimal).Value = traslado.Importe;
				sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = "T";
				sp.Execute();
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar el traslado de detalle", exception);
			}
		}

		/// <summary>
		/// Writes one concept-level withholding tagged "R" with the same procedure and fields as
		/// transfers.
		/// </summary>
		private void UpdateRetencionDetail(ComprobanteFiscalInfo comprobante, Int32 idDetail, RetencionConceptoInfo retencion)
		{
			try
			{
				StoredProcedure sp = new StoredProcedure("Accounting", "ComprobanteImpuestoDetUPD",
					this.Connection, this.Transaction);

				sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
				sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
				sp.Parameters.Add("@IdComprobanteDet", DbType.Int32).Value = idDetail;
				sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = retencion.IdImpuesto;
				sp.Parameters.Add("@Base", DbType.Decimal).Value = retencion.Base;
				sp.Parameters.Add("@Impuesto", DbType.String).Value = retencion.Impuesto;
				sp.Parameters.Add("@TipoFactor", DbType.String).Value = retencion.TipoFactor;
				sp.Parameters.Add("@TasaOCuota", DbType.Decimal).Value = retencion.TasaOCuota;
				sp.Parameters.Add("@Importe", DbType.Decimal).Value = retencion.Importe;
				sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = "R";
				sp.Execute();
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar la retencion de detalle", exception);
			}
		}

		/// <summary>
		/// Writes a concept's taxes: transfers first, then withholdings, all linked to the concept
		/// row ID from UpdateDetail.
		/// </summary>
		private void UpdateImpuestosDetail(ComprobanteFiscalInfo comprobante, Int32 idDetail, ComprobanteFiscalDetail detail)
		{
			foreach (TrasladoConceptoInfo traslado in detail.Impuestos.Traslados)
			{
				this.UpdateTrasladosDetail(comprobante, idDetail, traslado);
			}

			foreach (RetencionConceptoInfo retencion in detail.Impuestos.Retenciones)
			{
				this.UpdateRetencionDetail(comprobante, idDetail, retencion);
			}
		}

		/// <summary>
		/// Writes each payment of the payments complement and then its related documents. A null
		/// list writes nothing. Null text fields are stored as empty strings.
		/// </summary>
		public void UpdatePagos(ComprobanteFiscalInfo comprobante, List<ComprobanteFiscal.PagoInfo> pagos)
		{
			try
			{
				if (pagos != null)
				{
					foreach (var PagoInfo in pagos)
					{
						StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesPagosUPD", this.Connection, this.Transaction);
						// The procedure returns the new payment row ID, and the related documents
						// are linked to it.
						sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
						sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
						sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
						sp.Parameters.Add("@FechaPago", DbType.DateTime).Value = PagoInfo.FechaPago;
						sp.Parameters.Add("@FormaPago", DbType.String).Value = PagoInfo.FormaPagoP ?? String.Empty;
						sp.Parameters.Add("@Moneda", DbType.String).Value = PagoInfo.MonedaP ?? String.Empty;
						sp.Parameters.Add("@TipoCambio", DbType.Decimal).Value = PagoInfo.TipoCambioP;
						sp.Parameters.Add("@Monto", DbType.Decimal).Value = PagoInfo.Monto;
						sp.Parameters.Add("@NumOperacion", DbType.String).Value = PagoInfo.NumOperacion ?? String.Empty;
						sp.Parameters.Add("@RfcEmisorCtaOrd", DbType.String).Value = PagoInfo.RfcEmisorCtaOrd ?? String.Empty;
						sp.Parameters.Add("@NomBancoOrdExt", DbType.String).Value = PagoInfo.NomBancoOrdExt ?? String.Empty;
						sp.Parameters.Add("@CtaOrdenante", DbType.String).Value = PagoInfo.CtaOrdenante ?? String.Empty;
						sp.Parameters.Add("@RfcEmisorCtaBen", DbType.String).Value = PagoInfo.RfcEmisorCtaBen ?? String.Empty;
						sp.Parameters.Add("@CtaBeneficiario", DbType.String).Value = PagoInfo.CtaBeneficiario ?? String.Empty;
						sp.Parameters.Add("@TipoCadPago", DbType.String).Value = PagoInfo.TipoCadPago ?? String.Empty;
						sp.Parameters.Add("@CertPago", DbType.String).Value = PagoInfo.CertPago ?? String.Empty;
						sp.Parameters.Add("@CadPago", DbType.String).Value = PagoInfo.CadPago ?? String.Empty;
						sp.Parameters.Add("@SelloPago", DbType.String).Value = PagoInfo.SelloPago ?? String.Empty;
						sp.Execute();

						// The ID must be read after Execute and before the related documents are
						// written.
						var IdComprobantePago = (Int32)sp.Parameters["@ID"].Value;

						foreach (var DocRel in PagoInfo.DocumentosRelacionados)
							this.UpdatePagoDetail(comprobante, IdComprobantePago, DocRel);

					}
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al registrar los detalles del pago", exception);
			}
		}

		/// <summary>
		/// Writes one related document of a payment, linked to the payment row and the receipt.
		/// </summary>
		public void UpdatePagoDetail(ComprobanteFiscalInfo comprobante, int idComprobantePago, DoctoRelacionadoInfo relacion)
		{
			try
			{
				StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesPagosRelacionadosUPD",
					this.Connection, this.Transaction);

				sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
				sp.Parameters.Add("@IdComprobantePago", DbType.Int32).Value = idComprobantePago;
				sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
				sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
				sp.Parameters.Add("@UUID", DbType.String).Value = relacion.IdDocumento ?? String.Empty;
				sp.Parameters.Add("@Serie", DbType.String).Value = relacion.Serie ?? String.Empty;
				// Non-numeric folios are stored as 0: for example "A-12" fails TryParse and leaves
				// 0, while "125" is stored as 125.
				long folio = 0;
				long.TryParse(relacion.Folio, out folio);
				sp.Parameters.Add("@Folio", DbType.Int64).Value = folio;
				sp.Parameters.Add("@Moneda", DbType.String).Value = relacion.MonedaDR;
				sp.Parameters.Add("@TipoCambio", DbType.Decimal).Value = relacion.TipoCambioDR;
				sp.Parameters.Add("@MetodoPago", DbType.String).Value = relacion.MetodoPagoDR ?? String.Empty;
				sp.Parameters.Add("@NumParcialidad", DbType.Int32).Value = relacion.NumParcialidad;
				sp.Parameters.Add("@ImpSaldoAnt", DbType.Decimal).Value = relacion.ImpSaldoAnt;
				sp.Parameters.Add("@ImpSaldoInsoluto", DbType.Decimal).Value = relacion.ImpSaldoInsoluto;
				sp.Parameters.Add("@ImpPagado", DbType.Decimal).Value = relacion.ImpPagado;
				sp.Execute();
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al registrar los detalles del pago", exception);
			}
		}

		/// <summary>
		/// Writes the payroll header and then its emitter, receiver, perceptions, deductions,
		/// disabilities, other payments and separation, all linked to the returned payroll ID. The
		/// null check tests the receipt's own Nomina, while the values come from the nomina
		/// argument.
		/// </summary>
		public void UpdateNomina(ComprobanteFiscalInfo comprobante, Miratix.Business.Contabilidad.Nomina.NominaInfo nomina)
		{
			try
			{
				// Receipts without payroll skip every payroll write.
				if (comprobante.Nomina != null)
				{
					StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesNominasUPD",
					this.Connection, this.Transaction);

					sp.Parameters.Add("@IdComprobanteNomina", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
					sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
					sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
					sp.Parameters.Add("@Version", DbType.Decimal).Value = nomina.Version;
					sp.Parameters.Add("@TipoNomina", DbType.String).Value = nomina.TipoNomina;
					sp.Parameters.Add("@FechaPago", DbType.DateTime).Value = nomina.FechaPago;
					sp.Parameters.Add("@FechaInicialPago", DbType.DateTime).Value = nomina.FechaInicialPago;
					sp.Parameters.Add("@FechaFinalPago", DbType.DateTime).Value = nomina.FechaFinalPago;
					sp.Parameters.Add("@NumDiasPago", DbType.Int32).Value = nomina.NumDiasPagados;
					sp.Execute();

					// The payroll row ID links all seven child writes below.
					Int32 idComprobanteNomina = (Int32)sp.Parameters["@IdComprobanteNomina"].Value;

					UpdateEmisor(comprobante, idComprobanteNomina, nomina.Emisor);
					UpdateReceptor(comprobante, idComprobanteNomina, nomina.Receptor);
					UpdatePercepciones(comprobante, idComprobanteNomina, nomina.Percepciones);
					UpdateDeducciones(comprobante, idComprobanteNomina, nomina.Deducciones);
					UpdateIncapacidades(comprobante, idComprobanteNomina, nomina.Incapacidades);
					UpdateOtrosPagos(comprobante, idComprobanteNomina, nomina.OtrosPagos);
					UpdateSeparacion(comprobante, idComprobanteNomina, nomina.SeparacionIndemnizacion);
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al registrar el complmento de nómina", exception);
			}
		}

		/// <summary>
		/// Writes the payroll emitter when present. Null RFC, name, CURP and source-employer RFC
		/// are stored as empty strings.
		/// </summary>
		public void UpdateEmisor(ComprobanteFiscalInfo comprobante, Int32 idComprobanteNomina, Miratix.Business.Contabilidad.Nomina.EmisorInfo emisor)
		{
			try
			{
				if (emisor != null)
				{
					StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesNominasEmisoresUPD",
					this.Connection, this.Transaction);

					sp.Parameters.Add("@IdComprobanteNominaEmisor", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
					sp.Parameters.Add("@IdComprobanteNomina", DbType.Int32).Value = idComprobanteNomina;
					sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
					sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
					sp.Parameters.Add("@RFC", DbType.String).Value = emisor.RFC ?? String.Empty;
					sp.Parameters.Add("@Nombre", DbType.String).Value = emisor.Nombre ?? String.Empty;
					sp.Parameters.Add("@Curp", DbType.String).Value = emisor.Curp ?? String.Empty;
					sp.Parameters.Add("@RegistroPatronal", DbType.String).Value = emisor.RegistroPatronal;
					sp.Parameters.Add("@RfcPatroOrigen", DbType.String).Value = emisor.RfcPatronOrigen ?? String.Empty;
					sp.Execute();
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualziar el emisor", exception);
			}
		}

		/// <summary>
		/// Writes the payroll receiver when present, then its subcontracting rows linked to the new
		/// receiver ID. Only department, position, bank and account get empty-string defaults.
		/// </summary>
		public void UpdateReceptor(ComprobanteFiscalInfo comprobante, Int32 idComprobanteNomina, Miratix.Business.Contabilidad.Nomina.ReceptorInfo receptor)
		{
			try
			{
				if (receptor != null)
				{
					StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesNominasReceptoresUPD",
					this.Connection, this.Transaction);

					sp.Parameters.Add("@IdComprobanteNominaReceptor", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
					sp.Parameters.Add("@IdComprobanteNomina", DbType.Int32).Value = idComprobanteNomina;
					sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
					sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
					sp.Parameters.Add("@Curp", DbType.String).Value = receptor.Curp;
					sp.Parameters.Add("@NumSeguridadSocial", DbType.String).Value = receptor.NumSeguridadSocial;
					sp.Parameters.Add("@FechaInicioRelLaboral", DbType.DateTime).Value = receptor.FechaInicioRelLaboral;
					sp.Parameters.Add("@Antiguedad", DbType.String).Value = receptor.Antiguedad;
					sp.Parameters.Add("@TipoContrato", DbType.String).Value = receptor.TipoContrato;
					sp.Parameters.Add("@Sindicalizado", DbType.String).Value = receptor.Sindicalizado;
					sp.Parameters.Add("@TipoJornada", DbType.String).Value = receptor.TipoJornada;
					sp.Parameters.Add("@TipoRegimen", DbType.String).Value = receptor.TipoRegimen;
					sp.Parameters.Add("@NumEmpleado", DbType.String).Value = receptor.NumEmpleado;
					sp.Parameters.Add("@Departamento", DbType.String).Value = receptor.Departamento ?? String.Empty;
					sp.Parameters.Add("@Puesto", DbType.String).Value = receptor.Puesto ?? String.Empty;
					sp.Parameters.Add("@RiesgoPuesto", DbType.String).Value = receptor.RiesgoPuesto;
					sp.Parameters.Add("@PeriodicidadPago", DbType.String).Value = receptor.PeriodicidadPago;
					sp.Parameters.Add("@Banco", DbType.String).Value = receptor.Banco ?? String.Empty;
					sp.Parameters.Add("@CuentaBancaria", DbType.String).Value = receptor.CuentaBancaria ?? String.Empty;
					sp.Parameters.Add("@SalarioBaseCotApor", DbType.Decimal).Value = receptor.SalarioBaseCotApor;
					sp.Parameters.Add("@SalarioDiarioIntegrado", DbType.Decimal).Value = receptor.SalarioDiarioIntegrado;
					sp.Parameters.Add("@ClaveEntFed", DbType.String).Value = receptor.ClaveEntFed;
					sp.Execute();

					// The receiver row ID returned by the procedure links the subcontracting rows.
					Int32 idComprobanteNominaReceptor = (Int32)sp.Parameters["@IdComprobanteNominaReceptor"].Value;

					UpdateSubContratacion(comprobante, idComprobanteNomina, idComprobanteNominaReceptor, receptor.SubContratacion);
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar el receptor", exception);
			}
		}

		/// <summary>
		/// Writes one row per subcontracting entry, linked to the receiver, the payroll and the
		/// receipt; a null collection writes nothing.
		/// </summary>
		public void UpdateSubContratacion(ComprobanteFiscalInfo comprobante, Int32 idComprobanteNomina, Int32 idComprobanteNominaReceptor, Miratix.Business.Contabilidad.Nomina.SubContratacionInfoCollection subContrataciones)
		{
			try
			{
				if (subContrataciones != null)
				{
					foreach (var subcontratacion in subContrataciones.SubContrataciones)
					{
						StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesNominasSubContratacionUPD",
					this.Connection, this.Transaction);

						sp.Parameters.Add("@IdComprobanteNominaSubContratacion", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
						sp.Parameters.Add("@IdComprobanteNominaReceptor", DbType.Int32).Value = idComprobanteNominaReceptor;
						sp.Parameters.Add("@IdComprobanteNomina", DbType.Int32).Value = idComprobanteNomina;
						sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
						sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
						sp.Parameters.Add("@RfcLabora", DbType.String).Value = subcontratacion.RfcLabora;
						sp.Parameters.Add("@PorcentajeTiempo", DbType.Decimal).Value = subcontratacion.PorcentajeTiempo;
						sp.Execute();
					}
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar el receptor", exception);
			}
		}

		/// <summary>
		/// Writes one row per perception with its type, key, concept and taxed and exempt amounts;
		/// a null collection writes nothing.
		/// </summary>
		public void UpdatePercepciones(ComprobanteFiscalInfo comprobante, Int32 idComprobanteNomina, Miratix.Business.Contabilidad.Nomina.PercepcionCollection percepciones)
		{
			try
			{
				if (percepciones != null)
				{
					foreach (var p in percepciones.Percepciones)
					{
						StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesNominasPercepcionesUPD",
					this.Connection, this.Transaction);

						sp.Parameters.Add("@IdComprobanteNominaPercepcion", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
						sp.Parameters.Add("@IdComprobanteNomina", DbType.Int32).Value = idComprobanteNomina;
						sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
						sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
						sp.Parameters.Add("@TipoPercepcion", DbType.String).Value = p.TipoPercepcion;
						sp.Parameters.Add("@Clave", DbType.String).Value = p.Clave;
						sp.Parameters.Add("@Concepto", DbType.String).Value = p.Concepto;
						sp.Parameters.Add("@ImporteGravado", DbType.Decimal).Value = p.ImporteGravado;
						sp.Parameters.Add("@ImporteExento", DbType.Decimal).Value = p.ImporteExento;
						sp.Execute();
					}
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar las percepciones", exception);
			}
		}

		/// <summary>
		/// Writes one row per deduction with its type, key, concept and amount; a null collection
		/// writes nothing.
		/// </summary>
		public void UpdateDeducciones(ComprobanteFiscalInfo comprobante, Int32 idComprobanteNomina, Miratix.Business.Contabilidad.Nomina.DeduccionCollection deducciones)
		{
			try
			{
				if (deducciones != null)
				{
					foreach (var deduccion in deducciones.Deducciones)
					{
						StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesNominasDeduccionesUPD",
					this.Connection, this.Transaction);

						sp.Parameters.Add("@IdComprobanteNominaDeduccion", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
						sp.Parameters.Add("@IdComprobanteNomina", DbType.Int32).Value = idComprobanteNomina;
						sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
						sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
						sp.Parameters.Add("@TipoDeduccion", DbType.String).Value = deduccion.TipoDeduccion;
						sp.Parameters.Add("@Clave", DbType.String).Value = deduccion.Clave;
						sp.Parameters.Add("@Concepto", DbType.String).Value = deduccion.Concepto;
						sp.Parameters.Add("@Importe", DbType.Decimal).Value = deduccion.Importe;
						sp.Execute();
					}
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar las deducciones", exception);
			}
		}

		/// <summary>
		/// Writes one row per disability with its days, type and amount; a null collection writes
		/// nothing.
		/// </summary>
		public void UpdateIncapacidades(ComprobanteFiscalInfo comprobante, Int32 idComprobanteNomina, Miratix.Business.Contabilidad.Nomina.IncapacidadCollection incapacidades)
		{
			try
			{
				if (incapacidades != null)
				{
					foreach (var incapacidad in incapacidades.Incapacidades)
					{
						StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesNominasIncapacidadesUPD",
					this.Connection, this.Transaction);

						sp.Parameters.Add("@IdComprobanteNominaIncapacidad", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
						sp.Parameters.Add("@IdComprobanteNomina", DbType.Int32).Value = idComprobanteNomina;
						sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
						sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
						sp.Parameters.Add("@DiasIncapacidad", DbType.Decimal).Value = incapacidad.DiasIncapacidad;
						sp.Parameters.Add("@TipoIncapacidad", DbType.String).Value = incapacidad.TipoIncapacidad;
						sp.Parameters.Add("@ImporteMonetario", DbType.Decimal).Value = incapacidad.ImporteMonetario;
						sp.Execute();
					}
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar las incapacidades", exception);
			}
		}

		/// <summary>
		/// Writes one row per other payment; a null collection writes nothing.
		/// </summary>
		public void UpdateOtrosPagos(ComprobanteFiscalInfo comprobante, Int32 idComprobanteNomina, Miratix.Business.Contabilidad.Nomina.OtroPagoCollection otrosPagos)
		{
			try
			{
				if (otrosPagos != null)
				{
					foreach (var otroPago in otrosPagos.OtrosPagos)
					{
						StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesNominasOtrosPagosUPD",
					this.Connection, this.Transaction);

						sp.Parameters.Add("@IdComprobanteNominaOtroPago", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
						sp.Parameters.Add("@IdComprobanteNomina", DbType.Int32).Value = idComprobanteNomina;
						sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
						sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
						sp.Parameters.Add("@TipoOtroPago", DbType.String).Value = otroPago.TipoOtroPago;
						sp.Parameters.Add("@Clave", DbType.String).Value = otroPago.Clave;
						sp.Parameters.Add("@Concepto", DbType.String).Value = otroPago.Concepto;
						sp.Parameters.Add("@Importe", DbType.Decimal).Value = otroPago.Importe;
						// Other payments without an employment subsidy store 0 as SubsidioCausado.
						sp.Parameters.Add("@SubsidioCausado", DbType.Decimal).Value = otroPago?.SubsidioAlEmpleo?.SubsidioCausado ?? 0;
						sp.Execute();
					}
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar otros pagos", exception);
			}
		}

		/// <summary>
		/// Writes the separation or indemnity row when present, with total paid, years of service,
		/// last ordinary monthly salary and the accumulable and non-accumulable income.
		/// </summary>
		public void UpdateSeparacion(ComprobanteFiscalInfo comprobante, Int32 idComprobanteNomina, Miratix.Business.Contabilidad.Nomina.SeparacionIndemnizacionInfo separacion)
		{
			try
			{
				if (separacion != null)
				{
					StoredProcedure sp = new StoredProcedure("Accounting", "ComprobantesNominasSeparacionesUPD",
					this.Connection, this.Transaction);

					sp.Parameters.Add("@IdComprobanteNominaSeparacion", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
					sp.Parameters.Add("@IdComprobanteNomina", DbType.Int32).Value = idComprobanteNomina;
					sp.Parameters.Add("@IdComprobante", DbType.String).Value = comprobante.Identity;
					sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = comprobante.FechaSys;
					sp.Parameters.Add("@TotalPagado", DbType.Decimal).Value = separacion.TotalPagado;
					sp.Parameters.Add("@NumAniosServicio", DbType.Decimal).Value = separacion.NumAniosServicio;
					sp.Parameters.Add("@UltimoSueldoMensOrd", DbType.Decimal).Value = separacion.UltimoSueldoMensOrd;
					sp.Parameters.Add("@IngresoAcumulable", DbType.Decimal).Value = separacion.IngresoAcumulable;
					sp.Parameters.Add("@IngresoNoAcumulable", DbType.Decimal).Value = separacion.IngresoNoAcumulable;
					sp.Execute();
				}
			}
			catch (BusinessException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al actualizar separación indemnización", exception);
			}
		}
	}

}
