/*
 * Holds a full stock article record: name and description, unit of measure and fiscal category
 * both as ids and as loaded objects, stock min, max and reorder point, last, average and standard
 * cost, GTIN, serial, expiry and lot handling flags, valuation method, origin, account id and
 * classification values. Properties with internal setters can be assigned only inside this
 * assembly or, through their [JsonProperty] attribute, by Json.NET deserialization.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miratix.Business.Inventario
{
    public class ArticuloStockInfo : CatalogInfo, IClasificable
    {
        #region Constructors
        public ArticuloStockInfo()
        {
            Nombre = string.Empty;
            Descripcion = string.Empty;
            IdUnidadMedida = 0;
            // The constructor builds both nested objects, UnidadMedida and CategoriaFiscal, so
            // readers of an unloaded record never meet null there; the matching ids still start at
            // 0.
            this.UnidadMedida = new UnidadMedidaInfo();
            IdCategoriaFiscal = 0;
            StockMax = decimal.Zero;
            StockMin = decimal.Zero;
            PuntoReorden = decimal.Zero;
            UltimoCosto = decimal.Zero;
            CostoPromedio = decimal.Zero;
            CostoEstandar = decimal.Zero;
            Orden = 0;
            GTIN = string.Empty;
            ManejaSeries = false;
            ManejaCaducidad = false;
            MetodoValuacion = string.Empty;
            ManejaLotes = false;
            Origen = string.Empty;
            IdCuenta = 0;
            Clasificaciones = new List<ClasificacionValor>();
            CategoriaFiscal = new CategoriaArticulosInfo();
        }
        #endregion

        #region Propiedades
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public int IdUnidadMedida { get; set; }
        [JsonProperty]
        public int IdCategoriaFiscal { get; set; }
        [JsonProperty]
        public UnidadMedidaInfo UnidadMedida { get; internal set;}

        // Atributos para el control de niveles de stock
        public decimal StockMax { get; set; }
        public decimal StockMin { get; set; }
        public decimal PuntoReorden { get; set; }

        /// <summary>
        /// The three costs are read-only to outside callers; [JsonProperty] is what lets Json.NET
        /// fill them from JSON despite the internal setter.
        /// </summary>
        [JsonProperty]
        public decimal UltimoCosto { get; internal set; }
         
        [JsonProperty]
        public decimal CostoPromedio { get; internal set; }
        [JsonProperty]
        public decimal CostoEstandar { get; internal set; }

        public int Orden { get; set; }

        //Atributos para  las definicion del articulo
        public string GTIN { get; set; }
        public bool ManejaSeries { get; set; }
        public bool ManejaCaducidad { get; set; }
        public string MetodoValuacion { get; set; }
        public bool ManejaLotes { get; set; }
        public string Origen { get; set; }

        public int IdCuenta { get; set; }
        //Clasificadores
        public List<ClasificacionValor> Clasificaciones { get; set; }
        
        [JsonProperty]
        public CategoriaArticulosInfo CategoriaFiscal { get; internal set; }
        #endregion
    }
}
