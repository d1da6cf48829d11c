/*
 * Line types for a note document. Each NotaDetail ties an amount to a payable account and to a
 * referenced source document, with its own taxes and a split of the amount across budget
 * categories, held as NotaDetailCategoriaPresupuestal entries. Constructors set strings to empty,
 * lists to empty instances and dates to fixed early placeholders, so callers can add items and
 * read fields without null checks.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Compras
{
    public class NotaDetail : DocumentDetail
    {
        public string IdCuentaPorPagar { get; set; }
        public DateTime FechaCuentaPorPagar { get; set; }
        public string IdDocumentoRef { get; set; }
        public DateTime FechaDocumentoRef { get; set; }
        public string OrigenDocumentoRef { get; set; }
        public decimal Saldo { get; set; }
        public decimal Importe { get; set; }
        /// <summary>
        /// The setter is internal, so outside code adds to the list made in the constructor rather
        /// than replacing it.
        /// </summary>
        public List<NotaDetailCategoriaPresupuestal> CategoriasPresupuestales { get; internal set; }
        public List<ImpuestoDetailInfo> Impuestos { get; set; }
        public NotaDetail()
        {
            IdCuentaPorPagar = string.Empty;
            IdDocumentoRef = string.Empty;
            OrigenDocumentoRef = string.Empty;
            CategoriasPresupuestales = new List<NotaDetailCategoriaPresupuestal>();
            // Both dates start at a fixed early placeholder rather than DateTime's default
            // minimum.
            FechaCuentaPorPagar = new DateTime(1900, 1, 1);
            FechaDocumentoRef = new DateTime(1900, 1, 1);
            Impuestos = new List<ImpuestoDetailInfo>();
        }
    }
    public class NotaDetailCategoriaPresupuestal
    {
        public int ID { get; set; }
        public string IdPresupuesto { get; set; }
        public DateTime FechaPresupuesto { get; set; }
        public int IdCategoriaPresupuestal { get; set; }
        public string NombreCategoriaPresupuestal { get; set; }
        public decimal Importe { get; set; }
        public PresupuestosInfo Presupuesto { get; internal set; }
        public NotaDetailCategoriaPresupuestal()
        {
            ID = 0;
            IdPresupuesto = string.Empty;
            FechaPresupuesto = new DateTime(1901, 1, 1);
            IdCategoriaPresupuestal = 0;
            Importe = 0.00M;
            Presupuesto = new PresupuestosInfo();
        }
    }
}
