/*
 * Payment entry points beyond the generic DocumentFacade. They cover a DataTable lookup of
 * payables for one beneficiary, the cheque text for a list of payments, and generation of a cheque
 * print batch. Each validates the session, opens its own connection and closes it in finally. Only
 * the batch generation uses a transaction.
 */
namespace Miratix.Business.Tesoreria
{
    using Miratix.Data;
    using Miratix.Kernel.Business;
    using Miratix.Kernel.Printing;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public class PagoFacade : DocumentFacade<PagoInfo, PagoDetail, PagoService>
    {

        public PagoFacade()
            : base(new PagoService())
        { }

        public DataTable LoadCxPbyIdBeneficiario(Guid sessionID, DateTime fechaIni, DateTime fechaFin, int idBeneficiario, string fechaFiltro, int idDivisa, int idSucursal)
        {
            this.ValidateSession(sessionID);

            DataTable dt = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                var facade = new PagoService(sessionID, this.Connection);
                // All filters pass to the service unchanged. The result stays null if the query
                // fails and HandlException does not throw.
                dt = facade.LiadCxPbyIdBeneficiario(fechaIni, fechaFin, idBeneficiario, fechaFiltro, idDivisa, idSucursal);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return dt;
        }

        public List<String> toCheques(Guid sessionID, List<string> idPagos)
        {
            this.ValidateSession(sessionID);

            string cheque = "";
            List<string> cheques = new List<string>();
            try
            {
                this.Connection = DataServices.OpenConnection();

                // Each payment id is sent alone in a one-element list, giving one text per id in
                // input order. After a failure partway, the texts built so far are what the caller
                // receives if HandlException does not throw.
                foreach (var pago in idPagos)
                {
                    List<string> Pagos = new List<string>();
                    Pagos.Add(pago);

                    // A service is created per payment on the shared connection, without a
                    // transaction.
                    var service = new PagoService(sessionID, this.Connection);
                    cheque = service.TextoCheques(Pagos);
                    cheques.Add(cheque);
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return cheques;
        }

        public LoteImpresionInfo LoteChequesGenerar(Guid sessionID, List<string> IdPagos)
        {
            this.ValidateSession(sessionID);

            LoteImpresionInfo lote = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {

                    // The whole batch is generated in one transaction: committed on success,
                    // rolled back on any error.
                    this.Transaction = this.Connection.BeginTransaction();

                    var service = new PagoService(sessionID, this.Connection, this.Transaction);
                    lote = service.LoteChequesGenerar(IdPagos);

                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Errors here are rolled back and handled, so the outer catch only sees
                    // failures from opening the connection, from the rollback or from
                    // HandlException itself.
                    this.Transaction.Rollback();
                    this.HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            // Null if generation failed and the error was handled without throwing.
            return lote;
        }
    }
}
