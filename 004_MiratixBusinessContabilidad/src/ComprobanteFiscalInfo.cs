/*
 * Builds the XML text of a Mexican CFDI 3.3 invoice from this object's properties, and keeps the
 * stored XML in step when the addenda changes. GetAsXmlDocument starts from a root
 * cfdi:Comprobante. Its namespace declarations and xsi:schemaLocation come from GetDeclarations
 * and GetSchemaLocations, so they match which complements are present (ImpuestosLocales, a
 * non-empty Pago list, Nomina). It then sets the root attributes, appends relations, issuer,
 * receiver, line items and taxes through the Create*XML helpers, and adds a Complemento with the
 * stamp, an optional Addenda and the complement nodes. GetSchemas assembles a matching
 * XmlSchemaSet from embedded XSD text, and RegenerarAdenda splices a new Addenda into
 * ContenidoXML. SubTotal, Descuentos and Total are recomputed from Details, payroll deductions and
 * tax collections on every read.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Tracing;
using Newtonsoft.Json;
using Miratix.Business.Contabilidad.Nomina;
using XmlSchemaSet = System.Xml.Schema.XmlSchemaSet;

namespace Miratix.Business.Contabilidad
{
	/// <summary>
	/// Invoice document whose line items are ComprobanteFiscalDetail entries kept in the base
	/// class's Details collection; the same object supplies the data, the totals and the XML
	/// writers, so every Create*XML helper reads back into it.
	/// </summary>
	public class ComprobanteFiscalInfo
		: DocumentInfo<ComprobanteFiscalDetail>
	{
		#region GetAsXmlDocument
		/// <summary>
		/// Returns a new XmlDocument on each call and changes no state on this object. Children of
		/// the root are appended in a fixed order: CfdiRelacionados, Emisor, Receptor, Conceptos,
		/// Impuestos, Complemento, Addenda; the helpers below only append, so moving a call here
		/// changes the element order in the output. Any exception raised while building, including
		/// the BusinessExceptions thrown by the helpers, reaches the caller wrapped in one more
		/// BusinessException.
		/// </summary>
		public virtual XmlDocument GetAsXmlDocument()
		{
			XmlDocument xmlDoc = new XmlDocument();
			try
			{
				// The manager is needed so the XPath below can resolve the cfdi prefix; prefixes
				// declared in the loaded text are not visible to XPath on their own.
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
				//Namespaces
				string nsCFD33 = "http://www.sat.gob.mx/cfd/3";
				// Both strings are computed before loading because the root start tag must already
				// declare every prefix the document will use; the xsi prefix used in the tag
				// itself is declared inside this string.
				string declaraciones = GetDeclarations();
				string schemaLocations = GetSchemaLocations();
				nsmgr.AddNamespace("cfdi", nsCFD33);

				// Loading literal text rather than creating the element puts all namespace
				// declarations and the schemaLocation list on the root, so child elements created
				// later with the same namespace URIs reuse those prefixes instead of redeclaring
				// them.
				xmlDoc.LoadXml("<?xml version='1.0' encoding='utf-8'?>\n" +
				"<cfdi:Comprobante xsi:schemaLocation='" + schemaLocations + "' " + declaraciones + "></cfdi:Comprobante>");

				// Selects the root just loaded; every later attribute and child goes on this
				// element.
				XmlElement Comprobante = (XmlElement)xmlDoc.SelectSingleNode("/cfdi:Comprobante", nsmgr);
				// Version comes from the decimal property the constructor sets to 3.3m.
				Comprobante.SetAttribute("Version", Version.ToString());
				// Serie is optional and omitted when blank; a non-blank value is written trimmed.
				if (Serie.Trim() != string.Empty)
					Comprobante.SetAttribute("Serie", Serie.Trim());
				Comprobante.SetAttribute("Folio", Folio.ToString());
				// Fecha is converted to local time and written as date, a literal "T" and time,
				// with no fraction or offset, so the same instant can print differently on
				// machines in different time zones.
				Comprobante.SetAttribute("Fecha", Fecha.ToLocalTime().ToString("yyyy-MM-dd") + "T" + Fecha.ToLocalTime().ToString("HH:mm:ss"));
				Comprobante.SetAttribute("Sello", Sello);
				// FormaPago is a string; the constructor sets it to empty, so the attribute is
				// left out unless a caller assigns a value.
				if (FormaPago.ToString() != string.Empty)
					Comprobante.SetAttribute("FormaPago", FormaPago);
				Comprobante.SetAttribute("NoCertificado", NumeroCertificado);
				Comprobante.SetAttribute("Certificado", Certificado);
				// CondicionesDePago is optional and written trimmed only when it has non-blank
				// text.
				if (CondicionesPago.Trim() != string.Empty)
					if (CondicionesPago.Trim() != string.Empty)
						Comprobante.SetAttribute("CondicionesDePago", CondicionesPago.Trim());
				// SubTotal is the sum of the line items' Importe, computed on this read;
				// Divisa.Format decides how the amount is printed for every currency attribute in
				// the document.
				Comprobante.SetAttribute("SubTotal", Divisa.Format(SubTotal));
				// Descuento appears only for a positive total; for payroll documents this total
				// comes from the payroll deductions rather than from the lines (see Descuentos).
				if (Descuentos > 0)
					Comprobante.SetAttribute("Descuento", Divisa.Format(Descuentos));
				Comprobante.SetAttribute("Moneda", Divisa.Code);
				// TipoCambio is written only when the currency code is neither MXN nor XXX, so
				// peso documents and the ISO "no currency" code carry no exchange rate even though
				// TipoCambio defaults to 1.
				if (Divisa.Code != "MXN" && Divisa.Code != "XXX")
					Comprobante.SetAttribute("TipoCambio", Divisa.Format(TipoCambio));
				// Total is recomputed by CalcularTotal from the same SubTotal, Descuentos and tax
				// totals written above, so the printed attributes agree with each other.
				Comprobante.SetAttribute("Total", Divisa.Format(Total));
				Comprobante.SetAttribute("TipoDeComprobante", TipoComprobante);
				// MetodoPago is optional and written trimmed only when non-blank.
				if (MetodoPago.Trim() != string.Empty)
				{
					Comprobante.SetAttribute("MetodoPago", MetodoPago.Trim());
				}
				// LugarExpedicion is written on every document, trimmed, even when empty.
				Comprobante.SetAttribute("LugarExpedicion", LugarExpedicion.Trim());
				// The blank check uses the trimmed text, but a non-blank Confirmacion is written
				// as stored, including any outer spaces.
				if (Confirmacion.Trim() != string.Empty)
					Comprobante.SetAttribute("Confirmacion", Confirmacion);

				// Only a non-empty list calls the helper; the helper can still decide to append
				// nothing if every entry is filtered out.
				if (ComprobantesRelacionados.Comprobantes.Count > 0)
				{
					CreateRelacionesXML(xmlDoc, Comprobante, this, nsCFD33);
				}

				// Issuer, receiver and line items are written unconditionally and in this order,
				// right after any CfdiRelacionados node.
				CreateEmisorXML(xmlDoc, Comprobante, this, nsCFD33);

				CreateReceptorXML(xmlDoc, Comprobante, this, nsCFD33);

				CreateConceptosXML(xmlDoc, Comprobante, this, nsCFD33);
				
				// The document-level Impuestos node is built only when at least one transfer or
				// withholding summary exists; line-item taxes are written separately inside each
				// Concepto.
				if(Impuestos.Traslados.Count > 0 || Impuestos.Retenciones.Count > 0)
				{
					CreateImpuestosXML(xmlDoc, Comprobante, this, nsCFD33);
				}

				// The Complemento element is created and later appended in every case, even when
				// no stamp or complement ends up inside it.
				XmlElement xComplemento = xmlDoc.CreateElement("cfdi:Complemento", nsCFD33);	
                // A non-empty UUID marks the document as stamped; only then is the
                // TimbreFiscalDigital node written from the TimbreFiscal data.
                if (TimbreFiscal.UUID != string.Empty)
				{
					string nsTimbre = "http://www.sat.gob.mx/TimbreFiscalDigital";
					nsmgr.AddNamespace("tfd", nsTimbre);
					// Creating the element with its namespace URI makes the DOM emit a tfd prefix
					// declaration on this element, since the root does not declare that namespace.
					XmlElement tfd = xmlDoc.CreateElement("tfd:TimbreFiscalDigital", nsTimbre);
					// The attribute is created in the XMLSchema-instance namespace already bound
					// to xsi on the root, so it serializes as xsi:schemaLocation without a new
					// declaration.
					XmlAttribute locate = xmlDoc.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
					locate.Value = "http://www.sat.gob.mx/TimbreFiscalDigital http://www.sat.gob.mx/sitio_internet/TimbreFiscalDigital/TimbreFiscalDigital.xsd";
					tfd.SetAttributeNode(locate);
					tfd.SetAttribute("Version", TimbreFiscal.Version.ToString());
					tfd.SetAttribute("UUID", TimbreFiscal.UUID);
					// Unlike the root Fecha, the stamp date is formatted as stored, with no
					// local-time conversion.
					tfd.SetAttribute("FechaTimbrado", TimbreFiscal.Fecha.ToString("yyyy-MM-dd") + "T" + TimbreFiscal.Fecha.ToString("HH:mm:ss"));
					tfd.SetAttribute("RfcProvCertif", TimbreFiscal.RfcProvCertif);
					// Leyenda is the only optional stamp attribute; it is written untrimmed when
					// non-blank.
					if (TimbreFiscal.Leyenda.Trim() != string.Empty)
						tfd.SetAttribute("Leyenda", TimbreFiscal.Leyenda);
					tfd.SetAttribute("SelloCFD", TimbreFiscal.SelloCFD);
					tfd.SetAttribute("NoCertificadoSAT", TimbreFiscal.NumeroCertificadoSAT);
					tfd.SetAttribute("SelloSAT", TimbreFiscal.SelloSAT);
					xComplemento.AppendChild(tfd);
				}

               

				// Appending Complemento before the Addenda keeps Complemento ahead of Addenda in
				// document order; later additions to xComplemento still land inside it because the
				// node is already attached.
				Comprobante.AppendChild(xComplemento);

				// An Addenda object, when assigned, fills its own content into the cfdi:Addenda
				// element; what it writes is decided by that object.
				if (this.Addenda != null)
				{
					XmlElement xAddenda = xmlDoc.CreateElement("cfdi:Addenda", nsCFD33);
					this.Addenda.CreateAdenda(xmlDoc, xAddenda, nsCFD33);
					Comprobante.AppendChild(xAddenda);
				}

				// Complement nodes are added last but go into the already attached Complemento, so
				// they follow any TimbreFiscalDigital child there.
				CrearComplementos(xmlDoc, xComplemento);
			}
			catch(Exception ex) { throw new BusinessException("Error al obtener la representación del comprobante fiscal en XML.", ex); }
			// Only reached when no step threw; the caller receives the finished tree, not a
			// string.
			return xmlDoc;
		}
        #endregion

        /// <summary>
        /// Rewrites only the Addenda of the XML already stored in ContenidoXML and leaves every
        /// other node, including any stamp, as it was. ContenidoXML must hold a parsable document
        /// whose root is the cfdi:Comprobante. With an Addenda object assigned, the old Addenda
        /// child is replaced by a freshly generated one; with none, the old one is just removed. In
        /// both branches ContenidoXML and DocumentoXML are reset from the same text, so they stay
        /// in step.
        /// </summary>
        public void RegenerarAdenda()
        {
            try
            {

                // A scratch document with the same root and namespace declarations as
                // GetAsXmlDocument lets the Addenda object write its content exactly as it would
                // for a full document.
                XmlDocument xmlDoc = new XmlDocument();
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                //Namespaces
                string nsCFD33 = "http://www.sat.gob.mx/cfd/3";
                string declaraciones = GetDeclarations();
                string schemaLocations = GetSchemaLocations();
                nsmgr.AddNamespace("cfdi", nsCFD33);

                xmlDoc.LoadXml("<?xml version='1.0' encoding='utf-8'?>\n" +
                "<cfdi:Comprobante xsi:schemaLocation='" + schemaLocations + "' " + declaraciones + "></cfdi:Comprobante>");

                XmlElement Comprobante = (XmlElement)xmlDoc.SelectSingleNode("/cfdi:Comprobante", nsmgr);

                if (this.Addenda != null)
                {
                    XmlElement xAddenda = xmlDoc.CreateElement("cfdi:Addenda", nsCFD33);
                    this.Addenda.CreateAdenda(xmlDoc, xAddenda, nsCFD33);
                    Comprobante.AppendChild(xAddenda);

                    // The scratch DOM is serialized and reparsed as an XElement so the new Addenda
                    // can be moved into the LINQ to XML tree built from ContenidoXML.
                    XElement doc = XElement.Parse(GetAsXmlString(xmlDoc));
                    XNamespace ns = "http://www.sat.gob.mx/cfd/3";
                    // Element returns only the first direct child named Addenda in the cfdi
                    // namespace of the stored root; deeper or later matches are not looked at.
                    XElement xMLOrigen = XElement.Parse(this.ContenidoXML);
                    XElement va = xMLOrigen.Element(ns + "Addenda");
                    if (va != null)
                    {
                        // Removing the old node first keeps the old and new Addenda from appearing
                        // side by side.
                        va.Remove();
                    }

                    // The new Addenda is added as the last child of the stored root, after
                    // Complemento.
                    XElement vd = doc.Element(ns + "Addenda");
                    if (vd != null)
                    {
                        xMLOrigen.Add(vd);
                    }

                    // XElement.ToString writes no XML declaration, so the stored text changes form
                    // after this call even when the Addenda content is unchanged.
                    this.ContenidoXML = xMLOrigen.ToString();
                    // DocumentoXML is rebuilt from the new text rather than edited, so it always
                    // reflects ContenidoXML after this method.
                    this.DocumentoXML = new XmlDocument();
                    this.DocumentoXML.LoadXml(this.ContenidoXML);

                }
                else
                {

                    XNamespace ns = "http://www.sat.gob.mx/cfd/3";
                    XElement xMLOrigen = XElement.Parse(this.ContenidoXML);
                    XElement va = xMLOrigen.Element(ns + "Addenda");
                    if (va != null)
                    {
                        va.Remove();
                    }

                    this.ContenidoXML = xMLOrigen.ToString();
                    this.DocumentoXML = new XmlDocument();
                    this.DocumentoXML.LoadXml(this.ContenidoXML);
                }
            }catch(BusinessException ex)
            {
                // BusinessExceptions raised inside, such as those from the Addenda object, pass
                // through without a second wrapper.
                throw ex;
            }
            catch(Exception ex)
            {
                // Any other failure, including bad ContenidoXML that cannot be parsed, becomes a
                // BusinessException with the addenda message.
                throw new BusinessException("Ocurrió un problema al generar la adenda", ex);
            }

        }

        #region GetSchemas
        /// <summary>
        /// Collects the XSDs that match this document's content: the CFDI 3.3 schema and the cfd_td
        /// resource every time, and the stamp, payments, local taxes, payroll and addenda schemas
        /// only under conditions that mirror how GetAsXmlDocument adds those nodes. Each schema is
        /// read from a string resource through Esquema_Validation, so a malformed schema stops the
        /// method with a BusinessException and warnings are logged.
        /// </summary>
        private XmlSchemaSet GetSchemas()
		{
			XmlSchemaSet schemaSet = new XmlSchemaSet();
            StringReader txtDataCFD = new StringReader(Miratix.Business.Contabilidad.Properties.Resources.cfd_xsd_33);
            // Reading a schema reports problems to Esquema_Validation; an error there throws out
            // of this method before the set is returned.
            XmlSchema schemaCFD = XmlSchema.Read(txtDataCFD, new ValidationEventHandler(Esquema_Validation));
            schemaSet.Add(schemaCFD);
            StringReader txtDataTD = new StringReader(Properties.Resources.cfd_td);
            XmlSchema schemaTuplasDinamicas = XmlSchema.Read(txtDataTD, new ValidationEventHandler(Esquema_Validation));
            schemaSet.Add(schemaTuplasDinamicas);
            // Same stamp test as GetAsXmlDocument, so the timbre schema is present exactly when
            // the TimbreFiscalDigital node is written.
            if (TimbreFiscal.UUID != string.Empty)
			{
                StringReader txtDataTFD = new StringReader(Miratix.Business.Contabilidad.Properties.Resources.tfd_xsd_11);
                XmlSchema schemaTFD = XmlSchema.Read(txtDataTFD, new ValidationEventHandler(Esquema_Validation));
                schemaSet.Add(schemaTFD);
            }
			
            // Requires a non-empty list, matching the pago10 namespace declaration and schema
            // location.
            if(Pago != null && Pago.Count > 0)
			{
                StringReader txtDataPago = new StringReader(Miratix.Business.Contabilidad.Properties.Resources.pagos_xsd_10);
                XmlSchema schemaPago = XmlSchema.Read(txtDataPago, new ValidationEventHandler(Esquema_Validation));
                schemaSet.Add(schemaPago);
            }

            // Any non-null ImpuestosLocales adds the local-taxes schema, matching its namespace
            // declaration and complement node.
            if(ImpuestosLocales != null)
			{
                StringReader txtDataImplocal = new StringReader(Miratix.Business.Contabilidad.Properties.Resources.implocal_XSD);
                XmlSchema schemaImplocal = XmlSchema.Read(txtDataImplocal, new ValidationEventHandler(Esquema_Validation));
                schemaSet.Add(schemaImplocal);
            }

            // A non-null Nomina adds the payroll schema, matching the nomina12 namespace and
            // complement.
            if(this.Nomina != null)
            {
                StringReader txtDataNomina = new StringReader(Miratix.Business.Contabilidad.Properties.Resources.nomina_xsd_12);
                XmlSchema schemaNomina = XmlSchema.Read(txtDataNomina, new ValidationEventHandler(Esquema_Validation));
                schemaSet.Add(schemaNomina);
            }

			// An addenda only contributes a schema when GetXsd returns text; otherwise its content
			// is added without a schema.
			if(this.Addenda != null && this.Addenda.GetXsd() != null)
			{
				StringReader txtDataAddenda = new StringReader(this.Addenda.GetXsd());
				XmlSchema schemaAddenda = XmlSchema.Read(txtDataAddenda, new ValidationEventHandler(Esquema_Validation));
				schemaSet.Add(schemaAddenda);
			}

            return schemaSet;
		}

		/// <summary>
		/// Shared handler for schema reading. Errors stop the process with a BusinessException
		/// wrapping the schema exception; warnings are written to the event log and processing goes
		/// on.
		/// </summary>
		protected void Esquema_Validation(object sender, System.Xml.Schema.ValidationEventArgs e)
		{
			if (e.Severity == System.Xml.Schema.XmlSeverityType.Error)
				throw new BusinessException("Error al validar el esquema del comprobante fiscal.", e.Exception);
			Miratix.Kernel.Tracing.EventLog.WriteEntry(e.Message, EventLogType.Warning);
		}
		#endregion

		#region GetAsXmlString
		/// <summary>
		/// Builds a fresh document through GetAsXmlDocument and serializes it, so every call
		/// reflects the current property values.
		/// </summary>
		public string GetAsXmlString()
		{
			XmlDocument xmlDoc = GetAsXmlDocument();

			StringBuilder output = new StringBuilder();
			// XmlDocument.Save(TextWriter) writes the writer's encoding into the XML declaration;
			// a plain StringWriter would report UTF-16, so this writer is built with a
			// UTF8Encoding to keep the declaration in line with the utf-8 text loaded into the
			// root.
			Kernel.Common.StringWriterWithEncoding writer = new Kernel.Common.StringWriterWithEncoding(output, new UTF8Encoding());
			xmlDoc.Save(writer);
			string xml = output.ToString();
			return xml;
		}

		/// <summary>
		/// Same serialization for a document built elsewhere; RegenerarAdenda uses it to turn its
		/// scratch document into text.
		/// </summary>
		public string GetAsXmlString(XmlDocument xmlComprobante)
		{
			StringBuilder output = new StringBuilder();
			Kernel.Common.StringWriterWithEncoding writer = new Kernel.Common.StringWriterWithEncoding(output, new UTF8Encoding());
			xmlComprobante.Save(writer);
			string xml = output.ToString();
			return xml;
		}
        #endregion

        #region GetDeclarations
        /// <summary>
        /// Returns the namespace attributes inserted into the root start tag. cfdi and xsi are
        /// declared every time; implocal, pago10 and nomina12 are added under the same conditions
        /// used by GetSchemaLocations, GetSchemas and CrearComplementos, so a prefix is declared
        /// only when a matching complement can be written. The values are wrapped in single quotes
        /// because the root is built as text.
        /// </summary>
        private string GetDeclarations()
        {
            string declaraciones = "xmlns:cfdi='http://www.sat.gob.mx/cfd/3' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' ";

            if (ImpuestosLocales != null)
            {
                declaraciones += " xmlns:implocal='http://www.sat.gob.mx/implocal' ";
            }

            // The Pagos namespace needs at least one payment; a null or empty list leaves it out.
            if (Pago != null && Pago.Count > 0)
            {
                declaraciones += "  xmlns:pago10='http://www.sat.gob.mx/Pagos' ";
            }

            if (this.Nomina != null)
            {
                declaraciones += " xmlns:nomina12='http://www.sat.gob.mx/nomina12' ";
			}

			return declaraciones;
		}
		#endregion

		#region GetSchemaLocations
		/// <summary>
		/// Returns the value of xsi:schemaLocation, a whitespace-separated list of namespace and
		/// location pairs. The CFDI pair is always present and each complement pair is appended
		/// under the same condition as its namespace declaration, so the list and the declarations
		/// stay paired; extra spaces between entries are allowed by the format.
		/// </summary>
		private string GetSchemaLocations()
		{
			string schemaLocations = "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd ";

				

			if (ImpuestosLocales != null)
            {
                schemaLocations += "  http://www.sat.gob.mx/implocal  http://www.sat.gob.mx/sitio_internet/cfd/implocal/implocal.xsd ";
            }

            if (Pago != null && Pago.Count > 0)
            {
                schemaLocations += " http://www.sat.gob.mx/Pagos http://www.sat.gob.mx/sitio_internet/cfd/Pagos/Pagos10.xsd";
            }

            if (this.Nomina != null)
            {
                schemaLocations += " http://www.sat.gob.mx/nomina12 http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd";
			}

			return schemaLocations;
		}
		#endregion

		#region CrearComplementos
		/// <summary>
		/// Fills the already attached Complemento in a fixed order: local taxes, then payments,
		/// then payroll. Each block is skipped when its property is null. Payments are tested for
		/// null only, but an empty list still adds nothing because CreatePagosXML appends only
		/// inside its loop.
		/// </summary>
		private void CrearComplementos(XmlDocument xmlDoc, XmlElement complementosNode)
		{
			if (ImpuestosLocales != null)
			{
				string ns = "http://www.sat.gob.mx/implocal";
				XmlElement xImpLocales = xmlDoc.CreateElement("implocal:ImpuestosLocales", ns);
				// The ImpuestosLocales object fills its own element and receives Divisa so its
				// amounts are printed like the rest of the document.
				ImpuestosLocales.CreateImpuestosLocalesXML(xmlDoc, xImpLocales, Divisa, ns);
				complementosNode.AppendChild(xImpLocales);
			}

			if (Pago != null)
			{
				string ns = "http://www.sat.gob.mx/Pagos";
				CreatePagosXML(xmlDoc, complementosNode, this, ns);
			}

            if (this.Nomina != null)
            {
                string ns = "http://www.sat.gob.mx/nomina12";
                // The payroll element is created here and appended only after CreateNominaXML has
                // filled it.
                XmlElement nomina = xmlDoc.CreateElement("nomina12:Nomina", ns);
                CreateNominaXML(xmlDoc, nomina, this, ns);
                complementosNode.AppendChild(nomina);
			}
		}
		#endregion

		#region CreateRelacionesXML
		/// <summary>
		/// Writes CfdiRelacionados with the relation type and one CfdiRelacionado per usable UUID.
		/// Entries that are null, blank or equal to Guid.Empty's string form are skipped, and when
		/// none remain the container is not appended at all, so the parent may get no relations
		/// node even with a non-empty list.
		/// </summary>
		protected void CreateRelacionesXML(XmlDocument xmlDoc, XmlElement parentElement, ComprobanteFiscalInfo comprobante, string ns)
		{
			try
			{
				XmlElement Relaciones = xmlDoc.CreateElement("cfdi:CfdiRelacionados", ns);
				Relaciones.SetAttribute("TipoRelacion", comprobante.ComprobantesRelacionados.TipoRelacion);
				comprobante.ComprobantesRelacionados.Comprobantes.ForEach(delegate(string uuid) {
					// The Guid.Empty comparison is an exact string match, so only that exact text
					// is filtered; other formats of the same value pass through.
					if (uuid != null && uuid.Trim() != string.Empty && uuid != Guid.Empty.ToString())
					{
						XmlElement Relacion = xmlDoc.CreateElement("cfdi:CfdiRelacionado", ns);
						Relacion.SetAttribute("UUID", uuid);
						Relaciones.AppendChild(Relacion);
					}
				});
				if (Relaciones.ChildNodes.Count > 0)
					parentElement.AppendChild(Relaciones);
			}
            catch(Exception ex)
            {
                throw new BusinessException("Error al generar el nodo de relaciones", ex);
            }

        }
		#endregion

		#region CreateEmisorXML
		/// <summary>
		/// Writes the issuer with its RFC, name and tax regime, each trimmed. All three are
		/// required here: a null value fails at Trim and comes back as a BusinessException naming
		/// the issuer node.
		/// </summary>
		protected void CreateEmisorXML(XmlDocument xmlDoc, XmlElement parentElement, ComprobanteFiscalInfo comprobante, string ns)
		{
            try
            {
                XmlElement Emisor = xmlDoc.CreateElement("cfdi:Emisor", ns);
                Emisor.SetAttribute("Rfc", comprobante.Emisor.RFC.Trim());
                Emisor.SetAttribute("Nombre", comprobante.Emisor.Nombre.Trim());
                Emisor.SetAttribute("RegimenFiscal", comprobante.Emisor.RegimenFiscal.Trim());
                parentElement.AppendChild(Emisor);
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al generar el nodo del emisor.", ex);
            }
        }
		#endregion

		#region CreateReceptorXML
		/// <summary>
		/// Writes the receiver. Rfc and UsoCFDI are always written; Nombre and NumRegIdTrib only
		/// when non-blank; ResidenciaFiscal only when non-null and non-blank. Only ResidenciaFiscal
		/// is null-checked, so a null Nombre or NumRegIdTrib fails at Trim and is reported as a
		/// BusinessException.
		/// </summary>
		protected void CreateReceptorXML(XmlDocument xmlDoc, XmlElement parentElement, ComprobanteFiscalInfo comprobante, string ns)
		{
            try
            {
                XmlElement Receptor = xmlDoc.CreateElement("cfdi:Receptor", ns);
                Receptor.SetAttribute("Rfc", comprobante.Receptor.RFC.Trim());
                if (comprobante.Receptor.Nombre.Trim() != string.Empty)
                    Receptor.SetAttribute("Nombre", comprobante.Receptor.Nombre.Trim());
                if (comprobante.Receptor.ResidenciaFiscal != null && comprobante.Receptor.ResidenciaFiscal.Trim() != string.Empty)
                    Receptor.SetAttribute("ResidenciaFiscal", comprobante.Receptor.ResidenciaFiscal.Trim());
                if (comprobante.Receptor.NumRegIdTrib.Trim() != string.Empty)
                    Receptor.SetAttribute("NumRegIdTrib", comprobante.Receptor.NumRegIdTrib.Trim());
                Receptor.SetAttribute("UsoCFDI", comprobante.Receptor.UsoCFDI);
                parentElement.AppendChild(Receptor);
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al generar el nodo del receptor", ex);
            }
        }
		#endregion

		#region CreateConceptosXML
		/// <summary>
		/// Writes one Concepto per item in Details, in collection order, each followed by its own
		/// taxes, customs entries and property account. Amounts use this instance's Divisa and the
		/// Unidad test reads this instance's Nomina; GetAsXmlDocument passes this as comprobante,
		/// so both refer to the same object. An empty Details still produces an empty Conceptos
		/// node.
		/// </summary>
		protected void CreateConceptosXML(XmlDocument xmlDoc, XmlElement parentElement, ComprobanteFiscalInfo comprobante, string ns)
		{
			try
			{
                XmlElement xConceptos = xmlDoc.CreateElement("cfdi:Conceptos", ns);
                foreach (ComprobanteFiscalDetail item in comprobante.Details)
                {
                    XmlElement Concepto = xmlDoc.CreateElement("cfdi:Concepto", ns);
                    Concepto.SetAttribute("ClaveProdServ", item.ClaveSAT);
                    if (item.Codigo.Trim() != string.Empty)
                        Concepto.SetAttribute("NoIdentificacion", item.Codigo.Trim());
                    // Quantities always get six decimals and at least one integer digit: 2.5
                    // becomes "2.500000" and 0.25 becomes "0.250000".
                    Concepto.SetAttribute("Cantidad", item.Cantidad.ToString("##0.000000"));
                    Concepto.SetAttribute("ClaveUnidad", item.ClaveUnidadMedida);
                    // Unidad is left out of every line of a payroll document, and of any line
                    // whose unit text is blank.
                    if (item.UnidadMedida.Trim() != string.Empty && this.Nomina == null)
                        Concepto.SetAttribute("Unidad", item.UnidadMedida.Trim());
                    Concepto.SetAttribute("Descripcion", item.Descripcion.Trim());
                    Concepto.SetAttribute("ValorUnitario", Divisa.Format(item.ValorUnitario));
                    Concepto.SetAttribute("Importe", Divisa.Format(item.Importe));
                    // Line discounts are suppressed for documents of type "P" even when an item
                    // carries one.
                    if (comprobante.TipoComprobante != "P" && item.Descuento > 0)
                        Concepto.SetAttribute("Descuento", Divisa.Format(item.Descuento));
                    // The line's Impuestos node appears only when it has at least one transfer or
                    // withholding; transfers are written before withholdings within it.
                    if (item.Impuestos.Retenciones.Count > 0 || item.Impuestos.Traslados.Count > 0)
                    {
                        XmlElement xImpuestos = xmlDoc.CreateElement("cfdi:Impuestos", ns);
                        if (item.Impuestos.Traslados.Count > 0)
                        {
                            XmlElement xTraslados = xmlDoc.CreateElement("cfdi:Traslados", ns);
                            item.Impuestos.Traslados.ForEach(delegate (ComprobanteFiscal.TrasladoConceptoInfo traslado) {
                                XmlElement xTraslado = xmlDoc.CreateElement("cfdi:Traslado", ns);
                                xTraslado.SetAttribute("Base", Divisa.Format(traslado.Base));
                                xTraslado.SetAttribute("Impuesto", traslado.Impuesto);
                                xTraslado.SetAttribute("TipoFactor", traslado.TipoFactor);
                                // Rates print with six decimals, so 0.16 becomes "0.160000".
                                xTraslado.SetAttribute("TasaOCuota", traslado.TasaOCuota.ToString("##0.000000"));
                                xTraslado.SetAttribute("Importe", Divisa.Format(traslado.Importe));
                                xTraslados.AppendChild(xTraslado);
                            });
                            xImpuestos.AppendChild(xTraslados);
                        }
                        if (item.Impuestos.Retenciones.Count > 0)
                        {
                            XmlElement xRetenciones = xmlDoc.CreateElement("cfdi:Retenciones", ns);
                            item.Impuestos.Retenciones.ForEach(delegate (ComprobanteFiscal.RetencionConceptoInfo retencion) {
                                XmlElement xRetencion = xmlDoc.CreateElement("cfdi:Retencion", ns);
                                xRetencion.SetAttribute("Base", Divisa.Format(retencion.Base));
                                xRetencion.SetAttribute("Impuesto", retencion.Impuesto);
                                xRetencion.SetAttribute("TipoFactor", retencion.TipoFactor);
                                xRetencion.SetAttribute("TasaOCuota", retencion.TasaOCuota.ToString("##0.000000"));
                                xRetencion.SetAttribute("Importe", Divisa.Format(retencion.Importe));
                                xRetenciones.AppendChild(xRetencion);
                            });
                            xImpuestos.AppendChild(xRetenciones);
                        }
                        Concepto.AppendChild(xImpuestos);
                    }
                    // One InformacionAduanera child per entry, holding only the import document
                    // number; an empty list adds nothing.
                    item.InformacionAduanera.ForEach(delegate (ComprobanteFiscal.InformacionAduaneraInfo infoAduanera) {
                        XmlElement xInfoAduanera = xmlDoc.CreateElement("cfdi:InformacionAduanera", ns);
                        xInfoAduanera.SetAttribute("NumeroPedimento", infoAduanera.NumeroPedimento);
                        Concepto.AppendChild(xInfoAduanera);
                    });
                    // CuentaPredial is written only when the item has one, after any customs
                    // entries.
                    if (item.CuentaPredial != null)
                    {
                        XmlElement xCuentaPredial = xmlDoc.CreateElement("cfdi:CuentaPredial", ns);
                        xCuentaPredial.SetAttribute("Numero", item.CuentaPredial.Numero);
                        Concepto.AppendChild(xCuentaPredial);
                    }
                    xConceptos.AppendChild(Concepto);
                }
                parentElement.AppendChild(xConceptos);
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al generar el nodo de los conceptos.", ex);
            }
        }
		#endregion

		#region CreateImpuestosXML
		/// <summary>
		/// Writes the document-level tax summary. Each total attribute appears when its amount is
		/// positive or its list is non-empty, so a list of zero-amount rows still prints a zero
		/// total. Unlike line-item taxes, withholdings come before transfers here, and rows carry
		/// no Base; withholdings also carry no TipoFactor or rate.
		/// </summary>
		protected void CreateImpuestosXML(XmlDocument xmlDoc, XmlElement parentElement, ComprobanteFiscalInfo comprobante, string ns)
		{
            try
            {
                XmlElement xImpuestos = xmlDoc.CreateElement("cfdi:Impuestos", ns);
                if (comprobante.Impuestos.TotalRetenciones > 0 || comprobante.Impuestos.Retenciones.Count > 0)
                    xImpuestos.SetAttribute("TotalImpuestosRetenidos", Divisa.Format(comprobante.Impuestos.TotalRetenciones));
                if (comprobante.Impuestos.TotalTraslados > 0 || comprobante.Impuestos.Traslados.Count > 0)
                    xImpuestos.SetAttribute("TotalImpuestosTrasladados", Divisa.Format(comprobante.Impuestos.TotalTraslados));
                if (comprobante.Impuestos.Retenciones.Count > 0)
                {
                    XmlElement xRetenciones = xmlDoc.CreateElement("cfdi:Retenciones", ns);
                    foreach (ComprobanteFiscal.RetencionInfo retencion in comprobante.Impuestos.Retenciones)
                    {
                        XmlElement xRetencion = xmlDoc.CreateElement("cfdi:Retencion", ns);
                        xRetencion.SetAttribute("Impuesto", retencion.Impuesto);
                        xRetencion.SetAttribute("Importe", Divisa.Format(retencion.Importe));
                        xRetenciones.AppendChild(xRetencion);
                    }
                    xImpuestos.AppendChild(xRetenciones);
                }
                if (comprobante.Impuestos.Traslados.Count > 0)
                {
                    XmlElement xTraslados = xmlDoc.CreateElement("cfdi:Traslados", ns);
                    foreach (ComprobanteFiscal.TrasladoInfo traslado in comprobante.Impuestos.Traslados)
                    {
                        XmlElement xTraslado = xmlDoc.CreateElement("cfdi:Traslado", ns);
                        xTraslado.SetAttribute("Impuesto", traslado.Impuesto);
                        xTraslado.SetAttribute("TipoFactor", traslado.TipoFactor);
                        xTraslado.SetAttribute("TasaOCuota", traslado.TasaOCuota.ToString("##0.000000"));
                        xTraslado.SetAttribute("Importe", Divisa.Format(traslado.Importe));
                        xTraslados.AppendChild(xTraslado);
                    }
                    xImpuestos.AppendChild(xTraslados);
                }
                parentElement.AppendChild(xImpuestos);
            }
            catch (Exception ex){ throw new BusinessException("Error al generar el xml de impuestos", ex); }
        }

		#endregion

		#region CreatePagosXML
		/// <summary>
		/// Writes the pago10:Pagos element, one Pago per entry in the Pago list. The Version comes
		/// from the first payment only; later entries do not change it. The container is appended
		/// on every pass, and because it is the same node each time the DOM moves it rather than
		/// duplicating it, so there is one Pagos at the end; an empty list appends nothing.
		/// </summary>
		protected void CreatePagosXML(XmlDocument xmlDoc, XmlElement parentElement, ComprobanteFiscalInfo comprobante, string ns)
		{
			char padding = '0';
			DateTime time = new DateTime(2000,1,1);
			XmlElement xPagos = xmlDoc.CreateElement("pago10:Pagos", ns);

			foreach(var pagoInfo in comprobante.Pago)
			{
				if(!xPagos.HasAttribute("Version"))
					xPagos.SetAttribute("Version", pagoInfo.Version.ToString());

				XmlElement xPago = xmlDoc.CreateElement("pago10:Pago", ns);
				// The time part comes from a fixed midnight value, and in "12:mm:ss" the digits 1
				// and 2 are copied literally, so every payment date ends in "T12:00:00" whatever
				// time FechaPago holds.
				xPago.SetAttribute("FechaPago", pagoInfo.FechaPago.ToString("yyyy-MM-dd") + "T" + time.ToString("12:mm:ss"));
				xPago.SetAttribute("FormaDePagoP", pagoInfo.FormaPagoP.ToString());
				xPago.SetAttribute("MonedaP", pagoInfo.MonedaP.ToString());
				// An exchange rate of exactly 1 is treated as none and omitted; any other rate
				// prints with two decimals.
				if(pagoInfo.TipoCambioP != 1m)
					xPago.SetAttribute("TipoCambioP", pagoInfo.TipoCambioP.ToString("##0.00"));
				// Monto prints with two decimals and no currency formatting, so 1500 becomes
				// "1500.00".
				xPago.SetAttribute("Monto", pagoInfo.Monto.ToString("##0.00"));
				// Each bank and payment-chain attribute is optional and written trimmed only when
				// non-blank; a null value would fail at Trim.
				if(pagoInfo.NumOperacion.Trim() != string.Empty)
					xPago.SetAttribute("NumOperacion", pagoInfo.NumOperacion.Trim());
				if(pagoInfo.RfcEmisorCtaOrd.Trim() != string.Empty)
					xPago.SetAttribute("RfcEmisorCtaOrd", pagoInfo.RfcEmisorCtaOrd.Trim());
				if (pagoInfo.NomBancoOrdExt.Trim() != string.Empty)
					xPago.SetAttribute("NomBancoOrdExt", pagoInfo.NomBancoOrdExt.Trim());
				if (pagoInfo.CtaOrdenante.Trim() != string.Empty)
					xPago.SetAttribute("CtaOrdenante", pagoInfo.CtaOrdenante.Trim());
				if (pagoInfo.RfcEmisorCtaBen.Trim() != string.Empty)
					xPago.SetAttribute("RfcEmisorCtaBen", pagoInfo.RfcEmisorCtaBen.Trim());
				if (pagoInfo.CtaBeneficiario.Trim() != string.Empty)
					xPago.SetAttribute("CtaBeneficiario", pagoInfo.CtaBeneficiario.Trim());
				if (pagoInfo.TipoCadPago.Trim() != string.Empty)
					xPago.SetAttribute("TipoCadPago", pagoInfo.TipoCadPago.Trim());
				if (pagoInfo.CertPago.Trim() != string.Empty)
					xPago.SetAttribute("CertPago", pagoInfo.CertPago.Trim());
				if (pagoInfo.CadPago.Trim() != string.Empty)
					xPago.SetAttribute("CadPago", pagoInfo.CadPago.Trim());
				if (pagoInfo.SelloPago.Trim() != string.Empty)
					xPago.SetAttribute("SelloPago", pagoInfo.SelloPago.Trim());

				foreach(var doctoRelacionadoInfo in pagoInfo.DocumentosRelacionados)
				{
					XmlElement xDoctoRelacionado = xmlDoc.CreateElement("pago10:DoctoRelacionado", ns);
					// IdDocumento, Serie and Folio are written as given, even when empty.
					xDoctoRelacionado.SetAttribute("IdDocumento", doctoRelacionadoInfo.IdDocumento);
					xDoctoRelacionado.SetAttribute("Serie", doctoRelacionadoInfo.Serie);
					xDoctoRelacionado.SetAttribute("Folio", doctoRelacionadoInfo.Folio);
					xDoctoRelacionado.SetAttribute("MonedaDR", doctoRelacionadoInfo.MonedaDR);
					// TipoCambioDR appears only when the related document's currency differs from
					// the payment currency.
					if(pagoInfo.MonedaP != doctoRelacionadoInfo.MonedaDR)
						xDoctoRelacionado.SetAttribute("TipoCambioDR", doctoRelacionadoInfo.TipoCambioDR.ToString("##0.00"));
					// The stored codes are translated: "E" becomes PUE and "C" becomes PPD; any
					// other value leaves MetodoDePagoDR out.
					if(doctoRelacionadoInfo.MetodoPagoDR == "E")
						xDoctoRelacionado.SetAttribute("MetodoDePagoDR", "PUE");
					else if (doctoRelacionadoInfo.MetodoPagoDR == "C")
					{
						xDoctoRelacionado.SetAttribute("MetodoDePagoDR", "PPD");
					}
					xDoctoRelacionado.SetAttribute("NumParcialidad", doctoRelacionadoInfo.NumParcialidad.ToString());
					// Balances use the related document's own Divisa, not the payment document's.
					xDoctoRelacionado.SetAttribute("ImpSaldoAnt", doctoRelacionadoInfo.Divisa.Format(doctoRelacionadoInfo.ImpSaldoAnt));
					xDoctoRelacionado.SetAttribute("ImpPagado", doctoRelacionadoInfo.Divisa.Format(doctoRelacionadoInfo.ImpPagado));
					xDoctoRelacionado.SetAttribute("ImpSaldoInsoluto", doctoRelacionadoInfo.Divisa.Format(doctoRelacionadoInfo.ImpSaldoInsoluto));
					xPago.AppendChild(xDoctoRelacionado);
				}

				decimal impTotalTrasladadoMonP = 0;
				decimal impTotalRetenidoMonP = 0;
                XmlElement xImpuestos = xmlDoc.CreateElement("pago10:Impuestos", ns);
				foreach(var impuesto in pagoInfo.Impuestos)
				{
					if(impuesto.Traslados.Count > 0)
					{
						XmlElement xTraslados = xmlDoc.CreateElement("pago10:Traslados", ns);
						foreach(var traslado in impuesto.Traslados)
						{
							XmlElement xTraslado = xmlDoc.CreateElement("pago10:Traslado", ns);
							// Tax codes are left-padded with zeros to three characters, so "2"
							// becomes "002".
							xTraslado.SetAttribute("Impuesto", traslado.Impuesto.PadLeft(3, padding));
							// Single-letter factor codes map to Tasa, Cuota and Exento; any other
							// code leaves TipoFactor unset.
							if (traslado.TipoFactor == "T") xTraslado.SetAttribute("TipoFactor", "Tasa");
                            else if (traslado.TipoFactor == "C") xTraslado.SetAttribute("TipoFactor", "Cuota");
                            
                            if (traslado.TipoFactor == "E") xTraslado.SetAttribute("TipoFactor", "Exento");
                            xTraslado.SetAttribute("TasaOCuota", traslado.TasaOCuota.ToString("##0.000000"));
							xTraslado.SetAttribute("Importe", Divisa.Format(traslado.Importe));
							xTraslados.AppendChild(xTraslado);
							// The running totals are plain sums of the row amounts across every
							// tax group of this payment, reset for each payment.
							impTotalTrasladadoMonP += traslado.Importe;
						}
						xImpuestos.AppendChild(xTraslados);
					}

					if(impuesto.Retenciones.Count > 0)
					{
						XmlElement xRetenciones = xmlDoc.CreateElement("pago10:Retenciones", ns);
						foreach(var retencion in impuesto.Retenciones)
						{
							XmlElement xRetencion = xmlDoc.CreateElement("pago10:Retencion", ns);
							xRetencion.SetAttribute("Impuesto", retencion.Impuesto.PadLeft(3, padding));
							xRetencion.SetAttribute("Importe", Divisa.Format(retencion.Importe));
							xRetenciones.AppendChild(xRetencion);
							impTotalRetenidoMonP += retencion.Importe;
						}

						xImpuestos.AppendChild(xRetenciones);
					}
				}
				// Both totals are written even when zero; two transfers of 16.00 and 8.00 give
				// 24.00 before Divisa formats it.
				xImpuestos.SetAttribute("TotalImpuestosTrasladados", Divisa.Format(impTotalTrasladadoMonP));
				xImpuestos.SetAttribute("TotalImpuestosRetenidos", Divisa.Format(impTotalRetenidoMonP));
				xPagos.AppendChild(xPago);
				parentElement.AppendChild(xPagos);
			}
		}
		#endregion

		#region CreateNominaXML
		/// <summary>
		/// Fills the nomina12:Nomina element created by CrearComplementos. The header attributes
		/// come first, then the payroll issuer and receiver, then the Percepciones, Deducciones,
		/// OtrosPagos and Incapacidades sections. Each section helper writes nothing when its
		/// collection is null or empty, and the section totals on the header follow the same rule.
		/// </summary>
		public void CreateNominaXML(XmlDocument xmlDoc, XmlElement nomina, ComprobanteFiscalInfo comprobante, string ns)
        {
            nomina.SetAttribute("Version", comprobante.Nomina.Version);
            nomina.SetAttribute("TipoNomina", comprobante.Nomina.TipoNomina);
            // Payroll dates are written as date only, with no time part.
            nomina.SetAttribute("FechaPago", comprobante.Nomina.FechaPago.ToString("yyyy-MM-dd"));
            nomina.SetAttribute("FechaInicialPago", comprobante.Nomina.FechaInicialPago.ToString("yyyy-MM-dd"));
            nomina.SetAttribute("FechaFinalPago", comprobante.Nomina.FechaFinalPago.ToString("yyyy-MM-dd"));
            // Days paid keep up to three decimals, so 15.5 days becomes "15.5" and 15 stays "15".
            nomina.SetAttribute("NumDiasPagados", comprobante.Nomina.NumDiasPagados.ToString("##0.###"));
            if (comprobante.Nomina.Percepciones != null && comprobante.Nomina.Percepciones.Percepciones.Count > 0)
                nomina.SetAttribute("TotalPercepciones", comprobante.Nomina.Percepciones.TotalPercepciones.ToString("##0.00"));
            // TotalDeducciones is the sum of the two deduction totals, so 300.00 other deductions
            // and 1200.50 withheld taxes give "1500.50".
            if (comprobante.Nomina.Deducciones != null && comprobante.Nomina.Deducciones.Deducciones.Count > 0)
                nomina.SetAttribute("TotalDeducciones", (comprobante.Nomina.Deducciones.TotalOtrasDeducciones + comprobante.Nomina.Deducciones.TotalImpuestosRetenidos).ToString("##0.00"));
            if (comprobante.Nomina.OtrosPagos != null && comprobante.Nomina.OtrosPagos.OtrosPagos.Count > 0)
                nomina.SetAttribute("TotalOtrosPagos", comprobante.Nomina.OtrosPagos.TotalOtrosPagos.ToString("##0.00"));

            XmlElement xEmisor = xmlDoc.CreateElement("nomina12:Emisor", ns);
            // Curp is written only when the document issuer's trimmed RFC is exactly 13
            // characters; the test reads this.Emisor while the value comes from the payroll
            // issuer.
            if (this.Emisor.RFC != null && this.Emisor.RFC.Trim().Length == 13)
                xEmisor.SetAttribute("Curp", comprobante.Nomina.Emisor.Curp);
            // RegistroPatronal is written only for contract types "01" through "08"; any other
            // value, including null or empty, leaves it off.
            switch (comprobante.Nomina.Receptor.TipoContrato)
            {
                case "01":
                case "02":
                case "03":
                case "04":
                case "05":
                case "06":
                case "07":
                case "08":
                    xEmisor.SetAttribute("RegistroPatronal", comprobante.Nomina.Emisor.RegistroPatronal);
					break;
            }
            nomina.AppendChild(xEmisor);

            XmlElement xReceptor = xmlDoc.CreateElement("nomina12:Receptor", ns);
            xReceptor.SetAttribute("Curp", comprobante.Nomina.Receptor.Curp);
            // The receiver's social-security data follows from whether RegistroPatronal was set,
            // so this check must stay after the switch above; both nodes obey the same
            // contract-type rule.
            if (xEmisor.HasAttribute("RegistroPatronal"))
            {
                xReceptor.SetAttribute("NumSeguridadSocial", comprobante.Nomina.Receptor.NumSeguridadSocial);
                xReceptor.SetAttribute("FechaInicioRelLaboral", comprobante.Nomina.Receptor.FechaInicioRelLaboral.ToString("yyyy-MM-dd"));
                // The attribute name contains "ü" and must be written with that exact character to
                // match the payroll schema.
                xReceptor.SetAttribute("Antigüedad", comprobante.Nomina.Receptor.Antiguedad);
                xReceptor.SetAttribute("RiesgoPuesto", comprobante.Nomina.Receptor.RiesgoPuesto);
                xReceptor.SetAttribute("SalarioBaseCotApor", comprobante.Nomina.Receptor.SalarioBaseCotApor.ToString("##0.00"));
                xReceptor.SetAttribute("SalarioDiarioIntegrado", comprobante.Nomina.Receptor.SalarioDiarioIntegrado.ToString("##0.00"));
            }
            xReceptor.SetAttribute("TipoContrato", comprobante.Nomina.Receptor.TipoContrato);
            // Only the exact accented text "Sí" counts; "Si" without the accent or any other value
            // leaves Sindicalizado out.
            if (comprobante.Nomina.Receptor.Sindicalizado == "Sí")
            {
                xReceptor.SetAttribute("Sindicalizado", "Sí");
            }
            xReceptor.SetAttribute("TipoJornada", comprobante.Nomina.Receptor.TipoJornada);
            xReceptor.SetAttribute("TipoRegimen", comprobante.Nomina.Receptor.TipoRegimen);
            xReceptor.SetAttribute("NumEmpleado", comprobante.Nomina.Receptor.NumEmpleado);
            xReceptor.SetAttribute("PeriodicidadPago", comprobante.Nomina.Receptor.PeriodicidadPago);
            xReceptor.SetAttribute("ClaveEntFed", comprobante.Nomina.Receptor.ClaveEntFed);

            // SubContratacion entries are appended inside the receiver node, with the time share
            // printed to three decimals, so 50 becomes "50.000".
            if (comprobante.Nomina.Receptor.SubContratacion != null && comprobante.Nomina.Receptor.SubContratacion.SubContrataciones.Count() > 0)
            {
                foreach (SubContratacionInfo subContratacionInfo in comprobante.Nomina.Receptor.SubContratacion.SubContrataciones)
                {
                    XmlElement xSubContratacion = xmlDoc.CreateElement("nomina12:SubContratacion", ns);
                    xSubContratacion.SetAttribute("RfcLabora", subContratacionInfo.RfcLabora);
                    xSubContratacion.SetAttribute("PorcentajeTiempo", subContratacionInfo.PorcentajeTiempo.ToString("##0.000"));
                    xReceptor.AppendChild(xSubContratacion);
                }
            }

            nomina.AppendChild(xReceptor);

            #region Percepciones
            // The four section helpers run in the order the payroll schema lists them; each
            // returns early without appending when it has nothing to write.
            CreatePercepcionesXML(xmlDoc, nomina, comprobante.Nomina, ns);
            #endregion

            #region Deducciones

            CreateDeduccionesXML(xmlDoc, nomina, comprobante.Nomina, ns);

            #endregion

            #region OtrosPagos

            CreateOtrosPagos(xmlDoc, nomina, comprobante.Nomina, ns);

            #endregion

            #region Incapacidades

            CreateIncapacidadesXML(xmlDoc, nomina, comprobante.Nomina, ns);

            #endregion
        }
        #endregion

        //-------------------------------------NOMINA---------------------------------------

        private void CreatePercepcionesXML(XmlDocument xmlDoc, XmlElement nomina, NominaInfo complementoNomina, string ns)
        {
            // Writes the Percepciones section: one Percepcion per entry, then its totals, then the
            // optional SeparacionIndemnizacion child. Any failure is wrapped with a message naming
            // percepciones.
            try
            {
                // A missing or empty list writes no section, which matches the header's
                // TotalPercepciones rule in CreateNominaXML.
                if (complementoNomina.Percepciones == null || complementoNomina.Percepciones.Percepciones.Count == 0)
                    return;
                XmlElement xPercepciones = xmlDoc.CreateElement("nomina12:Percepciones", ns);
                if (complementoNomina.Percepciones.Percepciones.Count > 0)
                {
                    foreach (PercepcionInfo percepcion in complementoNomina.Percepciones.Percepciones)
                    {
                        XmlElement xPercepcion = xmlDoc.CreateElement("nomina12:Percepcion", ns);
                        xPercepcion.SetAttribute("TipoPercepcion", percepcion.TipoPercepcion);
                        xPercepcion.SetAttribute("Clave", percepcion.Clave.Trim());
                        xPercepcion.SetAttribute("Concepto", percepcion.Concepto.Trim());
                        xPercepcion.SetAttribute("ImporteGravado", percepcion.ImporteGravado.ToString("##0.00"));
                        xPercepcion.SetAttribute("ImporteExento", percepcion.ImporteExento.ToString("##0.00"));

                        // Overtime detail is written only for perception type "019"; entries on
                        // other perceptions are ignored. Each HorasExtra is appended directly
                        // inside its Percepcion.
                        if (percepcion.TipoPercepcion == "019")
                        {
                            if (percepcion.HorasExtras.HorasExtra.Count > 0)
                            {
                                foreach (var horasExtra in percepcion.HorasExtras.HorasExtra)
                                {
                                    XmlElement xHorasExtra = xmlDoc.CreateElement("nomina12:HorasExtra", ns);
                                    xHorasExtra.SetAttribute("Dias", horasExtra.Dias.ToString());
                                    xHorasExtra.SetAttribute("TipoHoras", horasExtra.TipoHoras);
                                    xHorasExtra.SetAttribute("HorasExtra", horasExtra.HorasExtra.ToString());
                                    xHorasExtra.SetAttribute("ImportePagado", horasExtra.ImportePagado.ToString("##0.00"));
                                    xPercepcion.AppendChild(xHorasExtra);
                                }
                            }
                        }

                        xPercepciones.AppendChild(xPercepcion);
                    }
                }
                // The three optional totals are written only when positive, while TotalGravado and
                // TotalExento are written every time, even as "0.00".
                if (complementoNomina.Percepciones.TotalSueldos > 0)
                {
                    xPercepciones.SetAttribute("TotalSueldos", complementoNomina.Percepciones.TotalSueldos.ToString("##0.00"));
                }
                if (complementoNomina.Percepciones.TotalSeparacionIndemnizacion > 0)
                {
                    xPercepciones.SetAttribute("TotalSeparacionIndemnizacion", complementoNomina.Percepciones.TotalSeparacionIndemnizacion.ToString("##0.00"));
                }
                if (complementoNomina.Percepciones.TotalJubilacionPensionRetiro > 0)
                {
                    xPercepciones.SetAttribute("TotalJubilacionPensionRetiro", complementoNomina.Percepciones.TotalJubilacionPensionRetiro.ToString("##0.00"));
                }
                xPercepciones.SetAttribute("TotalGravado", complementoNomina.Percepciones.TotalGravado.ToString("##0.00"));
                xPercepciones.SetAttribute("TotalExento", complementoNomina.Percepciones.TotalExento.ToString("##0.00"));

                // SeparacionIndemnizacion is added after all Percepcion children when the payroll
                // data has one; the attribute name NumAñosServicio contains "ñ" and must stay
                // exactly so.
                if (complementoNomina.SeparacionIndemnizacion != null)
                {
                    XmlElement xSeparacionIndemnizacion = xmlDoc.CreateElement("nomina12:SeparacionIndemnizacion", ns);
                    xSeparacionIndemnizacion.SetAttribute("TotalPagado", complementoNomina.SeparacionIndemnizacion.TotalPagado.ToString("##0.00"));
                    xSeparacionIndemnizacion.SetAttribute("NumAñosServicio", complementoNomina.SeparacionIndemnizacion.NumAniosServicio.ToString());
                    xSeparacionIndemnizacion.SetAttribute("UltimoSueldoMensOrd", complementoNomina.SeparacionIndemnizacion.UltimoSueldoMensOrd.ToString("##0.00"));
                    xSeparacionIndemnizacion.SetAttribute("IngresoAcumulable", complementoNomina.SeparacionIndemnizacion.IngresoAcumulable.ToString("##0.00"));
                    xSeparacionIndemnizacion.SetAttribute("IngresoNoAcumulable", complementoNomina.SeparacionIndemnizacion.IngresoNoAcumulable.ToString("##0.00"));

                    xPercepciones.AppendChild(xSeparacionIndemnizacion);
                }

                nomina.AppendChild(xPercepciones);
            }
            catch (Exception ex) { throw new BusinessException("Error al generar el xml de percepciones", ex); }
        }

        /// <summary>
        /// Writes the Deducciones section with one Deduccion per entry. The element is appended
        /// before its totals are set, which still works because the attached node is the same
        /// object. Each total is written only when positive, so a section with only zero totals
        /// carries no total attributes.
        /// </summary>
        private void CreateDeduccionesXML(XmlDocument xmlDoc, XmlElement nomina, NominaInfo complementoNomina, string ns)
        {
            try
            {
                if (complementoNomina.Deducciones == null || complementoNomina.Deducciones.Deducciones.Count == 0)
                    return;
                XmlElement xDeducciones = xmlDoc.CreateElement("nomina12:Deducciones", ns);
                if (complementoNomina.Deducciones.Deducciones.Count > 0)
                {
                    foreach (DeduccionInfo deduccion in complementoNomina.Deducciones.Deducciones)
                    {
                        XmlElement xDeduccion = xmlDoc.CreateElement("nomina12:Deduccion", ns);
                        xDeduccion.SetAttribute("TipoDeduccion", deduccion.TipoDeduccion);
                        xDeduccion.SetAttribute("Clave", deduccion.Clave.Trim());
                        xDeduccion.SetAttribute("Concepto", deduccion.Concepto.Trim());
                        xDeduccion.SetAttribute("Importe", deduccion.Importe.ToString("##0.00"));

                        xDeducciones.AppendChild(xDeduccion);
                    }
                }
                nomina.AppendChild(xDeducciones);

                if (complementoNomina.Deducciones.TotalOtrasDeducciones > 0)
                {
                    xDeducciones.SetAttribute("TotalOtrasDeducciones", complementoNomina.Deducciones.TotalOtrasDeducciones.ToString("##0.00"));
                }
                if (complementoNomina.Deducciones.TotalImpuestosRetenidos > 0)
                {
                    xDeducciones.SetAttribute("TotalImpuestosRetenidos", complementoNomina.Deducciones.TotalImpuestosRetenidos.ToString("##0.00"));
                }
            }
            catch (Exception ex) { throw new BusinessException("Error al generar el xml de deducciones", ex); }
        }

        /// <summary>
        /// Writes the Incapacidades section, one Incapacidad per entry. Days are printed with no
        /// decimals, and ImporteMonetario is written only for a positive amount.
        /// </summary>
        private void CreateIncapacidadesXML(XmlDocument xmlDoc, XmlElement nomina, NominaInfo complementoNomina, string ns)
        {
            try
            {
                if (complementoNomina.Incapacidades == null || complementoNomina.Incapacidades.Incapacidades.Count == 0)
                    return;
                XmlElement xIncapacidades = xmlDoc.CreateElement("nomina12:Incapacidades", ns);
                if (complementoNomina.Incapacidades.Incapacidades.Count > 0)
                {
                    foreach (IncapacidadInfo incapacidad in complementoNomina.Incapacidades.Incapacidades)
                    {
                        XmlElement xIncapacidad = xmlDoc.CreateElement("nomina12:Incapacidad", ns);
                        xIncapacidad.SetAttribute("DiasIncapacidad", incapacidad.DiasIncapacidad.ToString("#0"));
                        xIncapacidad.SetAttribute("TipoIncapacidad", incapacidad.TipoIncapacidad);
                        if (incapacidad.ImporteMonetario > 0)
                            xIncapacidad.SetAttribute("ImporteMonetario", incapacidad.ImporteMonetario.ToString("##0.00"));
                        xIncapacidades.AppendChild(xIncapacidad);
                    }
                }
                nomina.AppendChild(xIncapacidades);
            }
            catch (Exception ex) { throw new BusinessException("Error al generar el xml de incapacidadeas", ex); }
        }

        /// <summary>
        /// Builds a HorasExtra container holding one HorasExtra child per entry of the given
        /// perception and appends it to the element passed in. It returns without writing when the
        /// perception has no overtime list or an empty one.
        /// </summary>
        private void CreateHorasExtraXML(XmlDocument xmlDoc, XmlElement nomina, PercepcionInfo percepcion, string ns)
        {
            try
            {
                if (percepcion.HorasExtras == null || percepcion.HorasExtras.HorasExtra.Count == 0)
                    return;
                XmlElement xHorasExtras = xmlDoc.CreateElement("nomina12:HorasExtra", ns);
                if (percepcion.HorasExtras.HorasExtra.Count > 0)
                {
                    foreach (HorasExtraInfo horasExtra in percepcion.HorasExtras.HorasExtra)
                    {
                        XmlElement xHorasExtra = xmlDoc.CreateElement("nomina12:HorasExtra", ns);
                        xHorasExtra.SetAttribute("Dias", horasExtra.Dias.ToString());
                        xHorasExtra.SetAttribute("TipoHoras", horasExtra.TipoHoras);
                        xHorasExtra.SetAttribute("HorasExtra", horasExtra.HorasExtra.ToString());
                        xHorasExtra.SetAttribute("ImportePagado", horasExtra.ImportePagado.ToString("##0.00"));
                        xHorasExtras.AppendChild(xHorasExtra);
                    }
                }
                nomina.AppendChild(xHorasExtras);
            }
            catch (Exception ex) { throw new BusinessException("Error al generar el xml node de horas extra", ex); }
        }

        /// <summary>
        /// Writes the OtrosPagos section. Type "002" adds a SubsidioAlEmpleo child whose
        /// SubsidioCausado is "0.00" when no subsidy data is attached. Type "004" adds
        /// CompensacionSaldosAFavor and needs that object to be present. Clave and Concepto are
        /// written untrimmed here, unlike in perceptions and deductions.
        /// </summary>
        private void CreateOtrosPagos(XmlDocument xmlDoc, XmlElement nomina, NominaInfo complementoNomina, string ns)
        {
            try
            {
                if (complementoNomina.OtrosPagos == null || complementoNomina.OtrosPagos.OtrosPagos.Count == 0)
                    return;
                XmlElement xOtrosPagos = xmlDoc.CreateElement("nomina12:OtrosPagos", ns);
                if (complementoNomina.OtrosPagos.OtrosPagos.Count > 0)
                {
                    foreach (OtroPagoInfo otroPago in complementoNomina.OtrosPagos.OtrosPagos)
                    {
                        XmlElement xOtroPago = xmlDoc.CreateElement("nomina12:OtroPago", ns);
                        xOtroPago.SetAttribute("TipoOtroPago", otroPago.TipoOtroPago);
                        xOtroPago.SetAttribute("Clave", otroPago.Clave);
                        xOtroPago.SetAttribute("Concepto", otroPago.Concepto);
                        xOtroPago.SetAttribute("Importe", otroPago.Importe.ToString("##0.00"));
                        if (otroPago.TipoOtroPago == "002")
                        {
                            XmlElement xSubsidioAlEmpleo = xmlDoc.CreateElement("nomina12:SubsidioAlEmpleo", ns);
                            if (otroPago.SubsidioAlEmpleo == null)
                                xSubsidioAlEmpleo.SetAttribute("SubsidioCausado", "0.00");
                            else
                                xSubsidioAlEmpleo.SetAttribute("SubsidioCausado", otroPago.SubsidioAlEmpleo.SubsidioCausado.ToString("##0.00"));
                            xOtroPago.AppendChild(xSubsidioAlEmpleo);
                        }
                        else if (otroPago.TipoOtroPago == "004")
                        {
                            XmlElement xCompensacionSaldosAFavor = xmlDoc.CreateElement("nomina12:CompensacionSaldosAFavor", ns);
                            xCompensacionSaldosAFavor.SetAttribute("SaldoAFavor", otroPago.CompensacionSaldosAFavor.SaldoAFavor.ToString("##0.00"));
                            // The year is printed as a whole number in an attribute named with
                            // "ñ", which must stay exactly as written.
                            xCompensacionSaldosAFavor.SetAttribute("Año", otroPago.CompensacionSaldosAFavor.Anio.ToString("##0"));
                            xCompensacionSaldosAFavor.SetAttribute("RemanenteSalFav", otroPago.CompensacionSaldosAFavor.RemanenteSalFav.ToString("##0.00"));
                            xOtroPago.AppendChild(xCompensacionSaldosAFavor);
                        }
                        xOtrosPagos.AppendChild(xOtroPago);
                    }
                }
                nomina.AppendChild(xOtrosPagos);
            }
            catch (Exception ex) { throw new BusinessException("Error al generar el xml de otros pagos", ex); }
        }

        #region Properties
        /// <summary>
        /// JsonProperty lets Json.NET assign these properties through their private setters when
        /// deserializing; otherwise the instances the constructor creates are kept.
        /// </summary>
        [JsonProperty]
        public ComprobanteFiscal.EmisorInfo Emisor { get; private set; }
		[JsonProperty]
		public ComprobanteFiscal.ReceptorInfo Receptor { get; private set; }
		[JsonProperty]
		public ComprobanteFiscal.ImpuestosInfo Impuestos { get; private set; }
		[JsonProperty]
		public ComprobanteFiscal.ComprobantesRelacionadosInfo ComprobantesRelacionados { get; set; }
		[JsonProperty]
		public decimal Version { get; protected internal set; }
		[JsonProperty]
		public int IdSerie { get; protected internal set; }
		[JsonProperty]
		public string Serie { get; protected internal set; }
		[JsonProperty]
		public long Folio { get; protected internal set; }
		[JsonProperty]
		public DateTimeOffset Fecha { get; protected internal set; }
		[JsonProperty]
		public string Sello { get; protected internal set; }
		/// <summary>
		/// A blank value leaves FormaPago off the root element.
		/// </summary>
		public string FormaPago { get; set; }
		[JsonProperty]
		public string NumeroCertificado { get; protected internal set; }
		[JsonProperty]
		public string Certificado { get; protected internal set; }
		[JsonProperty]
		public string CondicionesPago { get; set; }
		/// <summary>
		/// Supplies the Moneda code and the formatting for every amount except the payment and
		/// payroll amounts printed with fixed two-decimal patterns.
		/// </summary>
		public DivisaInfo Divisa { get; set; }
		/// <summary>
		/// Written to the XML only for currencies other than MXN and XXX.
		/// </summary>
		public decimal TipoCambio { get; set; }
		/// <summary>
		/// Recomputed on each read; an empty Details gives 0.
		/// </summary>
		public decimal SubTotal
		{
			get { return Details.Sum(x => x.Importe); }
		}
		/// <summary>
		/// Payroll documents take their discount from the deductions total, or 0 when there are no
		/// deductions; other documents sum the line discounts.
		/// </summary>
		public decimal Descuentos
		{
			get {
                if(this.Nomina != null)
                {
                    return (this.Nomina.Deducciones == null) ? 0 : this.Nomina.Deducciones.TotalDeducciones;
                }
                else
                {
                    return Details.Sum(x => x.Descuento);
                }
			}
		}
		public decimal Total
		{
			get { return CalcularTotal();}
		}
		public string TipoComprobante { get; set; }
		public string MetodoPago { get; set; }
		public string LugarExpedicion { get; set; }
		public string Confirmacion { get; set; }

		/// <summary>
		/// Total = SubTotal - Descuentos + transferred taxes - withheld taxes, then local taxes
		/// when present. With SubTotal 1000, Descuentos 100 and transfers of 144, the result is
		/// 1044; a local withholding of 10 brings it to 1034.
		/// </summary>
		private decimal CalcularTotal()
		{
			decimal total = SubTotal - Descuentos + Impuestos.TotalTraslados - Impuestos.TotalRetenciones;

			if (ImpuestosLocales != null)
			{
				total -= ImpuestosLocales.TotalRetenciones;
				total += ImpuestosLocales.TotalTraslados;
			}

			return total;
		}

		//Atributos Generales.
		[EntityAttribute("Contribuyente", typeof(ContribuyenteService), typeof(ContribuyenteInfo))]
		public int IdContribuyente { get; set; }
		public string Referencia { get; set; }
		public bool Credito { get; set; }
		public int DiasCredito { get; set; }
		public string IdDocumento { get; set; }
		public DateTime FechaDocumento { get; set; }
		/// <summary>
		/// Cancellation state can be set only from inside this assembly.
		/// </summary>
		public bool Cancelado { get; internal set; }
		public DateTimeOffset FechaCancelacion { get; internal set; }
		public string AcuseCancelacion { get; set; }

		//Atributos de apoyo. 
		//Generación del QR del comprobante fiscal.
		public byte[] QrCode { get; internal set; }

		//Generación y validación del comprobante fiscal.
		public Kernel.Business.FileInfo Archivo { get; internal set; }
		/// <summary>
		/// Holds the XML text of the document; RegenerarAdenda reads and rewrites it.
		/// </summary>
		[JsonProperty]
		public string ContenidoXML { get; internal set; }
		/// <summary>
		/// Not serialized; RegenerarAdenda rebuilds it from ContenidoXML.
		/// </summary>
		[JsonIgnore]
		public XmlDocument DocumentoXML { get; internal set; }

		//Addendas
		public int IdAddenda { get; set; }
		public int IdDestino { get; set; }		
		public string GLNBuyer { get; set; }
		public string GLNStore { get; set; }

		public string GLNSeller { get; set; }
		public string SellerID { get; set; }

		//Atributos agregados para almacenar cadenas generadas por los PACs.
		public string CadenaOriginal { get; protected internal set; }
		public string CadenaOriginalTimbre { get; protected internal set; }
		
		//Atributo generico para los pacs.
		public string Observaciones { get; set; }

		public int IdPAC { get; set; }
		public string ErrorTimbrado { get; set; }

		//Atributos para cuentas por cobrar.
		[JsonProperty]
		public bool Emitido { get; set; }
		public int IdEmpresa { get; set; }

		//Atributos originales
		public decimal TotalOriginal { get; internal set; }
		public decimal SubTotalOriginal { get; set; }
		public decimal DescuentosOriginal { get; set; }
		public decimal ImpuestosTrasladadosOriginal { get; set; }
		public decimal ImpuestosRetenidosOriginal { get; set; }

        public ContribuyenteInfo Contribuyente { get; internal set; }

		/// <summary>
		/// An empty UUID in this object means not stamped, which leaves out both the
		/// TimbreFiscalDigital node and its schema.
		/// </summary>
		[JsonProperty]
		public ComprobanteFiscal.TimbreFiscalInfo TimbreFiscal { get; private set; }
		/// <summary>
		/// Non-null switches on the implocal namespace, schema location, schema and complement
		/// node, and adds its totals into Total.
		/// </summary>
		[JsonProperty]
		public ImpuestosLocalesInfo ImpuestosLocales { get; set; }

		//Complemento PagoInfo
		[JsonProperty]
		public List<ComprobanteFiscal.PagoInfo> Pago { get; set; }

		//Complemento Nomina
		[JsonProperty]
		public NominaInfo Nomina { get; set; }

		//Addenda
		public Addenda Addenda { get; set; }
        
        #region Addenda Articulo 76

        public ComprobanteFiscal.DomicilioInfo DomicilioEntrega { get; set; }
        public string OrdenCompra { get; set; }
        public DateTime FechaOrdenCompra { get; set; }
        public string NombreLugarEntrega { get; set; }
        public string NumeroProveedor { get; set; }
        public string NumRemision { get; set; }
        public DateTime FechaRemision { get; set; }
        public DateTime FechaEntrega { get; set; }
        public string AddendaEmail { get; set; }


        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the nested issuer, receiver, taxes, relations, stamp and an empty payment list
        /// so the XML writers can use them without null checks. Sets Version to 3.3 and empties the
        /// string properties whose Trim() checks would otherwise fail on null. TipoCambio starts at
        /// 1. ImpuestosLocales, Nomina and Addenda stay null, so those parts are off until a caller
        /// assigns them.
        /// </summary>
        public ComprobanteFiscalInfo()
			: base()
		{
			this.Emisor = new ComprobanteFiscal.EmisorInfo();
			this.Receptor = new ComprobanteFiscal.ReceptorInfo();
			this.Impuestos = new ComprobanteFiscal.ImpuestosInfo();
			this.ComprobantesRelacionados = new ComprobanteFiscal.ComprobantesRelacionadosInfo();
			this.TimbreFiscal = new ComprobanteFiscal.TimbreFiscalInfo();
            this.Pago = new List<ComprobanteFiscal.PagoInfo>();
            this.Version = 3.3m;
			this.Serie = string.Empty;
			this.Sello = string.Empty;
			this.FormaPago = string.Empty;
			this.TipoCambio = 1;
			this.CadenaOriginal = string.Empty;
			this.CadenaOriginalTimbre = string.Empty;
			this.NumeroCertificado = string.Empty;

			this.Confirmacion = string.Empty;
			this.Certificado = string.Empty;
			this.CondicionesPago = string.Empty;
			this.MetodoPago = string.Empty;
			this.LugarExpedicion = string.Empty;
			this.FechaDocumento = new DateTime(1900, 1, 1);
			this.IdDocumento = string.Empty;

			this.GLNBuyer = string.Empty;
			this.GLNStore = string.Empty;

			this.GLNSeller = string.Empty;
			this.SellerID = string.Empty;
			this.Referencia = string.Empty;
			this.Observaciones = string.Empty;
			this.AcuseCancelacion = string.Empty;
			this.FechaCancelacion = new DateTimeOffset(new DateTime(1900, 1, 1));

			this.Archivo = new Kernel.Business.FileInfo("xml", "accounting-cfd");
			this.Divisa = new DivisaInfo();
			this.Contribuyente = new ContribuyenteInfo();
			this.ErrorTimbrado = string.Empty;
            // The base class's IdSucursal is set to 0 for every new instance.
            base.IdSucursal = 0;
            

        }
		#endregion
	}
}
