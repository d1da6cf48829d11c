/*
 * Holds one taxpayer record: identity, RFC, business name, address, e-mail, CFDI use, account and
 * a per-voucher-type e-mail list. The constructor creates Domicilio and the list so loading code
 * can write into them directly.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;

namespace Miratix.Business.Contabilidad
{
    public class ContribuyenteInfo : CatalogInfo
    {
        #region Constructors

        public ContribuyenteInfo()
        {
            RFC = String.Empty;
            RazonSocial = String.Empty;
            Domicilio = new DomicilioInfo();
            Correo = String.Empty;
            ComprobantesCorreos = new List<ComprobanteCorreo>();
        }
        #endregion

        #region Properties
        public int IdContribuyenteOrigen { get; set; }

        public String RFC { get; set; }

        public String RazonSocial { get; set; }

        public DomicilioInfo Domicilio { get; set; }

        public String Correo { get; set; }

        public int IdUsoCFDI { get; set; }

        /// <summary>
        /// Only code in this assembly sets the key; ContribuyenteService.GetDetail fills it from
        /// the ClaveUsoCFDI column.
        /// </summary>
        public string ClaveUsoCFDI { get; internal set; }

        public int IdCuenta { get; set; }

        /// <summary>
        /// Joins RFC and RazonSocial with a hyphen, e.g. "ABC" and "Foo" give "ABC-Foo".
        /// </summary>
        public String CodigoNombre
        {
            get
            {
                return RFC + "-" + RazonSocial;
            }
        }

        public List<ComprobanteCorreo> ComprobantesCorreos { get; set; }
        #endregion



    }
}
