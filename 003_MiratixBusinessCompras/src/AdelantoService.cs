/*
 * Turns a purchase-order advance (Adelanto) into a payable and undoes it again, on top of the
 * generic document service. When a document activity tagged "CXP" is applied, GenerarCXP loads the
 * linked order and copies each line with a positive quantity into a new CuentaPorPagarInfo, scaled
 * by the advance percentage. It then saves, charges, reloads and activates that payable and
 * records the link through the AdelantoAsignacion procedure. Cancelling the same activity reverses
 * the charge, deactivates the payable and clears the link. Every nested service gets this
 * service's session, connection and transaction, so all steps run in one unit of work.
 */
using System;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Business.Tesoreria;
using System.Collections.Generic;

namespace Miratix.Business.Compras
{
    public class AdelantoService : Miratix.Kernel.Business.DocumentService <AdelantoInfo, AdelantoDetail>
    {
        public void GenerarCXP(AdelantoInfo Adelanto)
        {
            // The linked order supplies the payable's beneficiary, currency, exchange rate and
            // line concepts, and it must not already carry an advance id.
            OrdenService svc = new OrdenService(this.SessionID, this.Connection, this.Transaction);
            OrdenInfo o = svc.GetDetail(Adelanto.IdOrden);
            if ((o.IdAnticipo.Trim() != null) && (o.IdAnticipo.Trim() != String.Empty)) throw new Miratix.Kernel.Business.BusinessException("La orden relacionada ya tiene un adelanto generado[" + o.IdAnticipo + "]");

            CuentaPorPagarService cpgSvc = new CuentaPorPagarService(this.SessionID, this.Connection, this.Transaction);
            CuentaPorPagarInfo CXP = new CuentaPorPagarInfo();

            CXP.IdBeneficiario = o.Proveedor.Beneficiario.Identity;
            CXP.IdOrigen = 0;

            // The operation type comes from configuration. A missing, empty or "0" value aborts
            // before anything is written, and any other value must parse as an int or int.Parse
            // throws FormatException.
            string Value = Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Tesoreria/OperacionTipo", "Adelanto");
            if ((Value != null) && (Value != "") && (Value!="0"))
                CXP.IdOperacionTipo = int.Parse(Value);
            else
                throw new Miratix.Kernel.Business.BusinessException("No se ha establecido en la configuración del sistema el parametro [Configuracion/Tesoreria/OperacionTipo],[Adelanto]");

            CXP.Vencimiento = DateTime.Today;
            // The advance's id and date become the payable's source document, and ReferenciaAlf
            // holds the order id.
            CXP.IdDocumentoRef = Adelanto.Identity;
            CXP.FechaDocumentoRef = Adelanto.FechaSys;
            CXP.ReferenciaAlf = o.Identity;

            CXP.IdDivisa = o.IdDivisa;
            CXP.TipoCambio = o.TipoCambio;

            o.Details.FindAll(d => d.Cantidad > 0).ForEach(item =>
            {
                CuentaPorPagarDetail det = new CuentaPorPagarDetail();

                // Lines with IdArticulo above zero are treated as article lines and all others as
                // service lines. A line whose runtime type does not match its cast throws
                // InvalidCastException.
                if (item.IdArticulo > 0)
                {
                    OrdenDetailArticulo _det = (OrdenDetailArticulo)item;
                    det.CodigoConcepto = _det.Articulo.Code;
                    det.DescripcionConcepto = _det.Articulo.Nombre;
                }
                else
                {
                    OrdenDetailServicio _det = (OrdenDetailServicio)item;
                    det.CodigoConcepto = _det.Servicio.Code;
                    det.DescripcionConcepto = _det.Servicio.Nombre;
                }

                // Quantity is scaled by the advance percentage while unit cost, taxes and
                // discounts are copied as they are. For example, 10 units at Porcentaje 30 become
                // 10 * (30 / 100) = 3 units.
                det.Cantidad = item.Cantidad * (Adelanto.Porcentaje / 100);
                det.CostoUnitario = item.CostoUnitario;
                det.Impuestos = item.Impuestos;
                det.Descuentos = item.Descuentos;
                det.IdFlujo = 0;
                det.SetAdded();
                CXP.Details.Add(det);
            });

            // If no order line has a positive quantity, nothing is saved and the advance stays
            // unlinked.
            if (CXP.Details.Count > 0)
            {
                // The payable is saved first so it has an identity. Its charge is then posted, the
                // stored record is reloaded, and only after that is it activated by id.
                CXP = cpgSvc.Update(CXP);
                cpgSvc.CargoEstadoCuenta(CXP);
                CXP = cpgSvc.GetDetail(CXP.Identity);
                cpgSvc.Activate(CXP.Identity);

                // Links the advance to the new payable. CancelarCXP calls the same procedure with
                // an empty id to remove the link.
                StoredProcedure spAsignacion = new StoredProcedure("Purchasing", "AdelantoAsignacion", Connection, Transaction);
                spAsignacion.Parameters.Add("@IdAdelanto", DbType.String).Value = Adelanto.Identity;
                spAsignacion.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = CXP.Identity;
                spAsignacion.Execute();

            }
        }

        public void CancelarCXP(AdelantoInfo Adelanto)
        {
            // An advance with no linked payable is left untouched.
            if (Adelanto.IdCuentaPorPagar != String.Empty)
            {
                CuentaPorPagarService cpSvc = new CuentaPorPagarService(this.SessionID, this.Connection, this.Transaction);
                CuentaPorPagarInfo cp = cpSvc.GetDetail(Adelanto.IdCuentaPorPagar);
                // A Total that differs from Saldo means some amount has already been applied, so
                // cancellation is refused before any change is made.
                if (cp.Total != cp.Saldo) throw new Miratix.Kernel.Business.BusinessException("No es posible cancelar una Cuenta por pagar que ya tiene movimientos realizados");
                cpSvc.CancelarCargoEstadoCuenta(cp);
                cpSvc.Deactivate(cp.Identity);

                StoredProcedure spAsignacion = new StoredProcedure("Purchasing", "AdelantoAsignacion", Connection, Transaction);
                spAsignacion.Parameters.Add("@IdAdelanto", DbType.String).Value = Adelanto.Identity;
                spAsignacion.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = "";
                spAsignacion.Execute();

            }
        }

        /// <summary>
        /// Each shorter constructor forwards here, passing a null transaction, then a null
        /// connection, and finally an empty session id.
        /// </summary>
        public AdelantoService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction) : base("Purchasing", "Adelantos", "", "PURCHASING_ADELAN", "IdAdelanto", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public AdelantoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public AdelantoService(Guid sessionID) : this(sessionID, null) { }
        internal AdelantoService() : this(Guid.Empty) { }

        public override AdelantoInfo Create()
        {
            AdelantoInfo a = new AdelantoInfo();
            return a;
        }

        public override AdelantoInfo GetDetail(string documentId)
        {
            // The extra columns are read from DocInfo after base.GetDetail has loaded the
            // document. Each one is cast directly, so the stored column must hold a value of that
            // exact type.
            AdelantoInfo adelanto = base.GetDetail(documentId);
            adelanto.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            adelanto.IdOrden = DocInfo["IdOrden"].ToString();
            adelanto.FechaOrden = (DateTime)DocInfo["FechaOrden"];
            adelanto.Porcentaje = (decimal)DocInfo["Porcentaje"];
            adelanto.IdCuentaPorPagar = DocInfo["IdCuentaPorPagar"].ToString();
            adelanto.FechaCuentaPorPagar = (DateTime)DocInfo["FechaCuentaPorPagar"];
            return adelanto;
        }

        public override AdelantoInfo Update(AdelantoInfo adelanto)
        {
            // The header parameters are appended to SPUpdate before base.Update runs it.
            // IdCuentaPorPagar is not sent here because it is set through AdelantoAsignacion.
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = adelanto.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdOrden", DbType.String).Value = adelanto.IdOrden;
            SPUpdate.Parameters.Add("@Porcentaje", DbType.Decimal).Value = adelanto.Porcentaje;
            return base.Update(adelanto);
        }

        public override AdelantoDetail CreateDetail()
        {
            AdelantoDetail det = new AdelantoDetail();
            return det;
        }

        protected override void UpdateDetail(AdelantoInfo document, AdelantoDetail docDetail)
        {
            // Runs Purchasing.UPD without passing any value from the document or the detail.
            StoredProcedure spUpDet = new StoredProcedure("Purchasing", "UPD", Connection, Transaction);
            spUpDet.Execute();
        }

        protected  override void ApplyActivity(AdelantoInfo document, DocumentTypeInfo docType, Activity activity, System.Collections.Generic.Dictionary<string, object> options)
        {
            // Only activities tagged "CXP" create the payable; any other tag does nothing here.
            if (activity.Tag == "CXP")
            {
                GenerarCXP(document);
            }
        }

        /// <summary>
        /// Mirrors ApplyActivity: cancelling a "CXP" activity reverses what GenerarCXP created, and
        /// other tags are ignored.
        /// </summary>
        protected override void CancelActivity(AdelantoInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "CXP")
            {
                CancelarCXP(document);
            }
        }

    }
}
