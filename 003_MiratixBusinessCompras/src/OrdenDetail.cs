/*
 * Base purchase order line shared by article, service and requisition-backed lines. It holds
 * quantity, unit cost, placement by budget and cost center, discounts and taxes. Importe and
 * CostoNeto are not stored: each is computed from these fields when it is read.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
using Miratix.Business.Tesoreria;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miratix.Business.Compras
{
    public class OrdenDetail : DocumentDetail
    {
        public int      IdArticulo              { get; set; }
        public int      IdServicio              { get; set; }
        public string   IdRequisicion           { get; set; }
        public DateTime FechaRequisicion        { get; set; }
        public decimal  Saldo                   { get; set; }
        public decimal  Cantidad                { get; set; }
        public int      IdUnidadMedida          { get; set; }
        public decimal  CostoUnitario           { get; set; }
        public decimal  CostoNeto
        { 
            get 
            {
                // Unit cost minus the total discount, plus transferred ("T") taxes, minus withheld
                // ("R") taxes; for example, 100 - 10 + 16 - 4 = 102. Tax entries with any other
                // application type are ignored.
                return this.CostoUnitario - this.Descuentos.Total 
                     + this.Impuestos.Where(x => x.TipoAplicacion == "T").Sum(x => x.Importe) 
                     - this.Impuestos.Where(x => x.TipoAplicacion == "R").Sum(x => x.Importe);
            }
        }
        /// <summary>
        /// Gross amount, quantity times unit cost, with no discounts or taxes applied; for example,
        /// 3 units at 50 give 150.
        /// </summary>
        [Measure("Importe")]
        public decimal  Importe                 { get { return this.CostoUnitario * this.Cantidad; } }
        public int      IdDepartamento          { get; set; }
        public string   Departamento            { get; set; }
        public int      IdCentroCosto           { get; set; }
        public string   IdPresupuesto           { get; set; }
        public int      IdCategoriaPresupuestal { get; set; }
        public DescuentosInfo Descuentos        { get; set; }
        public List<ImpuestoDetailInfo> Impuestos { get; set; }

        public OrdenDetail()
        {
            this.IdRequisicion                  = string.Empty;
            this.IdPresupuesto                  = string.Empty;
            // The requisition date defaults to the current local date when the line is
            // constructed.
            this.FechaRequisicion               = DateTime.Today;
            this.Impuestos                      = new List<ImpuestoDetailInfo>();
            this.Descuentos                     = new DescuentosInfo();
        }
    }
}
