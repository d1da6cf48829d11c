/*
 * Defines budget headers and their per-category lines. Each line derives its budget from its three
 * item lists and its available amount from that budget.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miratix.Business.Compras
{
    public class PresupuestosDetail : DocumentDetail
    {
        
        public Int32 IdCategoriaPresupuestal { get; set; }
        
        /// <summary>
        /// Adds MontoPresupuesto from the non-deleted entries of all three lists. An empty list
        /// adds nothing, and a list set to null would throw.
        /// </summary>
        public Decimal MontoPresupuesto { 
            get {
                decimal ocMontoPresupuesto = 0;
                if (Conceptos.Count > 0)
                    ocMontoPresupuesto += Conceptos.Where(d => d.State != "DELETED").Sum(d => d.MontoPresupuesto);
                if (Articulos.Count > 0)
                    ocMontoPresupuesto += Articulos.Where(d => d.State != "DELETED").Sum(d => d.MontoPresupuesto);
                if (Servicios.Count > 0)
                    ocMontoPresupuesto += Servicios.Where(d => d.State != "DELETED").Sum(d => d.MontoPresupuesto);
                return ocMontoPresupuesto;
            } 
        }
        
        public Decimal MontoUtilizado { get; set; } 
        public Decimal MontoApartado { get; set; }
        /// <summary>
        /// Can go negative. For example, 1000 − 300 used − 200 reserved = 500.
        /// </summary>
        public Decimal MontoDisponible { get { return this.MontoPresupuesto - this.MontoUtilizado - this.MontoApartado; } }
        
        public List<CategoriaDetail> Articulos { get; set; }
        
        public List<CategoriaDetail> Servicios { get; set; }
        
        public List<CategoriaDetail> Conceptos { get; set; }

        /// <summary>
        /// Creates the lists so MontoPresupuesto can read them on a fresh instance.
        /// </summary>
        public PresupuestosDetail()
        {
            Articulos = new List<CategoriaDetail>();
            Servicios = new List<CategoriaDetail>();
            Conceptos = new List<CategoriaDetail>();
        }
    }

    /// <summary>
    /// Unlike the line class, the header amounts here are plain settable values and are not derived
    /// from Details.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class PresupuestosInfo : DocumentInfo<PresupuestosDetail>
    {
        
        public String IdPeriodo { get; set; }
        public DateTime FechaPeriodo { get; set; }
        public int IdDepartamento { get; set; }
        public DepartamentoInfo Departamento { get; set; }
        public Decimal MontoPresupuesto { get; set; }
        public Decimal MontoUtilizado { get; set; }
        public Decimal MontoApartado { get; set; }
        public Decimal MontoDisponible { get; set; }
        public String Estatus { get; set; }
        public PresupuestosInfo()
        {
            IdPeriodo = String.Empty;
            Estatus = String.Empty;
            Departamento = new DepartamentoInfo();
        }
    }
}
