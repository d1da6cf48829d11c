/*
 * Reads the payroll complement of an XML tax receipt into a NominaInfo object.
 * CargarComplementoNomina finds the Nomina element and copies its header, issuer and recipient
 * attributes. It then calls the perception, deduction, disability and other-payment loaders in
 * that order, and each one fills its own collection on the same NominaInfo. Every lookup goes
 * through the XmlNamespaceManager given to the constructor, which adds the nomina12 prefix here;
 * the XPath expressions also use the cfd prefix, so the manager must already map it before any
 * Cargar method runs. Parse failures become a BusinessException, and values assigned before the
 * failure stay on the NominaInfo.
 */
using System;
using System.Xml;
using Miratix.Kernel.Business;
using Nomina = Miratix.Business.Contabilidad.Nomina;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// The loader methods are public and can be called on their own, but they depend on the
    /// prefixes already being registered on the shared namespace manager.
    /// </summary>
    class Nomina_1_2 : NominaConverter
    {
        public Nomina_1_2(XmlNamespaceManager nsManager) : base (nsManager)
        {
            nsManager.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
        }

        /// <summary>
        /// When the document has no nomina12:Nomina complement, nothing is read and nomina is left
        /// untouched; otherwise nomina is filled in place.
        /// </summary>
        public override void CargarComplementoNomina(Miratix.Business.Contabilidad.Nomina.NominaInfo nomina, XmlDocument xmlComprobante)
        {
            #region Complemento Nomina

            XmlElement xNomina = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/nomina12:Nomina", NamespaceManager);
            if (xNomina != null)
            {
                try
                {
                    // Required header attributes are read without a HasAttribute check.
                    // GetAttribute returns an empty string for a missing attribute, so a missing
                    // string field becomes empty, while a missing date or number makes the parse
                    // throw and ends in the BusinessException below.
                    nomina.Version = xNomina.GetAttribute("Version");
                    nomina.TipoNomina = xNomina.GetAttribute("TipoNomina");
                    nomina.FechaPago = DateTime.Parse(xNomina.GetAttribute("FechaPago"));
                    nomina.FechaInicialPago = DateTime.Parse(xNomina.GetAttribute("FechaInicialPago"));
                    nomina.FechaFinalPago = DateTime.Parse(xNomina.GetAttribute("FechaFinalPago"));
                    // decimal.Parse follows the current culture: "15.000" gives 15 where the dot
                    // is the decimal separator, but 15000 where the dot groups thousands.
                    nomina.NumDiasPagados = decimal.Parse(xNomina.GetAttribute("NumDiasPagados"));

                    #region Emisor
                    // The path is absolute, so the query does not depend on xNomina; Emisor is
                    // expected to exist, because a null element fails at HasAttribute and is
                    // reported through the catch.
                    XmlElement xEmisor = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/nomina12:Nomina/nomina12:Emisor", NamespaceManager);
                    // Optional attributes are copied only when present, so otherwise the matching
                    // properties keep whatever values they already had.
                    if (xEmisor.HasAttribute("RFC")) nomina.Emisor.RFC = xEmisor.GetAttribute("RFC");
                    if (xEmisor.HasAttribute("Nombre")) nomina.Emisor.Nombre = xEmisor.GetAttribute("Nombre");
                    if (xEmisor.HasAttribute("Curp")) nomina.Emisor.Curp = xEmisor.GetAttribute("Curp");
                    if (xEmisor.HasAttribute("RegistroPatronal")) nomina.Emisor.RegistroPatronal = xEmisor.GetAttribute("RegistroPatronal");
           
                    if (xEmisor.HasAttribute("RfcPatronOrigen"))
                        nomina.Emisor.RfcPatronOrigen = xEmisor.GetAttribute("RfcPatronOrigen");

                    #endregion

                    #region Receptor
                    XmlElement xReceptor = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/nomina12:Nomina/nomina12:Receptor", NamespaceManager);
                    if (xReceptor.HasAttribute("Curp")) nomina.Receptor.Curp = xReceptor.GetAttribute("Curp");
                    if (xReceptor.HasAttribute("NumSeguridadSocial")) nomina.Receptor.NumSeguridadSocial = xReceptor.GetAttribute("NumSeguridadSocial");
                    if (xReceptor.HasAttribute("FechaInicioRelLaboral")) nomina.Receptor.FechaInicioRelLaboral = DateTime.Parse(xReceptor.GetAttribute("FechaInicioRelLaboral"));
                    if (xReceptor.HasAttribute("Antigüedad")) nomina.Receptor.Antiguedad = xReceptor.GetAttribute("Antigüedad");
                    if (xReceptor.HasAttribute("RiesgoPuesto")) nomina.Receptor.RiesgoPuesto = xReceptor.GetAttribute("RiesgoPuesto");
                    // Convert.ToDecimal on the attribute text also uses the current culture, and
                    // an empty value throws.
                    if (xReceptor.HasAttribute("SalarioBaseCotApor")) nomina.Receptor.SalarioBaseCotApor = Convert.ToDecimal(xReceptor.GetAttribute("SalarioBaseCotApor"));
                    if (xReceptor.HasAttribute("SalarioDiarioIntegrado")) nomina.Receptor.SalarioDiarioIntegrado = Convert.ToDecimal(xReceptor.GetAttribute("SalarioDiarioIntegrado"));

                    // TipoContrato, TipoRegimen, NumEmpleado, PeriodicidadPago and ClaveEntFed are
                    // assigned unconditionally, so a missing one overwrites the property with an
                    // empty string.
                    nomina.Receptor.TipoContrato = xReceptor.GetAttribute("TipoContrato");
                    // Sindicalizado always ends up set: when the attribute is absent it becomes
                    // "No" rather than an empty string.
                    if (xReceptor.HasAttribute("Sindicalizado"))
                        nomina.Receptor.Sindicalizado = xReceptor.GetAttribute("Sindicalizado");
                    else
                        nomina.Receptor.Sindicalizado = "No";            

                    if (xReceptor.HasAttribute("TipoJornada")) nomina.Receptor.TipoJornada = xReceptor.GetAttribute("TipoJornada");
                    nomina.Receptor.TipoRegimen = xReceptor.GetAttribute("TipoRegimen");
                    nomina.Receptor.NumEmpleado = xReceptor.GetAttribute("NumEmpleado");

                    nomina.Receptor.PeriodicidadPago = xReceptor.GetAttribute("PeriodicidadPago");
                    nomina.Receptor.ClaveEntFed = xReceptor.GetAttribute("ClaveEntFed");

                    // Each child is cast to XmlElement, so every child of Receptor must be an
                    // element. Name is the qualified name as written in the document, so the match
                    // works only when the document itself uses the nomina12 prefix.
                    foreach (XmlElement xNode in xReceptor.ChildNodes)
                    {
                        if (xNode.Name == "nomina12:SubContratacion")
                        {
                            Nomina.SubContratacionInfo subContratacion = new Nomina.SubContratacionInfo();
                            subContratacion.RfcLabora = xNode.GetAttribute("RfcLabora");
                            subContratacion.PorcentajeTiempo = Convert.ToDecimal(xNode.GetAttribute("PorcentajeTiempo"));

                            // The collection is created on the first SubContratacion only, so it
                            // stays null when there are none; entries are appended, never
                            // replaced.
                            if(nomina.Receptor.SubContratacion == null)
                                nomina.Receptor.SubContratacion = new Nomina.SubContratacionInfoCollection();

                            nomina.Receptor.SubContratacion.SubContrataciones.Add(subContratacion);
                        }
                    }
                    #endregion

                    // The loaders run in this fixed order on the same NominaInfo, and a failure in
                    // one stops the ones after it.
                    CargarPercepciones(nomina, xNomina);
                    CargarDeducciones(nomina, xNomina);
                    CargarIncapacidades(nomina, xNomina);
                    CargarOtrosPagos(nomina, xNomina);

                }
                catch (Exception exc)
                {
                    // This catch wraps every failure in the block, including a BusinessException
                    // already thrown by a loader, which then stays reachable as InnerException.
                    throw new BusinessException("Error al cargar el timbre fiscal del comprobante.", exc);
                }
            }

            #endregion
        }

        /// <summary>
        /// xNomina is only the context of an absolute XPath, so the search always starts at the
        /// document root; without a Percepciones element, nomina.Percepciones is left as it was.
        /// </summary>
        public void CargarPercepciones(Nomina.NominaInfo nomina, XmlElement xNomina)
        {
            try
            {
                XmlElement xPercepciones = (XmlElement)xNomina.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/nomina12:Nomina/nomina12:Percepciones", NamespaceManager);
                if (xPercepciones != null)
                {
                    // Each child is sorted by qualified name. SeparacionIndemnizacion fills a
                    // single object, JubilacionPensionRetiro is skipped, and any other element is
                    // read as a perception.
                    foreach (XmlElement xPercepcion in xPercepciones.ChildNodes)
                    {
                        if (xPercepcion.Name == "nomina12:SeparacionIndemnizacion")
                        {
                            // A new object replaces any earlier one, so with several
                            // SeparacionIndemnizacion elements only the last one is kept.
                            nomina.SeparacionIndemnizacion = new Nomina.SeparacionIndemnizacionInfo();
                            nomina.SeparacionIndemnizacion.TotalPagado = Convert.ToDecimal(xPercepcion.GetAttribute("TotalPagado"));
                            // The attribute name contains ñ and must match the document exactly;
                            // Convert.ToInt32 rejects a fractional text such as "2.5".
                            nomina.SeparacionIndemnizacion.NumAniosServicio = Convert.ToInt32(xPercepcion.GetAttribute("NumAñosServicio"));
                            nomina.SeparacionIndemnizacion.UltimoSueldoMensOrd = Convert.ToDecimal(xPercepcion.GetAttribute("UltimoSueldoMensOrd"));
                            nomina.SeparacionIndemnizacion.IngresoAcumulable = Convert.ToDecimal(xPercepcion.GetAttribute("IngresoAcumulable"));
                            nomina.SeparacionIndemnizacion.IngresoNoAcumulable = Convert.ToDecimal(xPercepcion.GetAttribute("IngresoNoAcumulable"));
                        }
                        else if (xPercepcion.Name != "nomina12:JubilacionPensionRetiro")
                        {
                            Nomina.PercepcionInfo percepcion = new Nomina.PercepcionInfo();
                            percepcion.TipoPercepcion = xPercepcion.GetAttribute("TipoPercepcion");
                            percepcion.Clave = xPercepcion.GetAttribute("Clave");
                            percepcion.Concepto = xPercepcion.GetAttribute("Concepto");
                            // Both amounts are required, and an empty or missing value makes
                            // decimal.Parse throw before the perception is added.
                            percepcion.ImporteGravado = decimal.Parse(xPercepcion.GetAttribute("ImporteGravado"));
                            percepcion.ImporteExento = decimal.Parse(xPercepcion.GetAttribute("ImporteExento"));

                            // The collection is created lazily, so Percepciones stays null when
                            // the only children are skipped or separation elements.
                            if (nomina.Percepciones == null)
                                nomina.Percepciones = new Nomina.PercepcionCollection();

                            nomina.Percepciones.Percepciones.Add(percepcion);

                            // HorasExtra children are read only for code "019". The perception is
                            // already in the collection, so hours added to it below show up there
                            // through the same reference.
                            if (percepcion.TipoPercepcion == "019")
                            {
                                foreach (XmlElement xPago in xPercepcion.ChildNodes)
                                {
                                    if (xPago.Name == "nomina12:HorasExtra")
                                    {
                                        Nomina.HorasExtraInfo pago = new Nomina.HorasExtraInfo();
                                        // Dias and HorasExtra are parsed as integers, so "2" works
                                        // but "2.0" throws.
                                        pago.Dias = int.Parse(xPago.GetAttribute("Dias"));
                                        pago.TipoHoras = xPago.GetAttribute("TipoHoras");
                                        pago.HorasExtra = int.Parse(xPago.GetAttribute("HorasExtra"));
                                        pago.ImportePagado = decimal.Parse(xPago.GetAttribute("ImportePagado"));
                                        percepcion.HorasExtras.HorasExtra.Add(pago);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al cargar la información de percepciones.", exc);
            }
        }

        public void CargarDeducciones(Nomina.NominaInfo nomina, XmlElement xNomina)
        {
            try
            {
                // The same absolute path rule applies: the search starts at the document root, and
                // a missing Deducciones element leaves nomina.Deducciones unchanged.
                XmlElement xDeducciones = (XmlElement)xNomina.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/nomina12:Nomina/nomina12:Deducciones", NamespaceManager);
                if (xDeducciones != null)
                {
                    // Every child element is treated as a deduction, with no check on its name.
                    foreach (XmlElement xDeduccion in xDeducciones.ChildNodes)
                    {
                        Nomina.DeduccionInfo deduccion = new Nomina.DeduccionInfo();
                        deduccion.TipoDeduccion = xDeduccion.GetAttribute("TipoDeduccion");
                        deduccion.Clave = xDeduccion.GetAttribute("Clave");
                        deduccion.Concepto = xDeduccion.GetAttribute("Concepto");
                        // Importe is required; an empty value makes decimal.Parse throw, and the
                        // whole method then fails.
                        deduccion.Importe = decimal.Parse(xDeduccion.GetAttribute("Importe"));

                        if (nomina.Deducciones == null)
                            nomina.Deducciones = new Nomina.DeduccionCollection();

                        nomina.Deducciones.Deducciones.Add(deduccion);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al cargar la información de las deducciones.", exc);
            }
        }

        public void CargarOtrosPagos(Nomina.NominaInfo nomina, XmlElement xNomina)
        {
            try
            {
                // A missing OtrosPagos element leaves nomina.OtrosPagos unchanged.
                XmlElement xOtrosPagos = (XmlElement)xNomina.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/nomina12:Nomina/nomina12:OtrosPagos", NamespaceManager);
                if (xOtrosPagos != null)
                {
                    foreach (XmlElement xOtroPago in xOtrosPagos.ChildNodes)
                    {
                        Nomina.OtroPagoInfo otroPago = new Nomina.OtroPagoInfo();
                        otroPago.TipoOtroPago = xOtroPago.GetAttribute("TipoOtroPago");
                        otroPago.Clave = xOtroPago.GetAttribute("Clave");
                        otroPago.Concepto = xOtroPago.GetAttribute("Concepto");
                        otroPago.Importe = decimal.Parse(xOtroPago.GetAttribute("Importe"));

                        // Only codes "002" and "004" read a nested element. For "002" the
                        // SubsidioAlEmpleo child must exist, because a null xSubsidio fails at
                        // GetAttribute and is reported through the catch.
                        if (otroPago.TipoOtroPago == "002")
                        {
                            // This XPath is relative, so it looks only at the direct children of
                            // the current OtroPago.
                            XmlElement xSubsidio = (XmlElement)xOtroPago.SelectSingleNode("nomina12:SubsidioAlEmpleo", NamespaceManager);
                            if (otroPago.SubsidioAlEmpleo == null)
                                otroPago.SubsidioAlEmpleo = new Nomina.SubsidioAlEmpleoInfo();

                            otroPago.SubsidioAlEmpleo.SubsidioCausado = decimal.Parse(xSubsidio.GetAttribute("SubsidioCausado"));
                        }
                        else if (otroPago.TipoOtroPago == "004")
                        {
                            // For "004" the CompensacionSaldosAFavor child must exist, and all
                            // three of its attributes are required.
                            XmlElement xCompensacion = (XmlElement)xOtroPago.SelectSingleNode("nomina12:CompensacionSaldosAFavor", NamespaceManager);
                            if (otroPago.CompensacionSaldosAFavor == null)
                                otroPago.CompensacionSaldosAFavor = new Nomina.CompensacionSaldosAFavorInfo();

                            otroPago.CompensacionSaldosAFavor.SaldoAFavor = decimal.Parse(xCompensacion.GetAttribute("SaldoAFavor"));
                            // The attribute name Año contains ñ and is parsed as a whole number.
                            otroPago.CompensacionSaldosAFavor.Anio = int.Parse(xCompensacion.GetAttribute("Año"));
                            otroPago.CompensacionSaldosAFavor.RemanenteSalFav = decimal.Parse(xCompensacion.GetAttribute("RemanenteSalFav"));
                        }

                        // The payment is added only after its nested data is filled, so a failure
                        // for "002" or "004" keeps it out of the collection.
                        if (nomina.OtrosPagos == null)
                            nomina.OtrosPagos = new Nomina.OtroPagoCollection();

                        nomina.OtrosPagos.OtrosPagos.Add(otroPago);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al cargar la información de las otros pagos.", exc);
            }
        }

        public void CargarIncapacidades(Nomina.NominaInfo nomina, XmlElement xNomina)
        {
            try
            {
                // A missing Incapacidades element leaves nomina.Incapacidades unchanged; each
                // child element becomes one disability.
                XmlElement xIncapacidades = (XmlElement)xNomina.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/nomina12:Nomina/nomina12:Incapacidades", NamespaceManager);
                if (xIncapacidades != null)
                {
                    foreach (XmlElement xIncapacidad in xIncapacidades.ChildNodes)
                    {
                        Nomina.IncapacidadInfo incapacidad = new Nomina.IncapacidadInfo();
                        // DiasIncapacidad is parsed as a decimal, so a fractional day count such
                        // as "1.5" is accepted.
                        incapacidad.DiasIncapacidad = decimal.Parse(xIncapacidad.GetAttribute("DiasIncapacidad"));
                        incapacidad.TipoIncapacidad = xIncapacidad.GetAttribute("TipoIncapacidad").ToString();

                        // ImporteMonetario is optional; when it is absent, the property keeps its
                        // prior value.
                        if (xIncapacidad.HasAttribute("ImporteMonetario"))
                            incapacidad.ImporteMonetario = Convert.ToDecimal(xIncapacidad.GetAttribute("ImporteMonetario").ToString());

                        if (nomina.Incapacidades == null)
                            nomina.Incapacidades = new Nomina.IncapacidadCollection();

                        nomina.Incapacidades.Incapacidades.Add(incapacidad);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al cargar la información de las incapacidades.", exc);
            }
        }
    }
}
