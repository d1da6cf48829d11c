/*
 * Holds local withheld and transferred taxes and writes them into an implocal XML element. Both
 * totals are summed from the lists on every read. CreateImpuestosLocalesXML sets version and total
 * attributes on the caller's element, then appends one child per traslado followed by one per
 * retención.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Miratix.Business.Contabilidad
{
    public class ImpuestosLocalesInfo 
    {
        public String Version { get; internal set; }
        /// <summary>
        /// Summed on each read, so it always matches the current list. Setting Retenciones to null
        /// makes this getter throw.
        /// </summary>
        public decimal TotalRetenciones
        {
            get
            {
                decimal suma = this.Retenciones.Sum(retencion => retencion.Importe);
                return suma;
            }
        }
        public decimal TotalTraslados 
        {
            get
            {
                decimal suma = this.Traslados.Sum(traslado => traslado.Importe);
                return suma;
            }
        }

        public List<RetencionLocal> Retenciones { get; set; }
        public List<TrasladoLocal> Traslados { get; set; }

        public ImpuestosLocalesInfo()
        {
            Version = "1.0";
            Retenciones = new List<RetencionLocal>();
            Traslados = new List<TrasladoLocal>();
        }

        /// <summary>
        /// impuestosLocales must belong to xmlDoc, because children created by xmlDoc are appended
        /// to it. Totals and amounts use divisa.Format, while rates use a fixed two-decimal
        /// invariant format.
        /// </summary>
        public void CreateImpuestosLocalesXML(XmlDocument xmlDoc, XmlElement impuestosLocales,DivisaInfo divisa, String ns)
        {
            impuestosLocales.SetAttribute("version", this.Version);
            impuestosLocales.SetAttribute("TotaldeRetenciones", divisa.Format(this.TotalRetenciones));
            impuestosLocales.SetAttribute("TotaldeTraslados", divisa.Format(this.TotalTraslados));

            foreach (TrasladoLocal traslado in Traslados)
            {
                XmlElement nodoTraslado = xmlDoc.CreateElement("implocal:" + "TrasladosLocales", ns);
                nodoTraslado.SetAttribute("ImpLocTrasladado", traslado.Impuesto);
                // Tasa is stored as a fraction and written as a percentage: 0.03 becomes "3.00",
                // and 0.005 becomes "0.50".
                decimal tasa =  traslado.Tasa * 100;
                nodoTraslado.SetAttribute("TasadeTraslado", tasa.ToString("#0.00", CultureInfo.InvariantCulture));
                nodoTraslado.SetAttribute("Importe", divisa.Format(traslado.Importe));
                impuestosLocales.AppendChild(nodoTraslado);
            }

            // Retention nodes are appended after all transfer nodes, so the children come out
            // grouped by kind.
            foreach (RetencionLocal retencion in Retenciones)
            {
                XmlElement nodoTraslado = xmlDoc.CreateElement("implocal:" + "RetencionesLocales", ns);
                nodoTraslado.SetAttribute("ImpLocRetenido", retencion.Impuesto);
                decimal tasa = retencion.Tasa * 100;
                nodoTraslado.SetAttribute("TasadeRetencion", tasa.ToString("#0.00", CultureInfo.InvariantCulture));
                nodoTraslado.SetAttribute("Importe", divisa.Format(retencion.Importe));
                impuestosLocales.AppendChild(nodoTraslado);
            }


        }

        public class RetencionLocal 
        {
            public Int32 IdImpuesto { get; set; }
            public string Impuesto { get; set; }
            public decimal Tasa { get; set; }
            public decimal Importe { get; set; }
        }

        public class TrasladoLocal
        {
            public Int32 IdImpuesto { get; set; }
            public string Impuesto { get; set; }
            public decimal Tasa { get; set; }
            public decimal Importe { get; set; }
        }
    }
}
