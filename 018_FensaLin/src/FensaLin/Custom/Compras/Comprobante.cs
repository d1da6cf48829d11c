/*
 * Copies a received fiscal voucher into a second database, but only when the voucher's receiver
 * matches one of two RFCs. The host calls the ICustomDocumentActions hooks, and only Updating does
 * any work. It picks the target database from the receiver RFC and skips vouchers whose UUID is
 * empty or already stored there. Otherwise it calls SaveComprobante inside a transaction on that
 * database. SaveComprobante reads the issuer as a supplier from the caller's database, finds or
 * creates the matching supplier row through GetIdProveedor and CrearProveedorDorrivan, then writes
 * a header and one detail row per line item through stored procedures.
 */
using System;
using System.Data;
using System.Xml.Linq;
using System.Linq;
using Miratix.Data;
using Miratix.Business;
using Miratix.Business.Compras;
using Miratix.Business.Ventas;
using Miratix.Business.Inventario;
using Miratix.Business.RH;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Custom;
using Miratix.Kernel.Business;
using Miratix.Translator;
using ComprobanteFiscalInfo = Miratix.Business.Compras.ComprobanteFiscalInfo;

namespace FensaLin.Custom.Compras
{
    /// <summary>
    /// Custom hooks for ComprobanteFiscalInfo documents. The class holds no fields, so each call
    /// works only on its arguments and the connections it opens.
    /// </summary>
    public class Comprobante : ICustomDocumentActions<ComprobanteFiscalInfo, ComprobanteFiscalDetail>
    {
        #region Events

        /// <summary>
        /// The delete and export hooks have empty bodies, so deleting or exporting a voucher leaves
        /// the copied rows in the other database untouched.
        /// </summary>
        public void Deleted(
            Guid sessionID,
            IDbConnection connection,
            string documentId,
            DocumentService<ComprobanteFiscalInfo, ComprobanteFiscalDetail> service
            )
        {
        }

        public void Deleting(
            Guid sessionID,
            IDbConnection connection,
            IDbTransaction transaction,
            string documentId,
            DocumentService<ComprobanteFiscalInfo, ComprobanteFiscalDetail> service
            )
        {
        }

        public void Export(
            Guid sessionID,
            IDbConnection connection,
            IDbTransaction transaction,
            string documentId,
            DocumentService<ComprobanteFiscalInfo, ComprobanteFiscalDetail> service
            )
        {
        }

        /// <summary>
        /// Runs after the update, changes nothing and hands back the same instance it received.
        /// </summary>
        public ComprobanteFiscalInfo Updated(
            Guid sessionID,
            IDbConnection connection,
            ComprobanteFiscalInfo info,
            DocumentService<ComprobanteFiscalInfo, ComprobanteFiscalDetail> service
            )
        {
            return info;
        }

        /// <summary>
        /// Runs with the caller's open transaction before the update completes and always returns
        /// the info it was given, unchanged. Any failure in the sync comes out as a
        /// BusinessException, so an error in the other database stops the caller's update instead
        /// of being ignored.
        /// </summary>
        public ComprobanteFiscalInfo Updating(
             Guid sessionID,
             IDbConnection connection,
             IDbTransaction transaction,
             ComprobanteFiscalInfo info,
             DocumentService<ComprobanteFiscalInfo, ComprobanteFiscalDetail> service
             )
        {            
            try
            {
                string databaseDorrivan = string.Empty;

                // Only two receiver RFCs map to a target database name. For any other receiver the
                // method returns at once, without opening a connection.
                if (info.ComprobanteBase.Receptor.RFC == "EAG811205M74")
                    databaseDorrivan = "DorrivanZalteza";
                else
                    if (info.ComprobanteBase.Receptor.RFC == "RIN021119NA4")
                    databaseDorrivan = "DorrivanRefresquera";
                else
                    return info;

                // The using has no braces, so it covers the if statement that follows. The
                // connection is opened and disposed even when the UUID is empty or already stored.
                // The empty-UUID test runs first, so an empty UUID never reaches the CFDExists
                // query.
                using (IDbConnection cnnDorrivan = DataServices.OpenConnection(databaseDorrivan))
                if (info.ComprobanteBase.TimbreFiscal.UUID != string.Empty && !this.CFDExists(info.ComprobanteBase.TimbreFiscal.UUID, cnnDorrivan))
                {
                    // This transaction is separate from the caller's. It commits here, before the
                    // caller's transaction ends, so a later rollback by the caller does not undo
                    // rows already written in the other database.
                    IDbTransaction transactionDorrivan = cnnDorrivan.BeginTransaction();
                    try
                    {
                        // The caller's connection and transaction are passed along so that the
                        // supplier lookup in SaveComprobante reads inside the same unit of work as
                        // the update being saved.
                        SaveComprobante(info, cnnDorrivan, transactionDorrivan, connection, transaction, sessionID);
                        transactionDorrivan.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rollback undoes the header, the detail rows and any newly created
                        // supplier together. The exception then goes on to the outer catch.
                        transactionDorrivan.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure from opening the connection, the existence check and the
                // save, so callers see one message with the cause as the inner exception.
                throw new BusinessException("Error al sincronizar el comprobante fiscal recibido en la base de datos de Dorrivan.", ex);
            }

            return info;
        }
        #endregion

        #region CFD Dorrivan

        /// <summary>
        /// Returns true when at least one invoice row carries the UUID, so two or more rows also
        /// count as present. It runs without a transaction because it is called before the save
        /// transaction begins.
        /// </summary>
        private bool CFDExists(string uuid, IDbConnection cnnDorrivan)
        {
            try
            {
                SentenceSQL cmdSQL = new SentenceSQL("select COUNT(*) AS Cantidad from Purchasing.Facturas WHERE UUID=@UUID", cnnDorrivan);
                cmdSQL.Parameters.Add("@UUID", DbType.String).Value = uuid;

                // The scalar is unboxed straight to int, so this depends on COUNT(*) coming back
                // as an int.
                return ((int)cmdSQL.GetScalar()) > 0;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al determinar la existencia del uuid en Dorrivan: " + uuid, ex);
            }
        }

        /// <summary>
        /// Inserts a supplier through the ProveedoresUPD procedure and returns the id the procedure
        /// reports. Name, address, tax, contact and credit fields are copied from the supplier
        /// loaded from the caller's database. Delivery days, status, the updating user and the
        /// remaining flags are fixed values.
        /// </summary>
        private int CrearProveedorDorrivan(ProveedorInfo proveedor, IDbConnection connection, IDbTransaction transaction)
        {
            int IdProveedor = 0;

            try
            {
                // The supplier's RFC is also used as its code.
                string Codigo = proveedor.Contribuyente.RFC;

                StoredProcedure cmdSQL = new StoredProcedure("Purchasing", "ProveedoresUPD", connection, transaction);
                cmdSQL.CommandTimeOut = 0;
                // Id goes in as 0 and is read back after Execute as the new row's key. The
                // procedure must set it, because the later int cast cannot take a DBNull.
                cmdSQL.Parameters.Add("@Id", DbType.Int32, ParameterDirection.InputOutput).Value = IdProveedor;
                cmdSQL.Parameters.Add("@Codigo", DbType.String).Value = Codigo;
                cmdSQL.Parameters.Add("@Nombre", DbType.String).Value = proveedor.Nombre;
                cmdSQL.Parameters.Add("@Calle", DbType.String).Value = proveedor.Domicilio.Calle;
                cmdSQL.Parameters.Add("@NumExt", DbType.String).Value = proveedor.Domicilio.NumeroExterior;
                cmdSQL.Parameters.Add("@NumInt", DbType.String).Value = proveedor.Domicilio.NumeroInterior;
                cmdSQL.Parameters.Add("@Colonia", DbType.String).Value = proveedor.Domicilio.Colonia;
                cmdSQL.Parameters.Add("@CP", DbType.String).Value = proveedor.Domicilio.CodigoPostal;
                cmdSQL.Parameters.Add("@IdPoblacion", DbType.Int32).Value = proveedor.Domicilio.IdPoblacion;
                cmdSQL.Parameters.Add("@FacturaElectronica", DbType.Boolean).Value = true;
                cmdSQL.Parameters.Add("@RFC", DbType.String).Value = proveedor.Contribuyente.RFC;
                cmdSQL.Parameters.Add("@RazonSocial", DbType.String).Value = proveedor.Contribuyente.RazonSocial;
                cmdSQL.Parameters.Add("@CalleFIS", DbType.String).Value = proveedor.Contribuyente.Domicilio.Calle;
                cmdSQL.Parameters.Add("@NumExtFIS", DbType.String).Value = proveedor.Contribuyente.Domicilio.NumeroExterior;
                cmdSQL.Parameters.Add("@NumIntFIS", DbType.String).Value = proveedor.Contribuyente.Domicilio.NumeroInterior;
                cmdSQL.Parameters.Add("@ColoniaFIS", DbType.String).Value = proveedor.Contribuyente.Domicilio.Colonia;
                cmdSQL.Parameters.Add("@CPFis", DbType.String).Value = proveedor.Contribuyente.Domicilio.CodigoPostal;
                cmdSQL.Parameters.Add("@IdPoblacionFIS", DbType.Int32).Value = proveedor.Contribuyente.Domicilio.IdPoblacion;
                cmdSQL.Parameters.Add("@Telefono", DbType.String).Value = proveedor.Telefono;
                cmdSQL.Parameters.Add("@Fax", DbType.String).Value = proveedor.Fax;
                cmdSQL.Parameters.Add("@Correo", DbType.String).Value = proveedor.Correo;
                cmdSQL.Parameters.Add("@PagWeb", DbType.String).Value = proveedor.PaginaWeb;
                cmdSQL.Parameters.Add("@LimiteCredito", DbType.Decimal).Value = proveedor.Beneficiario.LimiteCredito;
                cmdSQL.Parameters.Add("@DiasCredito", DbType.Int32).Value = proveedor.Beneficiario.DiasCredito;
                cmdSQL.Parameters.Add("@DiasEntrega", DbType.Int32).Value = 0;
                cmdSQL.Parameters.Add("@IdCuenta", DbType.Int32).Value = proveedor.IdCuenta;
                cmdSQL.Parameters.Add("@IdStatus", DbType.Int32).Value = 1;
                cmdSQL.Parameters.Add("@IdSucursal", DbType.Int32).Value = proveedor.IdBranch;
                cmdSQL.Parameters.Add("@LastUpdate", DbType.DateTime).Value = proveedor.LastUpdate;
                cmdSQL.Parameters.Add("@PCUpdate", DbType.String).Value = proveedor.PCUpdate;
                cmdSQL.Parameters.Add("@UserUpdate", DbType.Int32).Value = 2;

                cmdSQL.Parameters.Add("@Clave", DbType.String).Value = "CLAVE_PLACEHOLDER";
                cmdSQL.Parameters.Add("@CLABE", DbType.String).Value = String.Empty;
                cmdSQL.Parameters.Add("@FacturaLibre", DbType.Int32).Value = 0;
                cmdSQL.Parameters.Add("@ActualizacionOnili", DbType.Boolean).Value = false;

                cmdSQL.Execute();
                IdProveedor = (int)cmdSQL.Parameters["@Id"].Value;
            }
            catch (Exception ex)
            {
                // Errors are rewrapped with the supplier RFC so the failing issuer can be
                // identified from the message.
                throw new BusinessException("Error al crear el proveedor en Dorrivan: " + proveedor.Contribuyente.RFC, ex);
            }

            return IdProveedor;
        }

        /// <summary>
        /// Looks up a supplier by RFC in the target database and creates one when the lookup
        /// returns null or DBNull, so the result is either an existing id or a newly inserted one.
        /// The rfc argument drives the search, while proveedor supplies the data used for creation.
        /// SaveComprobante passes the issuer RFC as rfc.
        /// </summary>
        private int GetIdProveedor(string rfc, ProveedorInfo proveedor, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                SentenceSQL cmdSQL = new SentenceSQL("SELECT IdProveedor FROM Purchasing.Proveedores WHERE RFC=@RFC", connection, transaction);
                cmdSQL.Parameters.Add("@RFC", DbType.String).Value = rfc;
                object objId = cmdSQL.GetScalar();
                if (objId == DBNull.Value || objId == null)
                    objId = CrearProveedorDorrivan(proveedor, connection, transaction);

                // Both branches produce a boxed int: the query result or the value
                // CrearProveedorDorrivan returned.
                return (int)objId;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al verificar la existencia del proveedor: " + rfc, ex);
            }
        }

        /// <summary>
        /// Writes one voucher into the target database. connection and transaction point at that
        /// database. connectionOnili and transactionOnili point at the caller's database and are
        /// used only to read the supplier.
        /// </summary>
        private void SaveComprobante(
                ComprobanteFiscalInfo comprobante,
                IDbConnection connection,
                IDbTransaction transaction,
                IDbConnection connectionOnili,
                IDbTransaction transactionOnili,
                Guid sessionID)
        {
            try
            {
                ProveedorInfo objProveedor = new ProveedorInfo();
                ProveedorService objProveedorService = new ProveedorService(sessionID, connectionOnili, transactionOnili);
                // GetDetail fills this instance with the supplier whose RFC matches the voucher's
                // issuer, for the voucher's branch.
                objProveedorService.GetDetail(comprobante.IdSucursal, comprobante.ComprobanteBase.Emisor.RFC, objProveedor, false);

                // These start at zero. For the special issuer below only total is assigned, so its
                // subtotal and taxes are stored as 0.
                decimal subTotal = 0;
                decimal impuestos = 0;
                decimal total = 0;

                // For this issuer the total comes from the raw XML instead of the parsed amounts.
                // It uses the ValesDeDespensa complement's total attribute first, then the Addenda
                // emision element's totalGlobal, then ComprobanteBase.Total. For example, a
                // complement with total="1500.00" stores 1500.00 with subtotal and taxes at 0.
                if (comprobante.ComprobanteBase.Emisor.RFC == "ASE930924SS7")
                {
                    XNamespace ns = @"http://www.sat.gob.mx/cfd/3";
                    // Elements are matched by namespace plus local name, so the prefix the XML
                    // document uses does not affect the lookups.
                    XElement xE = XElement.Parse(comprobante.ComprobanteBase.ContenidoXML);
                    
                    XElement cComplemento = xE.Element(ns + "Complemento");
                    XNamespace ns1 = @"http://www.sat.gob.mx/valesdedespensa";
                    XElement cDespensa = cComplemento.Element(ns1 + "ValesDeDespensa");
                    if (cDespensa != null)
                    {
                        // decimal.Parse without a format provider reads the attribute using the
                        // current culture's number format.
                        total = decimal.Parse(cDespensa.Attribute("total").Value);
                    }
                    else
                    {   
                        XElement cAddenda = xE.Element(ns + "Addenda");
                        if (cAddenda != null)
                        {
                            ns1 = @"http://www.edenred.com.mx/cfdi/3/";
                            XElement emision = cAddenda.Element(ns1 + "emision");
                            total = decimal.Parse(emision.Attribute("totalGlobal").Value);
                        }
                        else
                        {
                            total = comprobante.ComprobanteBase.Total;
                        }                        
                    }
                }
                else
                {
                    // Other issuers use the parsed amounts. Impuestos adds transferred and
                    // withheld taxes, so 160.00 transferred plus 10.00 withheld stores 170.00.
                    subTotal = comprobante.SubTotal;
                    var temp = comprobante.ImpuestosTrasladados + comprobante.ImpuestosRetenidos;
                    impuestos = temp;
                    total = comprobante.Total;
                }
                

                // The supplier is resolved inside the save transaction, so a supplier created here
                // is rolled back along with the invoice if a later step fails.
                int IdProveedor = 0;
                if (objProveedor != null)
                    IdProveedor = GetIdProveedor(comprobante.ComprobanteBase.Emisor.RFC, objProveedor, connection, transaction);
                else
                    throw new BusinessException("El proveedor de Onili no se encontro");

                // A non-positive id means no usable supplier, and that case throws instead of
                // writing an invoice.
                if (IdProveedor > 0)
                {
                    // Header row: the document date is today, and the invoice date and time both
                    // come from the voucher's Fecha. The full XML goes into Factura. Branch,
                    // voucher type and user are all fixed at 1.
                    StoredProcedure cmd = new StoredProcedure("Purchasing", "FacturasUPD", connection, transaction);
                    cmd.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = DateTime.Today;
                    cmd.Parameters.Add("@Documento", DbType.String).Value = string.Empty;
                    cmd.Parameters.Add("@FechaFactura", DbType.DateTime).Value = comprobante.ComprobanteBase.Fecha.DateTime;
                    cmd.Parameters.Add("@HoraFactura", DbType.DateTime).Value = comprobante.ComprobanteBase.Fecha.DateTime;
                    cmd.Parameters.Add("@Factura", DbType.String).Value = comprobante.ComprobanteBase.ContenidoXML;
                    cmd.Parameters.Add("@CadenaOriginal", DbType.String).Value = string.Empty;
                    cmd.Parameters.Add("@SelloDigital", DbType.String).Value = comprobante.ComprobanteBase.Sello;
                    cmd.Parameters.Add("@NumCertificado", DbType.String).Value = comprobante.ComprobanteBase.NumeroCertificado;
                    cmd.Parameters.Add("@Serie", DbType.String).Value = comprobante.ComprobanteBase.Serie;
                    cmd.Parameters.Add("@Folio", DbType.Int64).Value = comprobante.ComprobanteBase.Folio;
                    cmd.Parameters.Add("@UUID", DbType.String).Value = comprobante.ComprobanteBase.TimbreFiscal.UUID;
                    cmd.Parameters.Add("@AnioAprobacion", DbType.Int32).Value = 0;
                    cmd.Parameters.Add("@NumAprobacion", DbType.Int32).Value = 0;
                    cmd.Parameters.Add("@IdProveedor", DbType.Int32).Value = IdProveedor;
                    cmd.Parameters.Add("@SubTotal", DbType.Decimal).Value = subTotal;
                    cmd.Parameters.Add("@Descuento", DbType.Decimal).Value = comprobante.Descuentos;
                    cmd.Parameters.Add("@Impuestos", DbType.Decimal).Value = impuestos;
                    cmd.Parameters.Add("@Total", DbType.Decimal).Value = total;
                    cmd.Parameters.Add("@IdSucursal", DbType.Int32).Value = 1;
                    cmd.Parameters.Add("@IdComprobanteTipo", DbType.Int32).Value = 1;
                    // Maps the voucher type letter: "E" gives 2, while "I" and any other value
                    // give 1.
                    if (comprobante.ComprobanteBase.TipoComprobante == "I")
                        cmd.Parameters.Add("@IdCFDTipo", DbType.Int32).Value = 1;
                    else
                        if (comprobante.ComprobanteBase.TipoComprobante == "E")
                            cmd.Parameters.Add("@IdCFDTipo", DbType.Int32).Value = 2;
                        else
                            cmd.Parameters.Add("@IdCFDTipo", DbType.Int32).Value = 1;                        
                    cmd.Parameters.Add("@IdUsuario", DbType.Int32).Value = 1;
                    cmd.Execute();

                    // Makes one FacturasDetUPD call per line item, each tied to the header by
                    // supplier, series, folio and UUID. A voucher with no details gets only a
                    // header row.
                    foreach (ComprobanteFiscalDetail objCFD in comprobante.ComprobanteBase.Details)
                    {
                        StoredProcedure cmdSQL = new StoredProcedure("Purchasing", "FacturasDetUPD", connection, transaction);
                        cmdSQL.Parameters.Add("@IdProveedor", DbType.Int32).Value = IdProveedor;
                        cmdSQL.Parameters.Add("@Serie", DbType.String).Value = comprobante.ComprobanteBase.Serie;
                        cmdSQL.Parameters.Add("@Folio", DbType.Int64).Value = comprobante.ComprobanteBase.Folio;
                        cmdSQL.Parameters.Add("@UUID", DbType.String).Value = comprobante.ComprobanteBase.TimbreFiscal.UUID;
                        cmdSQL.Parameters.Add("@CodigoProducto", DbType.String).Value = objCFD.Codigo;
                        cmdSQL.Parameters.Add("@DescripcionProducto", DbType.String).Value = objCFD.Descripcion;
                        cmdSQL.Parameters.Add("@PrecioUnitario", DbType.Decimal).Value = objCFD.ValorUnitario;
                        cmdSQL.Parameters.Add("@Cantidad", DbType.Decimal).Value = objCFD.Cantidad;
                        cmdSQL.Execute();
                    }
                }
                else
                {
                    throw new BusinessException("No se encontró un proveedor en dorrivan con RFC: " + comprobante.ComprobanteBase.Emisor.RFC);
                }
            }
            catch (Exception ex)
            {
                // Wraps the error in a plain Exception. Updating rolls back and rewraps it as a
                // BusinessException, so the original cause ends up two levels deep.
                throw new Exception("Error al crear el comprobante en Dorrivan", ex);
            }
        }

        #endregion

    }
}
