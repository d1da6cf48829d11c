/*
 * Describes one acuse: the comprobante it belongs to, its type both as an id and as an object, and
 * the folios it covers.
 */
using System;
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad
{
    public class AcuseInfo
    {
        public int IdAcuse { get; set; }
        public string IdComprobante { get; set; }
        public DateTime FechaSys { get; set; }
        public string Acuse{ get; set; }
        public int IdAcuseTipo { get; set; }
        public AcuseTipoInfo AcuseTipo { get; set; }
        public List<AcuseFolioInfo> AcuseFolios { get; set; }

        public AcuseInfo()
        {
            this.IdComprobante = string.Empty;
            this.Acuse = string.Empty;
            // AcuseFolios starts as an empty list so callers can add folios right away; AcuseTipo
            // is not created here and stays null until assigned.
            AcuseFolios = new List<AcuseFolioInfo>();
        }
    }
}
