/*
 * Reads the fiscal stamp element of an XML tax receipt into a TimbreFiscalInfo, with one converter
 * for each stamp version. The abstract base keeps the XmlNamespaceManager it is given, and each
 * subclass registers the tfd prefix on that same manager before querying. The cfd prefix used in
 * the paths must already be mapped. Both versions do nothing when the stamp element is absent and
 * turn any parse failure into a BusinessException.
 */
using System;
using System.Xml;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public abstract class TimbreConverter
    {
        /// <summary>
        /// This holds a reference to the caller's manager, not a copy, so prefixes added by a
        /// subclass are visible to every other user of that manager.
        /// </summary>
        protected XmlNamespaceManager NamespaceManager;

        public abstract void CargarTimbreFiscal(ComprobanteFiscal.TimbreFiscalInfo timbre, XmlDocument xmlComprobante);

        public TimbreConverter(XmlNamespaceManager nsManager)
        {
            NamespaceManager = nsManager;  
        }
    }

    class TimbreConverter_1_0 : TimbreConverter
    {
        public TimbreConverter_1_0(XmlNamespaceManager nsManager) : base (nsManager)
        {
            nsManager.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
        }

        public override void CargarTimbreFiscal(ComprobanteFiscal.TimbreFiscalInfo timbre, XmlDocument xmlComprobante)
        {
            #region Timbre Fiscal Digital
            XmlElement xTimbreFiscal = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/tfd:TimbreFiscalDigital", NamespaceManager);
            if (xTimbreFiscal != null)
            {
                try
                {
                    // Attribute names are case-sensitive and lower-case in this version. For a 1.1
                    // stamp, which writes Version, GetAttribute("version") returns an empty string
                    // and decimal.Parse throws, so the converter must match the stamp.
                    timbre.Version = decimal.Parse(xTimbreFiscal.GetAttribute("version"));
                    timbre.SelloSAT = xTimbreFiscal.GetAttribute("selloSAT");
                    timbre.NumeroCertificadoSAT = xTimbreFiscal.GetAttribute("noCertificadoSAT");
                    timbre.UUID = xTimbreFiscal.GetAttribute("UUID");
                    timbre.Fecha = DateTime.Parse(xTimbreFiscal.GetAttribute("FechaTimbrado"));
                    timbre.SelloCFD = xTimbreFiscal.GetAttribute("selloCFD");
                }
                catch (Exception exc)
                {
                    throw new BusinessException("Error al cargar el timbre fiscal del comprobante.", exc);
                }
            }

            #endregion
        }
    }

    class TimbreConverter_1_1 : TimbreConverter
    {
        public TimbreConverter_1_1(XmlNamespaceManager nsManager) : base (nsManager)
        {
            nsManager.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
        }

        public override void CargarTimbreFiscal(ComprobanteFiscal.TimbreFiscalInfo timbre, XmlDocument xmlComprobante)
        {
            #region Timbre Fiscal Digital

            XmlElement xTimbreFiscal = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/tfd:TimbreFiscalDigital", NamespaceManager);
            if (xTimbreFiscal != null)
            {
                try
                {
                    // This version uses capitalised names and also reads RfcProvCertif and
                    // Leyenda; with no HasAttribute check, an absent Leyenda becomes an empty
                    // string.
                    timbre.Version = decimal.Parse(xTimbreFiscal.GetAttribute("Version"));
                    timbre.UUID = xTimbreFiscal.GetAttribute("UUID");
                    timbre.Fecha = DateTime.Parse(xTimbreFiscal.GetAttribute("FechaTimbrado"));
                    timbre.RfcProvCertif = xTimbreFiscal.GetAttribute("RfcProvCertif");
                    timbre.Leyenda = xTimbreFiscal.GetAttribute("Leyenda");
                    timbre.SelloCFD = xTimbreFiscal.GetAttribute("SelloCFD");
                    timbre.NumeroCertificadoSAT = xTimbreFiscal.GetAttribute("NoCertificadoSAT");
                    timbre.SelloSAT = xTimbreFiscal.GetAttribute("SelloSAT");
                }
                catch (Exception exc)
                {
                    throw new BusinessException("Error al cargar el timbre fiscal del comprobante.", exc);
                }
            }

            #endregion
        }
    }
}
