/*
 * Reads and saves budget cost documents with their detail rows, and charges or reverses their
 * amounts against a budget. The base DocumentService, set up by the constructor with a schema,
 * header table, detail table and key column, runs the document lifecycle. The overrides here map
 * the extra header columns when reading and saving, and save each detail row through UpdateDetail.
 * Applying an activity tagged "APPLY" charges every detail Importe to its budget category, and
 * cancelling it charges the negated amounts. Every helper service is built with this service's
 * session, connection and transaction.
 */
using System;
using System.Collections.Generic;
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
using Miratix.Business.Tesoreria;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System.Data;

namespace Miratix.Business.Compras
{
    public class CostoPresupuestoService : Miratix.Kernel.Business.DocumentService<CostoPresupuestoInfo, CostoPresupuestoDetail>
    {
        /// <summary>
        /// Builds the starting detail lines for a budget by calling the database function
        /// fxCostosPresupuestosDetNew and mapping each returned row to a detail object. A result
        /// with no rows gives an empty list. Any failure is rethrown as a BusinessException with
        /// the original exception as its inner exception.
        /// </summary>
        public List<CostoPresupuestoDetail> DetailNew(string idPresupuesto)
        {
            List<CostoPresupuestoDetail> details = new List<CostoPresupuestoDetail>();

            try
            {
                FunctionSQL function = new FunctionSQL("Purchasing", "fxCostosPresupuestosDetNew", Connection, Transaction);
                function.Parameters.Add("@IdPresupuesto", DbType.String).Value = idPresupuesto;

                DataTable dtDetail = new DataTable();
                function.Fill(dtDetail);

                details = DataTableUtils.ToList<CostoPresupuestoDetail>(dtDetail);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar nuevo detalle del Costo presupuestal.", ex);
            }

            return details;
        }

        /// <summary>
        /// Afecta el presupuesto correspondiente al costo presupuestal
        /// </summary>
        public void AfectarPresupuesto(CostoPresupuestoInfo costoPresupuestal)
        {
            DepartamentoInfo departamento = new DepartamentoInfo();
            DepartamentoService departamentoservice = new DepartamentoService(SessionID, Connection, Transaction);
            // The department is read through the department service's cache, using the document's
            // IdDepartamento.
            departamento = departamentoservice.GetDetailFromCache(costoPresupuestal.IdDepartamento);
            // A department whose TipoPresupuesto is "N" leaves the budget untouched, and any other
            // value charges every line.
            if (departamento.TipoPresupuesto != "N")
            {
                PresupuestosService presupuestosService = new PresupuestosService(SessionID, Connection, Transaction);
                foreach (CostoPresupuestoDetail detail in costoPresupuestal.Details)
                {
                    // Each detail line is a separate Utilizar call with the document Identity as
                    // reference. For example, lines of 100 and 50 in the same category make two
                    // calls that charge 150 in all.
                    presupuestosService.Utilizar(costoPresupuestal.IdPresupuesto, detail.IdCategoriaPresupuestal, detail.Importe, costoPresupuestal.Identity);
                }
            }
        }
        /// <summary>
        /// Mirrors AfectarPresupuesto with the same department check and loop, and is called when
        /// an "APPLY" activity is cancelled.
        /// </summary>
        public void AfectarPresupuestoCNL(CostoPresupuestoInfo costoPresupuestal)
        {
            DepartamentoInfo departamento = new DepartamentoInfo();
            DepartamentoService departamentoservice = new DepartamentoService(SessionID, Connection, Transaction);
            departamento = departamentoservice.GetDetailFromCache(costoPresupuestal.IdDepartamento);
            if (departamento.TipoPresupuesto != "N")
            {
                PresupuestosService presupuestosService = new PresupuestosService(SessionID, Connection, Transaction);
                foreach (CostoPresupuestoDetail detail in costoPresupuestal.Details)
                {
                    // The negated amount is passed, so a line of 100 sends -100 to the same budget
                    // and category that AfectarPresupuesto charged +100.
                    presupuestosService.Utilizar(costoPresupuestal.IdPresupuesto, detail.IdCategoriaPresupuestal, (-1 * detail.Importe), costoPresupuestal.Identity);
                }
            }
        }

        /// <summary>
        /// Gives the base class the schema, header table, detail table, a document key string and
        /// the identity column. Connection and transaction are set only after base construction.
        /// </summary>
        public CostoPresupuestoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(
                "Purchasing",
                "CostosPresupuestos",
                "CostosPresupuestosDet",
                "PURCHASING_COSTOS_PRESUPUESTOS",
                "IdCostoPresupuesto",
                sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Chains with a null transaction.
        /// </summary>
        public CostoPresupuestoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Chains with a null connection and a null transaction.
        /// </summary>
        public CostoPresupuestoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Chains with Guid.Empty as the session.
        /// </summary>
        internal CostoPresupuestoService()
            : this(Guid.Empty)
        {
        }

        public override CostoPresupuestoInfo Create()
        {
            return new CostoPresupuestoInfo();
        }

        public override CostoPresupuestoInfo GetDetail(string documentId)
        {
            // base.GetDetail fills the common fields and leaves the header row in DocInfo, and the
            // extra columns are copied from that row. A direct cast such as (int) throws
            // InvalidCastException if the column holds DBNull. ToString on DBNull gives an empty
            // string.
            CostoPresupuestoInfo item = base.GetDetail(documentId);
            // FechaAfectacion is read as DateTimeOffset, while FechaDocumentoRef below is read as
            // DateTime, matching the parameter types used in Update.
            item.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            item.IdDepartamento = (int)DocInfo["IdDepartamento"];
            item.IdPresupuesto = DocInfo["IdPresupuesto"].ToString();
            item.TipoBeneficiario = DocInfo["TipoBeneficiario"].ToString();
            item.IdBeneficiario = (int)DocInfo["IdBeneficiario"];
            item.IdDivisa = (int)DocInfo["IdDivisa"];
            item.TipoCambio = (Decimal)DocInfo["TipoCambio"];
            item.IdDocumentoRef = DocInfo["IdDocumentoRef"].ToString();
            item.FechaDocumentoRef = (DateTime)DocInfo["FechaDocumentoRef"];
            item.Observaciones = DocInfo["Observaciones"].ToString();
            return item;
        }

        public override CostoPresupuestoInfo Update(CostoPresupuestoInfo costoPresupuesto)
        {
            // These parameters must be added before base.Update runs, because base.Update executes
            // SPUpdate with them.
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = costoPresupuesto.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdDepartamento", DbType.Int32).Value = costoPresupuesto.IdDepartamento;
            SPUpdate.Parameters.Add("@IdPresupuesto", DbType.String).Value = costoPresupuesto.IdPresupuesto;
            SPUpdate.Parameters.Add("@TipoBeneficiario", DbType.String).Value = costoPresupuesto.TipoBeneficiario;
            SPUpdate.Parameters.Add("@IdBeneficiario", DbType.Int32).Value = costoPresupuesto.IdBeneficiario;
            SPUpdate.Parameters.Add("@ImporteTotal", DbType.Decimal).Value = costoPresupuesto.ImporteTotal;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = costoPresupuesto.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = costoPresupuesto.TipoCambio;
            SPUpdate.Parameters.Add("@IdDocumentoRef", DbType.String).Value = costoPresupuesto.IdDocumentoRef;
            SPUpdate.Parameters.Add("@FechaDocumentoRef", DbType.DateTime).Value = costoPresupuesto.FechaDocumentoRef;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = costoPresupuesto.Observaciones;

            return base.Update(costoPresupuesto);
        }

        public override CostoPresupuestoDetail CreateDetail()
        {
            return new CostoPresupuestoDetail();
        }

        protected override void UpdateDetail(CostoPresupuestoInfo document, CostoPresupuestoDetail docDetail)
        {
            // Each detail row gets its own call to CostosPresupuestosDetUPD within the current
            // transaction.
            StoredProcedure spUpdate = new StoredProcedure("Purchasing", "CostosPresupuestosDetUPD", Connection, Transaction);
            spUpdate.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            spUpdate.Parameters.Add("@IdCostoPresupuesto", DbType.String).Value = document.Identity;
            spUpdate.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            spUpdate.Parameters.Add("@IdCategoriaPresupuestal", DbType.Int32).Value = docDetail.IdCategoriaPresupuestal;
            spUpdate.Parameters.Add("@IdArticulo", DbType.Int32).Value = docDetail.IdArticulo;
            spUpdate.Parameters.Add("@IdServicio", DbType.Int32).Value = docDetail.IdServicio;
            spUpdate.Parameters.Add("@Importe", DbType.Decimal).Value = docDetail.Importe;
            spUpdate.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = docDetail.IdCuentaPorPagar;
            spUpdate.Parameters.Add("@FechaCuentaPorPagar", DbType.DateTime).Value = docDetail.FechaCuentaPorPagar;
            // The linked account payable is stamped with this document's Identity as its reference
            // document before the detail row itself is written.
            CuentaPorPagarService cuentaPorPagarService = new CuentaPorPagarService(SessionID, Connection, Transaction);
            cuentaPorPagarService.SetDocumentoRef(docDetail.IdCuentaPorPagar, document.Identity);
            spUpdate.Execute();
        }

        protected override void ApplyActivity(CostoPresupuestoInfo document, DocumentTypeInfo docType, Activity activity,
        Dictionary<string, object> options)
        {
            // Only the "APPLY" tag affects the budget, and applying any other activity does
            // nothing here.
            switch (activity.Tag)
            {
                case "APPLY":
                    AfectarPresupuesto(document);
                    break;
            }
        }

        protected override void CancelActivity(CostoPresupuestoInfo document, DocumentTypeInfo docType, Activity activity)
        {
            // Cancelling "APPLY" reverses the budget charge through the negated amounts, and other
            // tags are ignored.
            switch (activity.Tag)
            {
                case "APPLY":
                    AfectarPresupuestoCNL(document);
                    break;
            }
        }
    }
}
