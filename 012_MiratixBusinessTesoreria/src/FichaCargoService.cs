/*
 * Persists FichaCargo documents through the base DocumentService, configured by the arguments of
 * its constructor. It adds the header's extra columns when reading, from DocInfo, and when
 * writing, as SPUpdate parameters, and it rejects no document. Workflow steps are tied to
 * accounting: applying a step posts the document through PolizaService, and going back cancels
 * that posting. Both use the service's current connection and transaction.
 */
namespace Miratix.Business.Tesoreria
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Miratix.Business.Contabilidad;
    using Miratix.Kernel;
    using Miratix.Kernel.Business;
    using static Miratix.Kernel.Server;
    using Miratix.Kernel.Tracing;    

    public class FichaCargoService : DocumentService<FichaCargoInfo, FichaCargoDetail>
    {
        /// <summary>
        /// The constructor chain ends here. The shorter overloads pass null for the transaction and
        /// then the connection, and the internal parameterless one also passes an empty session id.
        /// </summary>
        public FichaCargoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Treasury", "FichasCargo", string.Empty, "TREASURY_FICHACARGO", "IdFichaCargo", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public FichaCargoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public FichaCargoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal FichaCargoService()
            : this(Guid.Empty)
        {
        }

        public override FichaCargoInfo Create()
        {
            FichaCargoInfo ficha = new FichaCargoInfo();
            return ficha;
        }

        #region MÉTODOS DE VALIDACIONES
        # region Detail

        private bool ValidateDetail(FichaCargoInfo entrada)
        {
            return true;

        }
        #endregion
        /// <summary>
        /// Every document passes; no field checks are applied before saving.
        /// </summary>
        protected override bool ValidateInfo(FichaCargoInfo info)
        {
            return true;

        }

        #endregion

        public override FichaCargoInfo GetDetail(string documentId)
        {
            // The base call fills DocInfo, which the lines below read. The direct casts throw if a
            // column holds NULL or a value of another type.
            FichaCargoInfo info = base.GetDetail(documentId);

            info.Origen=DocInfo["Origen"].ToString();
            info.Referencia = DocInfo["Referencia"].ToString();
            info.FechaReferencia = (DateTime) DocInfo["FechaReferencia"];
            info.Monto = (decimal) DocInfo["Monto"];
            info.IdBeneficiario = (int) DocInfo["IdBeneficiario"];
            info.IdConcepto = (int)DocInfo["IdConcepto"];
            return info;
        }

        public override FichaCargoInfo Update(FichaCargoInfo info)
        {
            // The extra header values are added to SPUpdate before base.Update, so they are sent
            // together with the common document fields.
            SPUpdate.Parameters.Add("@Origen", DbType.String).Value = info.Origen;
            SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = info.Referencia;
            SPUpdate.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = info.FechaReferencia;
            SPUpdate.Parameters.Add("@Monto", DbType.Decimal).Value = info.Monto;
            SPUpdate.Parameters.Add("@IdBeneficiario", DbType.Int32).Value = info.IdBeneficiario;
            SPUpdate.Parameters.Add("@IdConcepto", DbType.Int32).Value = info.IdConcepto;

            return base.Update(info);
        }

        /// <summary>
        /// Detail lines carry no data of their own, so nothing is written per line.
        /// </summary>
        protected override void UpdateDetail(FichaCargoInfo document, FichaCargoDetail detail)
        {
            
        }

        public override FichaCargoDetail CreateDetail()
        {
            return new FichaCargoDetail();
        }

        public override FichaCargoDetail CreateDetail(string json)
        {
            return base.CreateDetail(json);
        }

        protected override void ApplyStep(FichaCargoInfo ficha, DocumentTypeInfo docType, int idWokflowStep, string stepTag, Dictionary<string, object> arguments)
        {
            // Posts the accounting entry for this document and step before the base applies the
            // step, inside the same transaction. If the posting throws, the base step is never
            // applied.
            var pService = new PolizaService(this.SessionID, this.Connection, this.Transaction);
            var result = pService.ContabilizarByDocumento(ficha.Identity, idWokflowStep);

            base.ApplyStep(ficha, docType, idWokflowStep, stepTag, arguments);
        }

        protected override void ApplyingPreviousStep(FichaCargoInfo info, DocumentTypeInfo docType, int idWorkflowStep, string stepTag)
        {
            // Cancels the posting of the step the document is currently on, not of idWorkflowStep,
            // before the base moves the document back.
            var pService = new PolizaService(this.SessionID, this.Connection, this.Transaction);
            var result = pService.ContabilizarByDocumentoCancel(info.Identity, info.CurrentStep);
            base.ApplyingPreviousStep(info, docType, idWorkflowStep, stepTag);
        }
    }
}
