/*
 * Defines a note document that links to a cobranza and a base accounting note. Through
 * NotaRelaciones it lists the receivables the note touches, each with its balance before and
 * after. The constructor sets the ids to empty strings and creates the base note and an empty
 * relation list, so neither is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Credito
{
    public class NotaDetail : DocumentDetail
    {
        public NotaDetail()
            : base()
        {

        }
    } 
    public class NotaInfo: DocumentInfo<NotaDetail> 
    {
        public int IdNotaTipo {get;set;}
        public int IdDeudor { get; set; }
        public int IdGrupoDeudor { get; set; }
        public string IdNotaContabilidad { get; set; }
        public DateTime FechaNotaContabilidad { get; set; }
        [Entity("Cobranza", typeof(CobranzaService), typeof(CobranzaInfo))]
        public string IdCobranzaTit {get;set;}
        public DateTime FechaCobranza {get;set;}
        /// <summary>
        /// NotaBase is the NotaInfo of the Contabilidad namespace, not this class of the same name;
        /// JsonProperty lets Json.NET use its internal setter.
        /// </summary>
        [JsonProperty]
        public Business.Contabilidad.NotaInfo NotaBase {get;internal set;}
        [JsonProperty]
        public List<NotaRelaciones> Relaciones { get; set; }
        public NotaInfo() 
            : base()
        {
            IdNotaContabilidad = string.Empty;
            IdCobranzaTit = string.Empty;
            NotaBase = new Business.Contabilidad.NotaInfo();
            Relaciones = new List<NotaRelaciones>();
        }
    }

    public class NotaRelaciones
    {
        public int IdNotaRelacion {get;set;}
        public string IdCuentaPorCobrar {get;set;}
        /// <summary>
        /// The balance fields are plain values set by callers; this class does not derive
        /// SaldoFinal from SaldoInicial and Importe.
        /// </summary>
        public decimal SaldoInicial {get;set;}
        public decimal Importe {get;set;}
        public decimal SaldoFinal {get;set;}
        public string IdCobranzaTit {get;set;}
        [Entity("CuentaPorCobrar", typeof(CuentaPorCobrarService), typeof(CuentaPorCobrarInfo))]
        public string idDocumentoRef {get;set;}
        public DateTime FechaCuentaPorCobrar {get;set;}
        public string Deudor {get;set;}
        public string Serie {get;set;}
        public long FolioFactura {get;set;}
        public DateTime Vencimiento {get;set;}
        public string CondicionesPagoText {get;set;}
        public decimal Saldo {get;set;}
        public NotaRelaciones()
        {
            IdCuentaPorCobrar = string.Empty;
            IdCobranzaTit = string.Empty;
        }
    }
}
