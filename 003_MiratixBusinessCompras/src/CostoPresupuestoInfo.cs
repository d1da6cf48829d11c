/*
 * Models a budget cost document. CostoPresupuestoInfo holds department, budget, beneficiary,
 * currency and reference data over a list of CostoPresupuestoDetail lines. Each line charges an
 * amount to a budget category and to an article or service, and can be tied to a payable.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using Miratix.Kernel.Business;

namespace Miratix.Business.Compras
{
    public class CostoPresupuestoDetail : DocumentDetail
    {
        public int IdCategoriaPresupuestal { get; set; }
        public int IdArticulo { get; set; }
        public int IdServicio { get; set; }
        public decimal Importe { get; set; }

        public string IdCuentaPorPagar { get; set; }
        public DateTime FechaCuentaPorPagar { get; set; }

        public decimal MontoDisponible { get; set; }
        public string NombreCategoriaPresupuestal { get; set; }
        public string NombreServicio { get; set; }

        public CostoPresupuestoDetail()
        {
            IdCuentaPorPagar = string.Empty;
            // Unset dates start at 1900-01-01 rather than DateTime.MinValue, and the payable id
            // starts empty.
            FechaCuentaPorPagar = new DateTime(1900, 1, 1, 0, 0, 0);
        }
    }

    [JsonObject]
    public class CostoPresupuestoInfo : DocumentInfo<CostoPresupuestoDetail>
    {
        public int IdDepartamento { get; set; }
        public string IdPresupuesto { get; set; }
        public string TipoBeneficiario { get; set; }
        public int IdBeneficiario { get; set; }

        public decimal ImporteTotal
        {
            // ImporteTotal is recomputed on each read from the lines not marked "DELETED"; for
            // example, lines of 100 and 50 plus a deleted line of 30 give 150.
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Importe); }
        }

        public int IdDivisa { get; set; }
        public decimal TipoCambio { get; set; }

        public string IdDocumentoRef { get; set; }
        public DateTime FechaDocumentoRef { get; set; }

        public string Observaciones { get; set; }

        public CostoPresupuestoInfo()
        {
            IdDocumentoRef = string.Empty;
            Observaciones = string.Empty;
            TipoBeneficiario = string.Empty;
            FechaDocumentoRef = new DateTime(1900, 1, 1, 0, 0, 0);
        }
    }
}
