/*
 * Manages contrarecibo documents, each a header whose detail lines reference payable accounts.
 * Every database call runs on the service's shared Connection and Transaction. Header fields are
 * read from DocInfo after the base load and added to SPUpdate before the base update. Detail lines
 * are written one by one through their own procedure. Applying an activity tagged APPLY links each
 * referenced payable to the document, and cancelling that activity unlinks them.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Business.Tesoreria
{
    public class ContrareciboService : DocumentService<ContrareciboInfo, ContrareciboDetail>
    {
        #region Methods - Set/UnSet CPP

        /// <summary>
        /// Links the payable of each detail line to this document, in detail order. The first
        /// cancelled payable throws, and links already made for earlier lines remain executed
        /// within the caller's transaction.
        /// </summary>
        public void SetCPP(ContrareciboInfo contrarecibo)
        {
            foreach (ContrareciboDetail d in contrarecibo.Details)
            {
                if (IsActive(d.IdCuentaPorPagarTit))
                {
                    // A new procedure object per detail line, bound to Connection and Transaction,
                    // so every link joins the same transaction.
                    StoredProcedure sp = new StoredProcedure("Treasury", "CuentasPorPagarSetCR", Connection, Transaction);
                    sp.Parameters.Add("@IdContrarecibo", DbType.String).Value = contrarecibo.Identity;
                    sp.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = d.IdCuentaPorPagarTit;
                    sp.Execute();
                }
                else
                {
                    throw new BusinessException("El contrarecibo tiene recepciones canceladas");
                }
            }
        }

        /// <summary>
        /// Reverses SetCPP line by line. It throws at the first payable that has payments, leaving
        /// earlier unlinks already executed in the transaction.
        /// </summary>
        public void UnSetCPP(ContrareciboInfo contrarecibo)
        {
            foreach (ContrareciboDetail d in contrarecibo.Details)
            {
                if (!HasPayments(d.IdCuentaPorPagarTit))
                {
                    StoredProcedure sp = new StoredProcedure("Treasury", "CuentasPorPagarUnSetCR", Connection, Transaction);
                    sp.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = d.IdCuentaPorPagarTit;
                    sp.Execute();
                }
                else
                {
                    throw new BusinessException("El contrarecibo ya tiene pagos hechos");
                }
            }
        }

        /// <summary>
        /// Asks the database function whether the payable has payments. The unboxing cast requires
        /// a non-null boolean scalar; DBNull would throw InvalidCastException.
        /// </summary>
        public bool HasPayments(string idCuentaPorPagarTit)
        {
            FunctionSQL f = new FunctionSQL("Treasury", "fxHasPayments", Connection, Transaction);
            f.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = idCuentaPorPagarTit;

            return (bool)f.GetScalar();
        }

        /// <summary>
        /// Loads the full payable through a CuentaPorPagarService that shares this connection and
        /// transaction. Any status other than CANCELADO counts as active.
        /// </summary>
        public bool IsActive(string idCuentaPorPagarTit)
        {
            var cppSrv = new CuentaPorPagarService(Session.SessionID, Connection, Transaction);
            CuentaPorPagarInfo cpp = new CuentaPorPagarInfo();
            cpp = cppSrv.GetDetail(idCuentaPorPagarTit);

            return (cpp.Status != DocumentStatus.CANCELADO);
        }

        #endregion

        #region Constructors & Dispose

        /// <summary>
        /// Gives the base the schema, header and detail table names, document type key and identity
        /// column. Every other constructor chains into this one.
        /// </summary>
        public ContrareciboService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Treasury", "ContrarecibosTit", "ContrarecibosDet", "TREASURY_CONTRARECIBO", "IdContrareciboTit", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// Chains with a null transaction.
        /// </summary>
        public ContrareciboService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Chains with a null connection.
        /// </summary>
        public ContrareciboService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Internal parameterless form that uses Guid.Empty as the session.
        /// </summary>
        internal ContrareciboService()
            : this(Guid.Empty)
        {
        }

        #endregion

        public override ContrareciboInfo Create()
        {
            return new ContrareciboInfo();
        }

        /// <summary>
        /// The base load fills the common fields, and the extra header columns are then read from
        /// DocInfo. Each direct cast requires its column to be non-null. FechaDocumentoRef is the
        /// only nullable column and keeps its default when the stored value is DBNull.
        /// </summary>
        public override ContrareciboInfo GetDetail(string documentId)
        {
            ContrareciboInfo detail = base.GetDetail(documentId);
            detail.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            detail.IdCaja = (int)DocInfo["IdCaja"];
            detail.IdBeneficiario = (int)DocInfo["IdBeneficiario"];
            detail.IdDivisa = (int)DocInfo["IdDivisa"];
            detail.TipoCambio = (decimal)DocInfo["TipoCambio"];
            detail.Vencimiento = (DateTime)DocInfo["Vencimiento"];
            detail.IdDocumentoRef = DocInfo["IdDocumentoRef"].ToString();
            if (DocInfo["FechaDocumentoRef"] != DBNull.Value) detail.FechaDocumentoRef = (DateTime)DocInfo["FechaDocumentoRef"];
            detail.TipoCambioPago = (decimal)DocInfo["TipoCambioPago"];

            return detail;
        }

        /// <summary>
        /// Adds the header-specific parameters to SPUpdate first and then delegates to base.Update
        /// with the same document, so these values accompany the base's own parameters.
        /// </summary>
        public override ContrareciboInfo Update(ContrareciboInfo contrarecibo)
        {
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = contrarecibo.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdCaja", DbType.Int32).Value = contrarecibo.IdCaja;
            SPUpdate.Parameters.Add("@IdBeneficiario", DbType.Int32).Value = contrarecibo.IdBeneficiario;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = contrarecibo.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = contrarecibo.TipoCambio;
            SPUpdate.Parameters.Add("@Vencimiento", DbType.DateTime).Value = contrarecibo.Vencimiento;
            SPUpdate.Parameters.Add("@IdDocumentoRef", DbType.String).Value = contrarecibo.IdDocumentoRef;
            // A year below 1900 is treated as "no reference date". For example, a default DateTime
            // (year 1) is sent as DBNull, while a date in year 2000 is sent unchanged.
            if (contrarecibo.FechaDocumentoRef.Year < 1900) SPUpdate.Parameters.Add("@FechaDocumentoRef", DbType.DateTime).Value = DBNull.Value;
            else SPUpdate.Parameters.Add("@FechaDocumentoRef", DbType.DateTime).Value = contrarecibo.FechaDocumentoRef;
            SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = contrarecibo.SubTotal;
            SPUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = contrarecibo.Descuentos;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = contrarecibo.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = contrarecibo.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = contrarecibo.Total;
            SPUpdate.Parameters.Add("@TipoCambioPago", DbType.Decimal).Value = contrarecibo.TipoCambioPago;

            return base.Update(contrarecibo);
        }

        public override ContrareciboDetail CreateDetail()
        {
            return new ContrareciboDetail();
        }

        protected override void UpdateDetail(ContrareciboInfo document, ContrareciboDetail docDetail)
        {
            // Called per detail line. The header identity and FechaSys are sent with every line so
            // the procedure can tie it to its header.
            StoredProcedure spUpdate = new StoredProcedure("Treasury", "ContrarecibosDetUPD", Connection, Transaction);
            spUpdate.Parameters.Add("@IdContrareciboTit", DbType.String).Value = document.Identity;
            spUpdate.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            // InputOutput lets the procedure hand back a key, but this method does not read the
            // returned value.
            spUpdate.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            spUpdate.Parameters.Add("@IdCuentaPorPagarTit", DbType.String).Value = docDetail.IdCuentaPorPagarTit;
            spUpdate.Parameters.Add("@FechaCuentaPorPagar", DbType.DateTime).Value = docDetail.FechaCuentaPorPagar;
            spUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = docDetail.SubTotal;
            spUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = docDetail.Descuentos;
            spUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = docDetail.ImpuestosTrasladados;
            spUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = docDetail.ImpuestosRetenidos;
            spUpdate.Parameters.Add("@Total", DbType.Decimal).Value = docDetail.Total;

            spUpdate.Execute();
        }

        protected override void ApplyActivity(ContrareciboInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            // Only activities tagged APPLY affect payables; every other tag is a no-op here.
            if (activity.Tag == "APPLY")
            {
                this.SetCPP(document);
            }
            return;
        }

        protected override void CancelActivity(ContrareciboInfo document, DocumentTypeInfo docType, Activity activity)
        {
            // Mirrors ApplyActivity, so cancelling the APPLY activity undoes exactly the links it
            // made.
            if (activity.Tag == "APPLY")
            {
                this.UnSetCPP(document);
            }
            return;
        }

        /// <summary>
        /// Runs one database check per detail line, passing this document's identity and the
        /// payable. The first payable the function reports as already referenced throws a
        /// BusinessException. Otherwise the method returns true, so validation fails by exception
        /// rather than by returning false.
        /// </summary>
        protected override bool ValidateInfo(ContrareciboInfo info)
        {
            info.Details.ForEach(item =>
            {
                FunctionSQL fn = new FunctionSQL("Treasury", "fxContrareciboCuentaPorPagarExist", Connection, Transaction);
                fn.Parameters.Add("@IdContrareciboTit", DbType.String).Value = info.Identity;
                fn.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = item.IdCuentaPorPagarTit;
                bool exist = (bool)fn.GetScalar();

                if (exist)
                {
                    throw new BusinessException("Existe un contra recibo referenciando el folio " + item.IdCuentaPorPagarTit);
                }
            });

            return true;
        }

    }
}
