/*
 * Stores, loads and validates accounting notes through Accounting-schema stored procedures and SQL
 * functions, and turns a note into a fiscal voucher when its TIMBRAR activity runs. Every helper
 * service is built with this instance's SessionID, Connection and Transaction, so all reads and
 * writes share one connection and transaction. GetDetail reads the header, related vouchers and
 * per-line taxes, and loads the voucher only when one is linked. Update saves the header, then the
 * relations and the tax summary. ApplyStep checks the related totals before the base workflow
 * runs. ApplyActivity and CancelActivity generate, stamp, cancel and unlink the voucher.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Business.Contabilidad.ComprobanteFiscal;
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Configuration;
using Miratix.Kernel.Security;
using Environment = System.Environment;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// La clase NotaService representa a los servicios de administración de las notas.
    /// </summary>
    public class NotaService : DocumentService<NotaInfo, NotaDetail>
    {
        #region Business Methods

        /// <summary>
        /// Inserts one related-voucher row for the note through NotasRelacionesINS. Any failure,
        /// including a null uuid failing on Trim, is rethrown as a BusinessException that keeps the
        /// original as its inner exception.
        /// </summary>
        public void AgregarComprobante(string idNota, string idComprobanteFiscal, string uuid, decimal total, string serie, long folio)
        {
            try
            {
                var spAgregar = new StoredProcedure("Accounting", "NotasRelacionesINS", Connection, Transaction);
                spAgregar.Parameters.Add("@IdNota", DbType.String).Value = idNota;
                spAgregar.Parameters.Add("@IdComprobanteFiscal", DbType.String).Value = idComprobanteFiscal;
                spAgregar.Parameters.Add("@UUID", DbType.String).Value = uuid.Trim();
                spAgregar.Parameters.Add("@Total", DbType.Decimal).Value = total;
                spAgregar.Parameters.Add("@Serie", DbType.String).Value = serie;
                spAgregar.Parameters.Add("@Folio", DbType.Int32).Value = folio;

                spAgregar.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException(
                    "Error al agregar comprobante",
                    ex);
            }
        }

        /// <summary>
        /// Deletes every related-voucher row of the given note in one call. CancelActivity calls it
        /// after cancelling the voucher.
        /// </summary>
        public void EliminarComprobantes(string idNota)
        {
            try
            {
                var spEliminarComprobantes = new StoredProcedure
                    (
                    "Accounting",
                    "NotasRelacionesDelAll",
                    Connection,
                    Transaction);
                spEliminarComprobantes.Parameters.Add
                    (
                    "@IdNota",
                    DbType.String).Value = idNota;

                spEliminarComprobantes.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException(
                    "Error al eliminar los comprobantes",
                    ex);
            }
        }

        /// <summary>
        /// Deletes a single relation row, chosen by its own relation id rather than by the note id.
        /// </summary>
        public void EliminarComprobante(int idNotaRelacion)
        {
            try
            {
                var eliminarComprobante = new StoredProcedure("Accounting", "NotasRelacionesDEL", Connection, Transaction);
                eliminarComprobante.Parameters.Add("@IdNotaRelacion", DbType.Int32).Value = idNotaRelacion;

                eliminarComprobante.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException(
                    "Error al eliminar el comprobante",
                    ex);
            }
        }

        /// <summary>
        /// Runs fxNotasRelacionesLST into a DataTable and maps each row to a NotaRelaciones.
        /// GetDetail uses it to fill Relaciones, and ApplyStep and GenerarComprobante later read
        /// that list.
        /// </summary>
        public List<NotaRelaciones> ListarComprobantes(string idNota)
        {
            List<NotaRelaciones> comprobantes = null;

            try
            {
                var listarComprobantes = new FunctionSQL("Accounting", "fxNotasRelacionesLST", Connection, Transaction);
                listarComprobantes.Parameters.Add("@IdNota", DbType.String).Value = idNota;

                // The table starts empty and Fill loads the function's rows into it before the
                // rows are mapped.
                var dtComprobantes = new DataTable();
                listarComprobantes.Fill(dtComprobantes);
                comprobantes = dtComprobantes.ToList<NotaRelaciones>();
            }
            catch (Exception ex)
            {
                throw new BusinessException(
                    "Error al cargar comprobantes.",
                    ex);
            }

            return comprobantes;
        }

        /// <summary>
        /// Reads the note's tax summary from fxNotasImpuestosSel the same way ListarComprobantes
        /// reads relations. Errors are wrapped in a BusinessException.
        /// </summary>
        public List<ImpuestoResumenInfo> ImpuestoResumen(string idNota)
        {
            List<ImpuestoResumenInfo> impuestos = null;

            try
            {
                var listarImpuestos = new FunctionSQL("Accounting", "fxNotasImpuestosSel", Connection, Transaction);
                listarImpuestos.Parameters.Add("@IdNota", DbType.String).Value = idNota;

                var dtImpuestos = new DataTable();
                listarImpuestos.Fill(dtImpuestos);
                impuestos = dtImpuestos.ToList<ImpuestoResumenInfo>();
            }
            catch (Exception ex)
            {
                throw new BusinessException(
                    "Error al cargar resumen de impuestos.",
                    ex);
            }

            return impuestos;
        }

        /// <summary>
        /// Fills Nota.ComprobanteBase in this order: header, issuer, receiver, one concept per note
        /// line, the summed taxes and the related UUIDs. It then generates the voucher, stores its
        /// id and date on the note, and tries to stamp it. A failure before stamping throws. A
        /// stamping failure is swallowed, so the method returns true whenever it reaches the end.
        /// </summary>
        public bool GenerarComprobante(int IdCFDSerie,
            int idEmpresa,
            NotaInfo Nota)
        {
            SucursalInfo Sucursal = new SucursalInfo();
            SucursalService Sucursals = new SucursalService(SessionID, Connection, Transaction);
            EmpresaInfo empresa = new EmpresaInfo();
            EmpresaService empresas = new EmpresaService(SessionID, Connection, Transaction);
            ContribuyenteInfo cont = new ContribuyenteInfo();
            ContribuyenteService conts = new ContribuyenteService(SessionID, Connection, Transaction);
            ComprobanteFiscalService Comprobantes = new ComprobanteFiscalService(SessionID, Connection, Transaction);
            ComprobanteFiscal.ImpuestosInfo Impuestos = new ComprobanteFiscal.ImpuestosInfo();

            NotaService notaService = new NotaService(SessionID, Connection, Transaction);

            // The company and the branch come from the services' caches. The company supplies the
            // currency and the issuer, and the branch supplies the place of issue.
            empresa = empresas.GetDetailFromCache(idEmpresa);
            Sucursal = Sucursals.GetDetailFromCache(Nota.IdSucursal);

            // Encabezado
            Nota.ComprobanteBase.TipoComprobante = "E";
            // The place of issue is the branch's postal code, not the issuer's address.
            Nota.ComprobanteBase.LugarExpedicion = Sucursal.SucursalBase.Domicilio.CodigoPostal;
            DivisaService divisaService = new DivisaService(SessionID, Connection, Transaction);
            // The voucher currency comes from the company's IdDivisa, not from the note's own
            // IdDivisa.
            Nota.ComprobanteBase.Divisa = divisaService.GetDetailFromCache(empresa.IdDivisa);
            FormaPagoInfo formaPago = new FormaPagoInfo();
            FormaPagoService formaPagoService = new FormaPagoService(SessionID, Connection, Transaction);
            // GetDetail fills the formaPago instance passed in. Only its Code is copied to the
            // voucher.
            formaPagoService.GetDetail(Nota.IdFormaPago, formaPago, false);
            Nota.ComprobanteBase.FormaPago = formaPago.Code;
            // The payment method is always "PUE", whatever payment form the note uses.
            Nota.ComprobanteBase.MetodoPago = "PUE";

            // Datos del emisor
            cont = conts.GetDetailFromCache(empresa.IdContribuyente);
            // The issuer data comes from the company's taxpayer record. The cont variable is
            // reused below for the receiver, so the issuer fields must be copied before it is
            // reassigned.
            Nota.ComprobanteBase.Emisor.RFC = cont.RFC;
            Nota.ComprobanteBase.Emisor.Nombre = cont.RazonSocial;
            // The tax regime is the company's numeric IdRegimenFiscal turned into text.
            Nota.ComprobanteBase.Emisor.RegimenFiscal = empresa.IdRegimenFiscal.ToString();
            // The issuer gets a new address object before its fields are set. The receiver's
            // address fields are set on the object it already holds.
            Nota.ComprobanteBase.Emisor.Domicilio = new ComprobanteFiscal.DomicilioInfo();
            Nota.ComprobanteBase.Emisor.Domicilio.Calle = cont.Domicilio.Calle;
            Nota.ComprobanteBase.Emisor.Domicilio.NumeroExterior = cont.Domicilio.NumeroExterior;
            Nota.ComprobanteBase.Emisor.Domicilio.NumeroInterior = cont.Domicilio.NumeroInterior;
            Nota.ComprobanteBase.Emisor.Domicilio.Colonia = cont.Domicilio.Colonia;
            Nota.ComprobanteBase.Emisor.Domicilio.CodigoPostal = cont.Domicilio.CodigoPostal;
            Nota.ComprobanteBase.Emisor.Domicilio.IdPoblacion = cont.Domicilio.IdPoblacion;

            //Datos del receptor
            cont = conts.GetDetailFromCache(Nota.IdContribuyente);
            Nota.ComprobanteBase.IdContribuyente = Nota.IdContribuyente;
            Nota.ComprobanteBase.Receptor.RFC = cont.RFC;
            Nota.ComprobanteBase.Receptor.Nombre = cont.RazonSocial;
            // Foreign-residence fields are always left as empty strings.
            Nota.ComprobanteBase.Receptor.ResidenciaFiscal = "";
            Nota.ComprobanteBase.Receptor.NumRegIdTrib = "";
            Nota.ComprobanteBase.Receptor.Domicilio.Calle = cont.Domicilio.Calle;
            Nota.ComprobanteBase.Receptor.Domicilio.CodigoPostal = cont.Domicilio.CodigoPostal;
            Nota.ComprobanteBase.Receptor.Domicilio.Colonia = cont.Domicilio.Colonia;
            Nota.ComprobanteBase.Receptor.Domicilio.NumeroExterior = cont.Domicilio.NumeroExterior;
            Nota.ComprobanteBase.Receptor.Domicilio.NumeroInterior = cont.Domicilio.NumeroInterior;
            Nota.ComprobanteBase.Receptor.UsoCFDI = Nota.ClaveUsoCFDI;

            // This must run before the tax grouping below, because the grouping reads the concepts
            // that it adds to ComprobanteBase.Details.
            GenerarConceptos(Nota, empresa);

            //Datos de impuestos

            // Impuestos Trasladados
            var regroupedTrasladosConceptos =
                (from d in Nota.ComprobanteBase.Details
                 from i in d.Impuestos.Traslados
                 group i by new
                 {
                     i.Impuesto,
                     i.TipoFactor,
                     i.TasaOCuota
                 } into g
                 select new
                 {
                     g.Key.Impuesto,
                     g.Key.TipoFactor,
                     g.Key.TasaOCuota,
                     Importe = g.Sum(x => x.Importe)
                 });

            // The query above is lazy and runs here. It merges transfer taxes from all concepts
            // that share the same tax, factor type and rate, and sums their amounts. For example,
            // concepts with transfers (002, Tasa, 0.16, 16) and (002, Tasa, 0.16, 8) give one
            // transfer with amount 24, while a different rate stays a separate entry.
            foreach (var rt in regroupedTrasladosConceptos)
            {
                ComprobanteFiscal.TrasladoInfo traslado = new TrasladoInfo();
                traslado.Impuesto = rt.Impuesto;
                traslado.TipoFactor = rt.TipoFactor;
                traslado.TasaOCuota = rt.TasaOCuota;
                traslado.Importe = rt.Importe;
                // Entries are appended to any transfers already on the voucher; none are removed
                // first.
                Nota.ComprobanteBase.Impuestos.Traslados.Add(traslado);
            }

            // Impuestos Retenidos
            var regroupedRetencionConceptos =
                (from d in Nota.ComprobanteBase.Details
                 from i in d.Impuestos.Retenciones
                 group i by new
                 {
                     i.Impuesto,
                 } into g
                 select new
                 {
                     g.Key.Impuesto,
                     Importe = g.Sum(x => x.Importe)
                 });

            // Withholdings are grouped by tax code only, so different rates or factor types of the
            // same tax merge into one entry. For example, withholdings of 10 and 4 for the same
            // tax become one entry of 14.
            foreach (var rt in regroupedRetencionConceptos)
            {
                ComprobanteFiscal.RetencionInfo Retencion = new ComprobanteFiscal.RetencionInfo();
                Retencion.Impuesto = rt.Impuesto;
                Retencion.Importe = rt.Importe;
                Nota.ComprobanteBase.Impuestos.Retenciones.Add(Retencion);
            }
            // Documentos relacionados
            foreach (var docRel in Nota.Relaciones)
            {
                // Each related voucher adds only its UUID to the voucher's related list.
                Nota.ComprobanteBase.ComprobantesRelacionados.Comprobantes.Add(docRel.UUID);
            }

            // Origen "M" sets relation type "01" and "D" sets "03". Any other origin leaves
            // TipoRelacion as it was.
            if (Nota.Origen == "M")
                Nota.ComprobanteBase.ComprobantesRelacionados.TipoRelacion = "01";

            if (Nota.Origen == "D")
                Nota.ComprobanteBase.ComprobantesRelacionados.TipoRelacion = "03";

            //Generar
            Nota.ComprobanteBase = Comprobantes.Generar(IdCFDSerie, Nota.ComprobanteBase);

            Nota.IdComprobante = Nota.ComprobanteBase.Identity;
            Nota.FechaComprobante = Nota.ComprobanteBase.FechaSys;

            // Guardar en la nota Identifica del comprobante
            var spSetComprobante = new StoredProcedure("Accounting", "NotasSetComprobante", Connection, Transaction);
            spSetComprobante.Parameters.Add("@IdNota", DbType.String).Value = Nota.Identity;
            spSetComprobante.Parameters.Add("@IdComprobante", DbType.String).Value = Nota.ComprobanteBase.Identity;
            spSetComprobante.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = Nota.ComprobanteBase.FechaSys;
            spSetComprobante.Execute();

            // Timbrar
            try
            {
                // If stamping throws, ComprobanteBase keeps the generated, unstamped voucher, and
                // execution still reaches return true.
                Nota.ComprobanteBase = Comprobantes.Timbrar(Nota.ComprobanteBase);
            }
            catch
            {
                // No hacer nada, manejarlo por el estatus del comprobante.
            }

            return true;
        }

        /// <summary>
        /// Builds one voucher concept per note line, always with quantity 1 and unit "ACT". The SAT
        /// key comes from the line's concept category, which MapDetails loads. Each line tax
        /// becomes a transfer when TipoAplicacion is "T" and a withholding otherwise.
        /// </summary>
        private void GenerarConceptos(NotaInfo nota, EmpresaInfo empresa)
        {
            foreach (NotaDetail detail in nota.Details)
            {
                ComprobanteFiscalDetail concepto =
                    new ComprobanteFiscalDetail(nota.ComprobanteBase.Divisa);
                concepto.ClaveSAT = detail.NotaConcepto.CategoriaArticulo.Code;
                concepto.Descripcion = detail.Concepto;
                concepto.Cantidad = 1;
                concepto.ClaveUnidadMedida = "ACT";

                // The value is overwritten by each tax in the loop, so it ends holding the Base of
                // the last tax listed for the line. For example, taxes with bases 100 then 80 give
                // 80.
                decimal impSFI = 0;

                foreach (ImpuestoDetailInfo imp in detail.Impuestos)
                {
                    // Any value other than "T", including null or empty, is treated as a
                    // withholding.
                    if (imp.TipoAplicacion == "T")
                    {
                        // Impuesto Trasladado
                        var traslado = new TrasladoConceptoInfo(
                            nota.ComprobanteBase.Divisa, 
                            concepto);
                        traslado.IdImpuesto = imp.IdImpuesto;
                        traslado.Base = imp.Base;
                        // The unit value is the tax base of the line, shared by its transfers and
                        // withholdings. For example, one transfer with base 100 and one
                        // withholding with base 100 give 100.
                        impSFI = imp.Base;
                        traslado.Impuesto = imp.Impuesto.TipoImpuesto.Codigo;
                        // An unknown factor code throws here, which stops the whole voucher
                        // generation.
                        traslado.TipoFactor = ConvertirFactor(imp.TipoFactor);
                        traslado.TasaOCuota = imp.TasaOCuota;
                        concepto.Impuestos.Traslados.Add(traslado);
                    }
                    else
                    {
                        // Impuesto Retenido
                        var retencion = new RetencionConceptoInfo(
                            nota.ComprobanteBase.Divisa,
                            concepto);
                        retencion.IdImpuesto = imp.IdImpuesto;
                        retencion.Base = imp.Base;
                        impSFI = imp.Base;
                        retencion.Impuesto = imp.Impuesto.TipoImpuesto.Codigo;
                        retencion.TipoFactor = ConvertirFactor(imp.TipoFactor);
                        retencion.TasaOCuota = imp.TasaOCuota;
                        concepto.Impuestos.Retenciones.Add(retencion);
                    }
                }

                // A line with no taxes, or whose tax base is zero, uses the line amount
                // instead.
                if (impSFI == 0)
                {
                    concepto.ValorUnitario = detail.Importe;
                }
                else
                {
                    concepto.ValorUnitario = impSFI;
                }

                // The concept is marked as added before it joins the voucher's Details.
                concepto.SetAdded();
                nota.ComprobanteBase.Details.Add(concepto);
            }
        }

        /// <summary>
        /// Maps the stored one-letter factor codes C, T and E to the voucher's words Cuota, Tasa
        /// and Exento. Any other non-null code throws a BusinessException naming the code. A null
        /// code throws a NullReferenceException from factor.ToString().
        /// </summary>
        private string ConvertirFactor(string factor)
        {
            if (factor == "C") return "Cuota";
            if (factor == "T") return "Tasa";
            if (factor == "E") return "Exento";

            throw new BusinessException("Valor del tipo de factor no válido: " + factor.ToString());
        }
        #endregion

        #region Service Methods

        /// <summary>
        /// Writes one NotasImpuestosDetUPD row for each tax of a line. The rows are keyed by the
        /// note identity, its FechaSys and the line id that NotasDetUPD returned. A line with no
        /// taxes makes no calls, and the first failure stops the loop and is wrapped with the note
        /// identity.
        /// </summary>
        private void UpdateImpuestosDetail(
            NotaInfo document,
            NotaDetail docDetail,
            int idDetail)
        {
            try
            {
                foreach (ImpuestoDetailInfo impuesto in docDetail.Impuestos)
                {
                    StoredProcedure sp = new StoredProcedure(
                        "Accounting",
                        "NotasImpuestosDetUPD",
                        Connection,
                        Transaction);
                    sp.Parameters.Add("@IdNota",
                        DbType.String).Value = document.Identity;
                    sp.Parameters.Add("@FechaSys",
                        DbType.DateTime).Value = document.FechaSys;
                    sp.Parameters.Add(
                        "@IdComprobanteDet",
                        DbType.Int32).Value = idDetail;
                    sp.Parameters.Add("@IdImpuesto",
                        DbType.Int32).Value = impuesto.Impuesto.Identity;
                    sp.Parameters.Add("@Base",
                        DbType.Decimal).Value = impuesto.Base;
                    sp.Parameters.Add("@TipoFactor",
                        DbType.String).Value = impuesto.TipoFactor;
                    sp.Parameters.Add("@TasaOCuota",
                        DbType.Decimal).Value = impuesto.TasaOCuota;
                    sp.Parameters.Add("@Importe",
                        DbType.Decimal).Value = impuesto.Importe;
                    sp.Parameters.Add("@TipoAplicacion",
                        DbType.String).Value = impuesto.TipoAplicacion;

                    sp.Execute();
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException(
                    "Error al guardar los impuestos de la partida de la nota. " + document.Identity, ex);
            }
        }

        /// <summary>
        /// Fetches every tax row of the note in one call to fxNotaImpuestosDetail. It resolves each
        /// row's Impuesto from the ImpuestoService cache, then gives each line the rows whose
        /// IdDetail equals its ID. A line with no matching row gets an empty list. It must run
        /// after the lines are loaded, which GetDetail ensures by calling it after base.GetDetail.
        /// </summary>
        private void LoadImpuestosDetail(NotaInfo nota)
        {
            try
            {
                FunctionSQL funcion = new FunctionSQL(
                    "Accounting",
                    "fxNotaImpuestosDetail",
                    Connection,
                    Transaction);

                funcion.Parameters.Add(
                    "@IdNota",
                    DbType.String).Value = nota.Identity;
                funcion.Parameters.Add(
                    "@FechaSys",
                    DbType.DateTime).Value = nota.FechaSys;
                DataTable impuestosDT = funcion.GetTable();

                List<ImpuestoDetailInfo> Impuestos = impuestosDT.ToList<ImpuestoDetailInfo>();

                Impuestos.ForEach(delegate (ImpuestoDetailInfo i)
                {
                    // A new ImpuestoService is created for every tax row. All of them share this
                    // instance's connection and transaction.
                    ImpuestoService serv = new ImpuestoService(
                        SessionID,
                        Connection,
                        Transaction);
                    i.Impuesto = serv.GetDetailFromCache(i.IdImpuesto);
                });

                nota.Details.ForEach(delegate (NotaDetail detail)
                {
                    // FindAll builds a fresh list per line and replaces whatever Impuestos the
                    // line held before.
                    detail.Impuestos = Impuestos.FindAll(
                        delegate (ImpuestoDetailInfo i)
                        {
                            return i.IdDetail == detail.ID;
                        });
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException(
                    "Error al cargar el detalle de impuestos de la nota: " + nota.Identity, ex);
            }
        }

        /// <summary>
        /// Inserts every relation in document.Relaciones for idNota through AgregarComprobante. It
        /// only inserts, so rows already stored are left as they are. An error from any insert is
        /// wrapped again with the document identity.
        /// </summary>
        private void SaveRelacionados(NotaInfo document, string idNota)
        {
            try
            {
                document.Relaciones.ForEach(delegate (NotaRelaciones r)
                {
                    AgregarComprobante(
                        idNota,
                        r.IdComprobanteFiscal,
                        r.UUID,
                        r.Total,
                        r.Serie,
                        r.Folio);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException(
                    "Error al guardar los comprobantes relacionados: " + document.Identity, ex);
            }
        }

        private void SaveImpuestos(NotaInfo document, List<ImpuestoResumenInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(delegate (ImpuestoResumenInfo i)
                {
                    StoredProcedure sp = new StoredProcedure(
                        "Accounting",
                        "NotasImpuestosUPD",
                        Connection,
                        Transaction);
                    sp.Parameters.Add("@ID",
                        DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    sp.Parameters.Add("@IdNota",
                        DbType.String).Value = document.Identity;
                    sp.Parameters.Add("@FechaSys",
                        DbType.DateTime).Value = document.FechaSys;
                    sp.Parameters.Add(
                        "@IdImpuesto",
                        DbType.Int32).Value = i.Impuesto.Identity;
                    sp.Parameters.Add(
                        "@TipoAplicacion",
                        DbType.String).Value = i.TipoAplicacion;
                    sp.Parameters.Add(
                        "@Importe",
                        DbType.Decimal).Value = i.Importe;

                    sp.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException(
                    "Error al guardar el resumen de impuestos de la devolucion: " + document.Identity, ex);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor para crear una transacción o un reuso de conexión.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        /// <param name="connection">Conexión abierta a la base de datos.</param>
        /// <param name="transaction">Transacción del usuario.</param>
        public NotaService(
            Guid sessionID,
            IDbConnection connection,
            IDbTransaction transaction)
            : base(
                "Accounting",
                "Notas",
                "NotasDet",
                "ACCOUNTING_NOTA",
                "IdNota",
                sessionID)
        {
            // The base constructor receives the schema, header table, detail table, type key and
            // id column. Connection and Transaction are set here so every helper service built
            // later shares them. The shorter constructors pass null for whichever of the two they
            // omit.
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Constructor para crear transacciones de la clase NotaService
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        /// <param name="connection">Conexión abierta a la base de datos.</param>
        public NotaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Constructor para crear transacciones de la clase NotaService.
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión del usuario.</param>
        public NotaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal NotaService()
            : this(Guid.Empty)
        {
        }

        #endregion
        #region DocumentService Members

        /// <summary>
        /// Creates the empty note instance the base class fills.
        /// </summary>
        public override NotaInfo Create()
        {
            return new NotaInfo();
        }

        /// <summary>
        /// After the base maps the detail rows, one NotaConceptoService fills each line's
        /// NotaConcepto in place. GenerarConceptos later reads CategoriaArticulo.Code from it.
        /// </summary>
        protected override void MapDetails(
            NotaInfo document,
            DataTable details)
        {
            base.MapDetails(document, details);

            NotaConceptoService notaConceptoService = 
                new NotaConceptoService(
                SessionID,
                Connection,
                Transaction);

            foreach (NotaDetail detail in document.Details)
            {
                notaConceptoService.GetDetail(detail.IdNotaConcepto, detail.NotaConcepto, false);
            }
        }


        /// <summary>
        /// base.GetDetail loads the header and lines and leaves the header row in DocInfo. The
        /// direct casts below expect non-null values, so a DBNull in an int, decimal or DateTime
        /// column throws InvalidCastException. Relations and line taxes are loaded next.
        /// </summary>
        public override NotaInfo GetDetail(string documentId)
        {
            NotaInfo document = base.GetDetail(documentId);

            document.Tipo = DocInfo["Tipo"].ToString();
            document.IdContribuyente = (int)DocInfo["IdContribuyente"];
            document.IdUsoCFDI = (int)DocInfo["IdUsoCFDI"];
            document.ClaveUsoCFDI = DocInfo["ClaveUsoCFDI"].ToString();
            document.IdDivisa = (int)DocInfo["IdDivisa"];
            document.TipoCambio = (decimal)DocInfo["TipoCambio"];
            document.Observaciones = DocInfo["Observaciones"].ToString();
            document.IdComprobante = DocInfo["IdComprobante"].ToString();
            document.FechaComprobante = (DateTime)DocInfo["FechaComprobante"];
            document.Origen = DocInfo["Origen"].ToString();
            document.IdFormaPago = (int)DocInfo["IdFormaPago"];
            document.Relaciones = ListarComprobantes(documentId);
            LoadImpuestosDetail(document);

            // Cargar el comprobante Fiscal.
            if (document.IdComprobante.Trim() != "")
            {
                // The fiscal voucher is loaded only when IdComprobante is not blank after
                // trimming. Otherwise ComprobanteBase keeps whatever the new NotaInfo held.
                ComprobanteFiscalService Comprobantes = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                document.ComprobanteBase = Comprobantes.GetDetail(document.IdComprobante);
            }

            return document;
        }


        /// <summary>
        /// Adds the note-specific header parameters to SPUpdate before base.Update is called. It
        /// then saves the relations under the identity the base returns and writes the tax summary
        /// taken from nota.Impuestos. The relations and taxes are saved after the header, so a
        /// failure there comes after the header update has already run in the shared transaction.
        /// </summary>
        public override NotaInfo Update(NotaInfo nota)
        {

            SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = nota.Tipo;
            SPUpdate.Parameters.Add("@IdContribuyente", DbType.Int32).Value = nota.IdContribuyente;
            SPUpdate.Parameters.Add("@IdUsoCFDI", DbType.Int32).Value = nota.IdUsoCFDI;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = nota.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = nota.TipoCambio;
            SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = nota.SubTotal;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = nota.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = nota.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = nota.Total;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = nota.Observaciones;
            SPUpdate.Parameters.Add("@Origen", DbType.String).Value = nota.Origen;
            SPUpdate.Parameters.Add("@IdFormaPago", DbType.Int32).Value = nota.IdFormaPago;

            NotaInfo document = base.Update(nota);

            // Relaciones
            SaveRelacionados(nota, document.Identity);

            // impuestos
            SaveImpuestos(document, nota.Impuestos);

            return document;
        }

        /// <summary>
        /// Creates the empty line instance the base class fills.
        /// </summary>
        public override NotaDetail CreateDetail()
        {
            return new NotaDetail();
        }

        protected override void UpdateDetail(
            NotaInfo document,
            NotaDetail docDetail)
        {
            StoredProcedure sp = new StoredProcedure(
                "Accounting",
                "NotasDetUPD",
                Connection,
                Transaction);
            sp.Parameters.Add("@ID",
                DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            sp.Parameters.Add("@IdNota",
                DbType.String).Value = document.Identity;
            sp.Parameters.Add("@FechaSys",
                DbType.DateTime).Value = document.FechaSys;
            sp.Parameters.Add(
                "@IdNotaConcepto",
                DbType.Int32).Value = docDetail.IdNotaConcepto;
            sp.Parameters.Add("@Concepto",
                DbType.String).Value = docDetail.Concepto;
            sp.Parameters.Add("@Importe",
                DbType.Decimal).Value = docDetail.Importe;

            sp.Execute();

            // The cast to int expects the procedure to leave an integer in @ID. Null or DBNull
            // would throw here.
            int idDetail = (int)sp.Parameters["@ID"].Value;

            UpdateImpuestosDetail(document, docDetail, idDetail);
        }

        /// <summary>
        /// Validates the note before the base workflow step runs. A note needs at least one related
        /// voucher, and its Total may not exceed the combined Total of its related vouchers. For
        /// example, a note of 150 with relations of 100 and 80 (sum 180) passes, while a note of
        /// 200 is rejected. Only when all checks pass is base.ApplyStep reached.
        /// </summary>
        protected override void ApplyStep(
            NotaInfo document,
            DocumentTypeInfo docType,
            int idWokflowStep,
            string stepTag,
            Dictionary<string, Object> options)
        {
            if (document.Relaciones.Count == 0)
            {
                throw new BusinessException("La nota no tiene ningun comprobante relacionado.");
            }

            if (document.Relaciones.Count == 1)
            {
                // With one relation, equal totals pass and only a note total strictly greater than
                // the relation's total is rejected.
                if (document.Total > document.Relaciones[0].Total)
                {
                    throw new BusinessException("El monto del documento relcaionado debe ser igual o menor al monto de la Nota.");
                }
            }

            if (document.Relaciones.Count > 1)
            {
                decimal TotalDocumentos = 0;
                foreach (var docRel in document.Relaciones)
                {
                    TotalDocumentos += docRel.Total;
                }

                if (document.Total > TotalDocumentos)
                {
                    throw new BusinessException("El monto de la suma de los documentos relcaionados debe ser igual o menor al monto de la Nota.");
                }
            }

            base.ApplyStep(document, docType, idWokflowStep, stepTag, options);
        }

        protected override void ApplyActivity(
            NotaInfo document,
            DocumentTypeInfo docType,
            Activity activity,
            Dictionary<string, Object> arguments)
        {
            // Only the TIMBRAR activity is handled. Any other tag does nothing here.
            if (activity.Tag == "TIMBRAR")
            {
                // Generar Nota
                SucursalInfo Sucursal = new SucursalInfo();
                SucursalService Sucursals = new SucursalService(SessionID, Connection, Transaction);
                // The branch is read with GetDetail rather than the cache. Its credit series and
                // company are passed to GenerarComprobante, whose boolean result is not used.
                Sucursals.GetDetail(document.IdSucursal, Sucursal, false);
                GenerarComprobante(Sucursal.IdSerieCredito, Sucursal.IdCompany, document);
            }
        }

        protected override void CancelActivity(
            NotaInfo document,
            DocumentTypeInfo docType,
            Activity activity)
        {
            // For TIMBRAR, the voucher whose id is stored on the note is cancelled first. Then all
            // of the note's relation rows are deleted, so they must be added again before the note
            // can pass ApplyStep. Other activity tags do nothing here.
            if (activity.Tag == "TIMBRAR")
            {
                // Cancelar el comprobante de la nota
                ComprobanteFiscalService Comprobantes = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                Comprobantes.Cancelar(document.IdComprobante, true);
                EliminarComprobantes(document.Identity);
            }
        }

        #endregion
    }
}
