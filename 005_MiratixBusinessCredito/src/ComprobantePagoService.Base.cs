/*
 * Sets up the payment-receipt document service on one session, connection and transaction, and
 * links each payment receipt to its fiscal receipt. GetDetail loads the base document and then the
 * fiscal receipt named by IdComprobanteFiscal. Update sends that receipt's identity and date with
 * the save, and UpdateDetail writes each line through the ComprobantesPagoDetUPD procedure. Every
 * helper service made here gets the same connection and transaction, so its work joins the
 * caller's. Cancelling the APPLY activity cancels the fiscal receipt and then deactivates an
 * active payment receipt.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Miratix.Business.Contabilidad;
using Miratix.Business.Contabilidad.ComprobanteFiscal;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Credito
{
    public partial class ComprobantePagoService
    {
		
		public ComprobantePagoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base ("Credit", "ComprobantesPago", "ComprobantesPagoDet", "CREDIT_COMPROBANTEPAGO", "IdComprobantePago", sessionID)
        {
			// Both may be null when built through the shorter constructors; they are passed
			// unchanged to every service and procedure this class creates.
			Connection = connection;
			Transaction = transaction;
		}

		public ComprobantePagoService(Guid sessionID, IDbConnection connection)
			: this (sessionID, connection, null)
		{}

		public ComprobantePagoService(Guid sessionID)
			: this (sessionID, null)
		{}

        /// <summary>
        /// Internal constructor with Guid.Empty as the session and no connection or transaction.
        /// </summary>
        internal ComprobantePagoService()
            : this (Guid.Empty)
        {}

        public override ComprobantePagoInfo Create()
        {
            return new ComprobantePagoInfo();
        }

		public override ComprobantePagoInfo GetDetail(string documentId)
		{
            ComprobantePagoInfo comprobantePagoInfo = base.GetDetail(documentId);
			// Reads the fiscal receipt id and date from DocInfo after the base load, then fetches
			// the full fiscal receipt into ComprobanteBase by that id.
			comprobantePagoInfo.IdComprobanteFiscal = DocInfo["IdComprobanteFiscal"].ToString();
			comprobantePagoInfo.FechaComprobanteFiscal = (DateTime)DocInfo["FechaComprobanteFiscal"];
			ComprobanteFiscalService comprobanteFiscalService = new(SessionID, Connection, Transaction);
			comprobantePagoInfo.ComprobanteBase = comprobanteFiscalService.GetDetail (comprobantePagoInfo.IdComprobanteFiscal);
			return comprobantePagoInfo;
		}

		public override ComprobantePagoInfo Update(ComprobantePagoInfo comprobantePago)
		{
            // The parameters are added to SPUpdate before base.Update runs the save, so
            // ComprobanteBase must already be set; Generar assigns it before calling Update.
            SPUpdate.Parameters.Add("@IdComprobanteFiscal", System.Data.DbType.String).Value = comprobantePago.ComprobanteBase.Identity;
            SPUpdate.Parameters.Add("@FechaComprobanteFiscal", System.Data.DbType.DateTime).Value = comprobantePago.ComprobanteBase.FechaSys;
			return base.Update(comprobantePago);
		}

		public override ComprobantePagoDetail CreateDetail()
        {
            return new ComprobantePagoDetail();
        }

		protected override void UpdateDetail(ComprobantePagoInfo document, ComprobantePagoDetail docDetail)
		{
			// Each line is written by its own procedure call, which repeats the header's Identity
			// and FechaSys.
			StoredProcedure spDocDetailUPD = new StoredProcedure("Credit", "ComprobantesPagoDetUPD", Connection, Transaction);
			spDocDetailUPD.Parameters.Add("@ID", System.Data.DbType.String).Value = docDetail.ID;
			spDocDetailUPD.Parameters.Add("@IdComprobantePago", System.Data.DbType.String).Value = document.Identity;
			spDocDetailUPD.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
			spDocDetailUPD.Parameters.Add("@IdCuentaPorCobrarTit", System.Data.DbType.String).Value = docDetail.IdCuentaPorCobrarTit;
			spDocDetailUPD.Parameters.Add("@FechaCuentaPorCobrar", System.Data.DbType.DateTime).Value = docDetail.FechaCuentaPorCobrar;
			spDocDetailUPD.Parameters.Add("@Importe", System.Data.DbType.Decimal).Value = docDetail.Importe;
			spDocDetailUPD.Parameters.Add("@SaldoIni", System.Data.DbType.Decimal).Value = docDetail.SaldoIni;
			spDocDetailUPD.Parameters.Add("@SaldoFin", System.Data.DbType.Decimal).Value = docDetail.SaldoFin;

			spDocDetailUPD.Execute();

		}

        protected override void ApplyActivity(ComprobantePagoInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        protected override void CancelActivity(ComprobantePagoInfo document, DocumentTypeInfo docType, Activity activity)
        {
            // Only the APPLY tag triggers cancellation; other tags do nothing here.
            if (activity.Tag == "APPLY")
            {
                CancelarComprobantePago(document);
            }
        }

        /// <summary>
        /// Método para cancelar el comprobante de pago.
        /// </summary>
        /// <param name="document">Objecto Comprobante de Pago</param>
        public void CancelarComprobantePago(ComprobantePagoInfo document) {

			// The fiscal receipt is reloaded by IdComprobanteFiscal and cancelled by its Identity
			// with the flag true. The payment receipt is deactivated only while ACTIVO.
			ComprobanteFiscalService comprobanteService = new (SessionID, Connection, Transaction);
			ComprobanteFiscalInfo ComprobanteInfo = comprobanteService.GetDetail (document.IdComprobanteFiscal);
			comprobanteService.Cancelar(ComprobanteInfo.Identity, true);

            //Desactivar el comprobante de pago.
            if (document.Status == DocumentStatus.ACTIVO)
                Deactivate(document.Identity);
        }

    }
}
