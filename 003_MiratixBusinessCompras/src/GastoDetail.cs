/*
 * Defines the parts of an expense document. GastoDetail is a budget-category line with its amount
 * and available balance, and it holds the category plus a list of GastoComprobarItem services
 * still to be checked. GastoComprobanteItem is a tracked voucher line with its amounts and a
 * per-tax breakdown. GastoCuentaPorPagar links the expense to a payable and its counter-receipt.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Compras
{
    public class GastoComprobanteItem : TrackableItem
    {
        #region Properties
        public int IdGastoComprobante { get; set; }
        public int IdCategoriaPresupuestal { get; set; }

        /// <summary>
        /// EntityAttribute ties IdArticulo to ArticuloService and ArticuloInfo under a display
        /// label; IdServicio gets the same treatment with the service types.
        /// </summary>
        [EntityAttribute("Artículo de compras", typeof(ArticuloService), typeof(ArticuloInfo))]
        public int IdArticulo { get; set; }

        [EntityAttribute("Servicio de compras", typeof(ServicioService), typeof(ServicioInfo))]
        public int IdServicio { get; set; }

        public decimal SubTotal { get; set; }
        public decimal ImpuestosTrasladados { get; set; }
        public decimal ImpuestosRetenidos { get; set; }
        public decimal Descuentos { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// The constructor starts Impuestos as an empty list, so GastoInfo's tax summary can
        /// flatten every voucher's taxes, unless a caller replaces the list with null.
        /// </summary>
        public List<ImpuestoDetailInfo> Impuestos { get; set; }
        public string ReferenciaAlf { get; set; }
        public long ReferenciaNum { get; set; }
        public string IdComprobante { get; set; }
        public DateTime FechComprobante { get; set; }
        public int IdFlujo { get; set; }
        public string NombreServicio { get; set; }

        #endregion


        public GastoComprobanteItem()
        {
            Impuestos = new List<ImpuestoDetailInfo>();
        }
    }

    public class GastoComprobarItem
    {
        #region ComprobacionItem
        public int IdGastoDet { get; set; }
        public int IdCategoriaPresupuestal { get; set; }
        public string NombreCategoriaPresupuestal { get; set; }
        public string CodigoServicio { get; set; }
        public string NombreServicio { get; set; }
        public int IdServicio { get; set; }
        #endregion
    }

    public class GastoCuentaPorPagar
    {
        public string IdCuentaPorPagar { get; set; }
        public DateTime FechaCuentaPorPagar { get; set; }
        public string IdContrarecibo { get; set; }
        public DateTime FechaContrarecibo { get; set; }
        public string Origen { get; set; }
    }

    public class GastoDetail : DocumentDetail
    {
        public int IdCategoriaPresupuestal { get; set; }
        public decimal Importe { get; set; }
        public decimal MontoDisponible { get; set; }
        public string NombreCategoriaPresupuestal { get; set; }
        /// <summary>
        /// The internal setters mean only this assembly can replace the category and the list; the
        /// constructor fills both, so neither is null on a new instance.
        /// </summary>
        public CategoriasPresupuestalesInfo CategoriaPresupuestal { get; internal set; }
        public List<GastoComprobarItem> ToComprobar { get; internal set; }

        public GastoDetail()
        {
            CategoriaPresupuestal = new CategoriasPresupuestalesInfo();
            ToComprobar = new List<GastoComprobarItem>();
        }
    }
}
