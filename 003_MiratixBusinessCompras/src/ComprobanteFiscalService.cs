/*
 * Checks and stores incoming fiscal receipts (CFDI XML) for purchasing, building on the accounting
 * ComprobanteFiscalService that parses and persists the base receipt. Validar parses the XML and
 * runs its checks in order: emitter against the EFO list, UUID not already stored, and, unless
 * configuration turns it off, receiver RFC and the SAT lookup. Any failure is turned into a result
 * flag and a message instead of being thrown. Save parses the XML again, finds or creates the
 * supplier from the emitter RFC, and stores the accounting receipt first. It then stores this
 * purchasing record, which points at it, and activates it. Helpers wrap their errors in
 * BusinessException, and ExtractMessage flattens those chains into one readable message.
 */
using System;
using System.Data;
using System.Text;

using Miratix.Kernel;
using Miratix.Kernel.Business;

using Miratix.Data;

namespace Miratix.Business.Compras
{
    public class ComprobanteFiscalService : Miratix.Kernel.Business.DocumentService<ComprobanteFiscalInfo, Miratix.Business.Contabilidad.ComprobanteFiscalDetail>
    {
        public CFDValidationResult Validar(int idEmpresa, string xml)
        {
            CFDValidationResult result = new CFDValidationResult();

            try
            {
                // The ValidarCFD setting only controls the receiver and SAT checks. A missing
                // value, or one bool.TryParse cannot read, leaves them on.
                string validarCFD = Miratix.Kernel.Server.Configuration.GetValue("Configuracion/Compras/Comprobantes", "ValidarCFD");
                bool validar;
                if (!bool.TryParse(validarCFD, out validar))
                {
                    validar = true;
                }

                Miratix.Business.Contabilidad.ComprobanteFiscalService svc = new Miratix.Business.Contabilidad.ComprobanteFiscalService(SessionID, Connection, Transaction);

                // The XML is parsed into the result's own receipt, so the caller gets back the
                // parsed data even when validation fails.
                svc.Parse(xml, result.Comprobante.ComprobanteBase);

                //Verificamos que el emisor no este en la lista de EFO's

                ValidaEFO(result.Comprobante.ComprobanteBase.Emisor.RFC, idEmpresa);

                //Verificamos que no se exista en la base de datos
                ValidarExistencia(idEmpresa, result.Comprobante);
                //Validamos que soy el receptor
                if (validar)
                {
                    ValidarReceptor(idEmpresa, result.Comprobante);
                    //Validamos que este en el SAT
                    ValidarSAT(result.Comprobante);
                }
                // Reached only when no check has thrown.
                result.Valid = true;
            }
            catch (Exception ex)
            {
                // The message is built from the BusinessException chain. If the chain holds no
                // BusinessException, for example a parse error of another type, the full
                // ex.ToString() text is used instead.
                result.Valid = false;
                StringBuilder sb = new StringBuilder();
                ExtractMessage(ex, sb);
                string msg = sb.ToString();
                if (msg != string.Empty)
                    result.ValidationMessage = msg;
                else
                    result.ValidationMessage = ex.ToString();
            }
            return result;
        }


        protected string GetQrString(Miratix.Business.Contabilidad.ComprobanteFiscalInfo comprobante)
        {
            if(comprobante.TimbreFiscal.UUID != string.Empty)
            {
                StringBuilder sb = new StringBuilder();
                // The query carries the UUID, both RFCs, the total and the last 8 characters of
                // the seal. With no UUID the method returns null instead of a query string.
                sb.Append("?id=" + comprobante.TimbreFiscal.UUID);
                // An ampersand inside an RFC is written as "&amp;" so it is not read as a
                // parameter separator.
                sb.Append("&re=" + comprobante.Emisor.RFC.Replace("&", "&amp;"));
                sb.Append("&rr=" + comprobante.Receptor.RFC.Replace("&", "&amp;"));
                // The total is padded to 17 integer digits and 6 decimals, e.g. 1234.5 becomes
                // "00000000000001234.500000".
                sb.Append("&tt=" + (comprobante.TotalOriginal).ToString("00000000000000000.000000"));
                // A seal shorter than 8 characters makes Substring throw
                // ArgumentOutOfRangeException. The extracted characters are URI-escaped because a
                // seal can contain characters such as '+', '/' and '='.
                sb.Append("&fe=" +  Uri.EscapeDataString(comprobante.Sello.Substring(comprobante.Sello.Length - 8, 8))); 
                return sb.ToString();
            }
            else
                return null;
        }

        private void ValidarSAT(ComprobanteFiscalInfo comprobante)
        {
            // The try also catches the "not found" exception thrown inside it. Callers therefore
            // always see "Validación del SAT fallida." as the outer message, with the specific
            // cause as its inner exception.
            try
            {
                Miratix.Business.Contabilidad.ComprobanteFiscalService svc = new Miratix.Business.Contabilidad.ComprobanteFiscalService(SessionID, Connection, Transaction);
                string v = GetQrString(comprobante.ComprobanteBase);
                bool valid =svc.ValidarSAT(v);
                if (!valid)
                {
                    throw new BusinessException("El comprobante no fue encontrado en la base de datos del SAT ó el comprobante ya está cancelado.");
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Validación del SAT fallida.", ex);
            }
        }

        private bool ValidarReceptor(int idEmpresa, ComprobanteFiscalInfo comprobante)
        {
            try
            {
                Miratix.Business.Contabilidad.EmpresaService svcEmp = new Miratix.Business.Contabilidad.EmpresaService(SessionID, Connection, Transaction);
                // The company is read from the cache by id. Only the company RFC is trimmed, and
                // both sides are compared in upper case.
                Miratix.Business.Contabilidad.EmpresaInfo emp = svcEmp.GetDetailFromCache(idEmpresa);
                if (comprobante.ComprobanteBase.Receptor.RFC.ToUpper() == emp.Contribuyente.RFC.Trim().ToUpper()) return true;

                // A mismatch is reported by throwing; the method never returns false.
                throw new BusinessException("El RFC del comprobante fiscal es incorrecto: " + comprobante.ComprobanteBase.Receptor.RFC);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al validar el receptor del comprobante fiscal.", ex);
            }
        }

        private void ValidarExistencia(int idEmpresa, ComprobanteFiscalInfo comprobante)
        {
            try
            {
                Miratix.Business.Contabilidad.ComprobanteFiscalService svc = new Miratix.Business.Contabilidad.ComprobanteFiscalService(SessionID, Connection, Transaction);
                // A receipt with a blank UUID skips the lookup and passes this check.
                if (comprobante.ComprobanteBase.TimbreFiscal.UUID.Trim() != string.Empty && svc.ExistsUUID(comprobante.ComprobanteBase.TimbreFiscal.UUID))
                {
                    throw new BusinessException("El comprobante fiscal ya existe en el almacén digital de CFDI.");
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al validar la existencia del comprobante fiscal.", ex);
            }
        }

        private void ExtractMessage(Exception ex, StringBuilder sb)
        {
            // Walks the inner-exception chain recursively, appending only BusinessException
            // messages, each followed by " => ". For example, a SAT "not found" error yields
            // "Validación del SAT fallida. => El comprobante no fue encontrado... => ". Exceptions
            // of other types add no text, but their inner exceptions are still visited.
            if (ex is BusinessException)
            {
                sb.Append(ex.Message);
                sb.Append(" => ");
            }

            if (ex.InnerException != null) ExtractMessage(ex.InnerException, sb);
        }

        private void ValidaEFO(string RFC, int idEmpresa)
        {
            FunctionSQL fx = new FunctionSQL("Accounting", "fxContribuyenteEFO", Connection, Transaction);
            fx.Parameters.Add("@RFC", DbType.String).Value = RFC;
            fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
            // Any count above zero from fxContribuyenteEFO for this RFC and company rejects the
            // receipt. The scalar is cast straight to int.
            if ((int)fx.GetScalar() > 0)
            {
                throw new BusinessException("El RFC esta en la lista de EFO´s");
            }
        }

        private ProveedorInfo CrearProveedor(int idEmpresa, int idSucursal, int idProveedor, ComprobanteFiscalInfo comprobante)
        {
            try
            {
                ProveedorService svc = new ProveedorService(SessionID, Connection, Transaction);
                //Verificamos que el proveedor exista
                ProveedorInfo prov = new ProveedorInfo();
                // With an explicit supplier id, that supplier is loaded and its RFC must match the
                // emitter RFC regardless of case.
                if (idProveedor > 0)
                {
                    svc.GetDetail(idProveedor, prov, false);
                    if (prov.Contribuyente.RFC.ToUpper() != comprobante.ComprobanteBase.Emisor.RFC.ToUpper())
                        throw new BusinessException("El RFC del emisor del CFD no corresponde al proveedor especificado.");
                }
                else
                {
                    // Without an id, an existing supplier with the emitter RFC in this company is
                    // reused. Otherwise a new one is created that uses the RFC as its code and
                    // falls back to the RFC when the emitter name is empty.
                    if (svc.ExistsByRFC(idEmpresa, comprobante.ComprobanteBase.Emisor.RFC))
                    {
                        prov = svc.GetDetail(idEmpresa, comprobante.ComprobanteBase.Emisor.RFC);
                    }
                    else
                    {
                        prov.Code = comprobante.ComprobanteBase.Emisor.RFC;
                        prov.Nombre = comprobante.ComprobanteBase.Emisor.Nombre;
                        if (prov.Nombre == string.Empty) prov.Nombre = prov.Code;
                        prov.Contribuyente.RFC = comprobante.ComprobanteBase.Emisor.RFC;
                        prov.Contribuyente.RazonSocial = comprobante.ComprobanteBase.Emisor.Nombre;
                        if (prov.Contribuyente.RazonSocial == string.Empty) prov.Contribuyente.RazonSocial = prov.Contribuyente.RFC;
                        // Both addresses get IdPoblacion 0 because the receipt provides no
                        // location for them.
                        prov.Contribuyente.Domicilio.IdPoblacion = 0;
                        prov.Domicilio.IdPoblacion = 0;
                        prov.IdCompany = idEmpresa;
                        prov.IdBranch = idSucursal;
                        prov = svc.Update(prov);
                    }
                }
                return prov;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear la referencia del proveedor del comprobante", ex);
            }
        }

        public ComprobanteFiscalInfo Save(int idProveedor, int idEmpresa, int idSucursal, string xml)
        {
            ComprobanteFiscalInfo comprobante = new ComprobanteFiscalInfo();
            try
            {
                Miratix.Business.Contabilidad.ComprobanteFiscalService svc = new Miratix.Business.Contabilidad.ComprobanteFiscalService(SessionID, Connection, Transaction);
                // The branch is set on both this record and the base receipt, and the company on
                // the base receipt, before anything is stored.
                svc.Parse(xml, comprobante.ComprobanteBase);
                comprobante.IdSucursal = idSucursal;
                comprobante.ComprobanteBase.IdSucursal = comprobante.IdSucursal;
                comprobante.ComprobanteBase.IdEmpresa = idEmpresa;
                comprobante.Proveedor = CrearProveedor(idEmpresa, idSucursal, idProveedor, comprobante);
                // The base receipt is tied to the supplier's taxpayer identity.
                comprobante.ComprobanteBase.IdContribuyente = comprobante.Proveedor.Contribuyente.Identity;
                // The accounting receipt is saved before this record, because Update sends
                // ComprobanteBase.Identity as @IdComprobanteFiscal.
                Miratix.Business.Contabilidad.ComprobanteFiscalInfo cfd = svc.Update(comprobante.ComprobanteBase);
                comprobante = Update(comprobante);
                // Activation comes last, once both records exist. Any failure along the way is
                // rethrown inside a single "Error al guardar" exception.
                Activate(comprobante.Identity);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el comprobante fiscal.", ex);
            }
            return comprobante;
        }

        public ComprobanteFiscalInfo Load(string UUID)
        {
            return null;
        }

        public DataTable LoadListByProveedor(int idEmpresa, int idProveedor, DateTimeOffset fechaInicial, DateTimeOffset fechaFinal)
        {
            try
            {
                // Fetches the supplier's receipts for one company within the given date range. The
                // supplier id is repeated in the error message if the call fails.
                FunctionSQL fx = new FunctionSQL("Purchasing", "fxComprobantesProveedor", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                fx.Parameters.Add("@IdProveedor", DbType.Int32).Value = idProveedor;
                fx.Parameters.Add("@FechaIni", DbType.DateTimeOffset).Value = fechaInicial;
                fx.Parameters.Add("@FechaFin", DbType.DateTimeOffset).Value = fechaFinal;
                DataTable result = fx.GetTable();
                return result;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de comprobantes del proveedor: " + idProveedor.ToString(), ex);
            }
        }

        public void MarcarDocumentoRelacionado(string IdComprobante, string IdDocumentoRel)
        {
            // Records the related document id against the receipt; the procedure receives it as
            // @IdDocumentoRef.
            StoredProcedure spMarcaRelacion = new StoredProcedure("Purchasing", "ComprobanteDocumentoRelSet", Connection, Transaction);
            spMarcaRelacion.Parameters.Add("@IdComprobante", DbType.String).Value = IdComprobante;
            spMarcaRelacion.Parameters.Add("@IdDocumentoRef", DbType.String).Value = IdDocumentoRel;
            spMarcaRelacion.Execute();
        }

        /// <summary>
        /// Each shorter constructor forwards here, passing a null transaction, then a null
        /// connection, and finally an empty session id.
        /// </summary>
        public ComprobanteFiscalService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction) : base("Purchasing", "Comprobantes", "", "PURCHASING_COMPROBANTE", "IdComprobante", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public ComprobanteFiscalService(Guid sessionID, System.Data.IDbConnection connection) : this(sessionID, connection, null) { }
        public ComprobanteFiscalService(Guid sessionID) : this(sessionID, null) { }
        internal ComprobanteFiscalService() : this(Guid.Empty) { }

        public override ComprobanteFiscalInfo Create()
        {
            ComprobanteFiscalInfo comprobanteFiscal = new ComprobanteFiscalInfo();

            return comprobanteFiscal;
        }

        public override ComprobanteFiscalInfo GetDetail(string documentId)
        {
            ComprobanteFiscalInfo comprobanteFiscal = base.GetDetail(documentId);
            comprobanteFiscal.IdRecepcionTit = DocInfo["IdRecepcionTit"].ToString();
            // FechaRecepcion is assigned only when the column is not DBNull; otherwise the value
            // from the new object is kept.
            if (DocInfo["FechaRecepcion"] != System.DBNull.Value)
                comprobanteFiscal.FechaRecepcion = (DateTime)DocInfo["FechaRecepcion"];
            string idcomprobante = DocInfo["IdComprobanteFiscal"].ToString();
            // The base receipt is loaded through the accounting service by IdComprobanteFiscal,
            // and the supplier is loaded into the existing Proveedor object.
            Miratix.Business.Contabilidad.ComprobanteFiscalService svcCFD = new Miratix.Business.Contabilidad.ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
            comprobanteFiscal.ComprobanteBase =  svcCFD.GetDetail(idcomprobante);
            int id = (int)DocInfo["IdProveedor"];
            ProveedorService svcProv = new ProveedorService(this.SessionID, this.Connection, this.Transaction);
            svcProv.GetDetail(id, comprobanteFiscal.Proveedor, false);
            return comprobanteFiscal;
        }

        public override ComprobanteFiscalInfo Update(ComprobanteFiscalInfo comprobanteFiscal)
        {
            // The totals are sent as separate parameters, appended to SPUpdate before base.Update
            // runs it.
            SPUpdate.Parameters.Add("@IdComprobanteFiscal", DbType.String).Value = comprobanteFiscal.ComprobanteBase.Identity;
            SPUpdate.Parameters.Add("@FechaComprobanteFiscal", DbType.DateTime).Value = comprobanteFiscal.FechaSys;
            SPUpdate.Parameters.Add("@IdProveedor", DbType.Int32).Value = comprobanteFiscal.Proveedor.Identity;
            SPUpdate.Parameters.Add("@IdEmpresa", DbType.Int32).Value = comprobanteFiscal.ComprobanteBase.IdEmpresa;
            SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = comprobanteFiscal.SubTotal;
            SPUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = comprobanteFiscal.Descuentos;
            SPUpdate.Parameters.Add("@ImpTrasladados", DbType.Decimal).Value = comprobanteFiscal.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpRetenidos", DbType.Decimal).Value = comprobanteFiscal.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = comprobanteFiscal.Total;
            return base.Update(comprobanteFiscal);
        }

        public override Miratix.Business.Contabilidad.ComprobanteFiscalDetail CreateDetail()
        {
            // Each detail is built with a new DivisaInfo, since the detail constructor requires
            // one.
            Miratix.Business.Contabilidad.DivisaInfo divisa = new Miratix.Business.Contabilidad.DivisaInfo();
            Miratix.Business.Contabilidad.ComprobanteFiscalDetail det = new Miratix.Business.Contabilidad.ComprobanteFiscalDetail(divisa);
            return det;
        }

        protected override void UpdateDetail(ComprobanteFiscalInfo document, Miratix.Business.Contabilidad.ComprobanteFiscalDetail docDetail)
        {
            // Runs Purchasing.UPD without passing any value from the document or the detail.
            StoredProcedure spUpDet = new StoredProcedure("Purchasing", "UPD", Connection, Transaction);
            spUpDet.Execute();
        }

        protected override void ApplyActivity(ComprobanteFiscalInfo document, DocumentTypeInfo docType, Activity activity, System.Collections.Generic.Dictionary<string, object> options)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        protected override void CancelActivity(ComprobanteFiscalInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

    }
}
