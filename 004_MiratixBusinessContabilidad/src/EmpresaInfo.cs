/*
 * Holds a company's accounting settings: chart format and levels, tax regime, current fiscal year
 * and period as Guids, default currency, taxpayer, account, several format and sender IDs, and a
 * parameter list. The constructor leaves none of the strings, nested objects or list null. Strings
 * start empty, year and period start as Guid.Empty, and EmpresaBase, Contribuyente and Parametros
 * start as new instances.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Miratix.Utils;
using Miratix.Kernel;
using Miratix.Kernel.General;

namespace Miratix.Business.Contabilidad
{
    public class EmpresaInfo : CatalogInfo, IParametrizable
    {
        public string FormatoContable { get; set; }
        public int Niveles { get; set; }
        public int IdRegimenFiscal { get; set; }
        public int IdPac { get; set; }
        public Guid EjercicioActual { get; set; }
        public Guid PeriodoActual { get; set; }
        public int IdDivisa { get; set; }
        public int IdContribuyente { get; set; }
        public int IdCuenta { get; set; }
        public int IdFormatoIngreso { get; set; }
        public int IdFormatoEgreso { get; set; }
        public int IdFormatoPago { get; set; }
        public int IdFormatoReciboNomina { get; set; }
        public int IdRemitenteComprobantes { get; set; }
        public string TipoCambio { get; set; }
        /// <summary>
        /// Fully qualified because it shares the name of this class.
        /// </summary>
        public Miratix.Kernel.Security.EmpresaInfo EmpresaBase { get; set; }
        

        public ContribuyenteInfo Contribuyente { get; set; }

        public List<ParametroValor> Parametros { get; set; }
        public EmpresaInfo()
        {
            FormatoContable = string.Empty;
            EjercicioActual = Guid.Empty;
            PeriodoActual= Guid.Empty;
            EmpresaBase = new Miratix.Kernel.Security.EmpresaInfo();
            Contribuyente = new ContribuyenteInfo();
            TipoCambio = string.Empty;

            Parametros = new List<ParametroValor>();
        }


    }
}
