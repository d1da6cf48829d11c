/*
 * Base class for the collection importers. It holds the collection being built and the connection
 * the importers open, and it supplies parameter loading, invoice lookups, validation and saving.
 * Importers call LoadDefaultParamters first so RfcReceptor and IdSucursal are set, then a lookup
 * function to find an invoice identifier, then AddComprobante for each payment, and finally
 * UpdateCobranza once. _Cobranza is created lazily and accumulates details across all
 * AddComprobante calls of one instance, so an instance builds a single collection. The lookup
 * functions run on the protected Connection and Transaction, so subclasses must open the
 * connection before calling them.
 */
namespace FensaLin.Custom.Credito
{
    using System;
    using System.Linq;
    using Miratix.Business.Translator;
    using System.Data;
    using Miratix.Data;
    using Miratix.Kernel.Tracing;
    using Miratix.Kernel.Security;
    using Miratix.Business.Credito;
    using Miratix.Business.Contabilidad;
    using Miratix.Kernel.Business;
    using static Miratix.Kernel.Server;
    using Miratix.Kernel.Business;
    using System.Net.Http;

    /// <summary>
    /// Completa la información del comprobante fiscal a cobrar
    /// </summary>
    public class Formato
    {
        /// <summary>
        /// The collection under construction. It stays null until AddComprobante reaches
        /// GetCobranza, and UpdateCobranza treats null as "nothing was accepted".
        /// </summary>
        internal CobranzaInfo _Cobranza;

        /// <summary>
        /// System session taken at construction and used for every facade and service call here.
        /// </summary>
        internal SessionInfo Session;

        /// <summary>
        /// Opened and closed by the subclasses. The lookup functions and the cancellation service
        /// use whatever connection is set at call time.
        /// </summary>
        protected IDbConnection Connection { get; set; }

        protected IDbTransaction Transaction { get; set; }

        /// <summary>
        /// Sucursal especificada por el sistema importador
        /// </summary>
        public int IdSucursal { get; internal set; }

        /// <summary>
        /// Rfc del recptor
        /// </summary>
        public string RfcReceptor { get; internal set; }

        public Formato()
        {
            Session = Sessions.GetSystemSession();
        }

        /// <summary>
        /// Extrae los valores enviados por el modulo(parametros configurados) y los carga a las variables del formato
        /// </summary>
        /// <param name="dataset">Dataset del que extraeremos los parametros</param>
        protected void LoadDefaultParamters(Miratix.Business.Translator.DatasetInfo dataset)
        {
            try
            {
                dataset.Parameters.ForEach
                    (
                    delegate(ParameterInfo param)
                    {
                        if (param.Field == "RfcReceptor")
                        {
                            // An empty Value falls back to DefaultValue. A null Value is kept as
                            // null and then fails the check below.
                            RfcReceptor = param.Value == string.Empty ? param.DefaultValue : param.Value;
                        }
                        else if (param.Field == "IdSucursal")
                        {
                            string sucu = param.Value == string.Empty ? param.DefaultValue : param.Value;
                            int sValue = 0;
                            // A non-numeric branch leaves 0, which the check below reports as a
                            // missing branch. For example, Value "" with DefaultValue "12" gives
                            // IdSucursal 12.
                            int.TryParse(sucu, out sValue);

                            IdSucursal = sValue;
                        }
                    }
                    );

                // Both checks run after every parameter has been read, so list order does not
                // matter. When a field appears twice, the later one wins.
                if (string.IsNullOrEmpty(RfcReceptor)) throw new BusinessException("No se especificó el rfc del receptor");
                if (IdSucursal == 0) throw new BusinessException("No se especificó la sucursal de trabajo");
            }
            catch (BusinessException exception)
            {
                throw exception;
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al cargar los valores default", exception);
            }
        }

        /// <summary>
        /// Valida si la suma de los importes en negativo supera a la cantidad en positivo
        /// </summary>
        /// <param name="data">Tabla con los importes a validar</param>
        /// <param name="origen">Origen del formato</param>
        /// <returns>Verdadero si la suma negativa es menor a la suma positiva</returns>
        public bool ValidarSumaCantidadesNegativas(DataTable data, string origen)
        {   
            bool resultado = false;
            // Despite its name, importeDecimal sums the absolute values of the negative amounts,
            // while RestaImporte sums the positive ones.
            decimal importeDecimal = 0;
            decimal RestaImporte = 0;
            string importes = "";
            string nomCampo = "";

            // Only the SAP, ALREZA and CHEDRAUI origins map to an amount column.
            switch(origen)
            {
                case "SAP":
                    nomCampo = "IMPORTE NETO";
                    break;
                case "ALREZA":
                    nomCampo = "Importe";
                    break;
                case "CHEDRAUI":
                    nomCampo = "Importe.";
                    break;
            }
            

            foreach (DataRow row in data.Rows)
            {
                object IMPORTE = row[nomCampo];

                if (IMPORTE == DBNull.Value) continue;

                // The cell must hold text; a cell of another type makes this cast throw.
                importes = (string)row[nomCampo];

                if(importes == null) continue;

                if (importes.Contains("-"))
                {
                    importeDecimal += decimal.Parse(importes.Replace("-", string.Empty));
                }
                else RestaImporte += decimal.Parse(importes);
            }

            // Returns true only when the negatives are strictly smaller. "100" and "-30" give 30 <
            // 100, so true; "100" and "-100" give false, as does a table whose amounts are all
            // empty, since both sums stay 0.
            if(importeDecimal < RestaImporte) resultado = true;

            return resultado;
        }

        /// <summary>
        /// Obtiene la información de cobranza a procesar
        /// </summary>
        /// <param name="idSucursal">Sucursal</param>
        protected CobranzaInfo GetCobranza(int idSucursal)
        {
            // Created once per instance; later calls return the same object even when given a
            // different idSucursal.
            if (_Cobranza == null)
            {
                _Cobranza = new CobranzaInfo();
                _Cobranza.IdCobroTipo = 1;

                Miratix.Business.Credito.SucursalFacade facade = new Miratix.Business.Credito.SucursalFacade();
                Miratix.Business.Credito.SucursalInfo sucursal = facade.GetDetailFromCache(Session.SessionID, idSucursal);

                // The cash box is the branch's default one, read through the cached branch detail.
                _Cobranza.IdCaja = sucursal.IdCajaPredeterminada;
                _Cobranza.IdSucursal = idSucursal;
            }

            return _Cobranza;
        }

        /// <summary>
        /// Agrega el folio comprobante a cobrar en la lista
        /// </summary>
        /// <param name="comprobante">Información del comprobante</param>
        /// <param name="importe">Importe a abonar al comprobante</param>
        protected void AddComprobante(ComprobanteFiscalInfo comprobante, decimal importe)
        {
            try
            {
                // Zero or negative amounts are ignored silently before any other check, so even a
                // missing invoice raises no error for them.
                if (importe <= 0)
                    return;

                if (comprobante == null)
                    throw new BusinessException("Comprobante no encontrado");

                // The stamp, the cancelled flag and then a service query for a pending
                // cancellation are checked in that order, and the first failure is thrown.
                if (comprobante?.TimbreFiscal?.UUID == null || comprobante.TimbreFiscal.UUID == Guid.Empty.ToString())
                    throw new BusinessException(string.Format("Comprobante {0}-{1} no está timbrado", comprobante.Serie, comprobante.Folio));

                if (comprobante.Cancelado)
                    throw new BusinessException(string.Format("Comprobante cancelado {0}-{1}", comprobante.Serie, comprobante.Folio));

                ComprobanteCancelacionService comprobanteCancelacionService = new ComprobanteCancelacionService(Session.SessionID, Connection, Transaction);
                bool enProceso = comprobanteCancelacionService.ComprobanteEnProceso(comprobante.Identity);

                if (enProceso)
                    throw new BusinessException(string.Format("Comprobante {0}-{1} en proceso de cancelación", comprobante.Serie, comprobante.Folio));

                // The collection is created only after those three checks pass. An invoice
                // rejected afterwards, as a duplicate or for its balance, can therefore leave a
                // collection with no details, which UpdateCobranza reports.
                if (_Cobranza == null)
                    _Cobranza = GetCobranza(IdSucursal);

                CuentaPorCobrarFacade cxcFacade = new CuentaPorCobrarFacade();
                CuentaPorCobrarInfo cxc = cxcFacade.GetDetail(Session.SessionID, comprobante.IdDocumento);
                
                // Duplicates are detected by the receivable's identity, so two rows pointing to
                // the same invoice in one import are rejected rather than combined.
                if (_Cobranza.Details.Where(d => d.IdCuentaPorCobrarTit == cxc.Identity).FirstOrDefault() != null)
                    throw new BusinessException(string.Format("Comprobante {0}-{1} se encuentra dublicado", comprobante.Serie, comprobante.Folio));
                
                // A balance of 500 with a payment of 600 throws, while a payment of 500 is
                // accepted. CobranzaFragua looks for this message text to stop its import.
                if (cxc.Saldo < importe)
                    throw new BusinessException(string.Format("El Comprobante {0}-{1} tiene un saldo menor al del abono", comprobante.Serie, comprobante.Folio));
                
                // Overwritten by each accepted invoice, so the collection keeps the payment terms
                // of the last one added.
                _Cobranza.CondicionesPago = cxc.CondicionesPago;

                CobranzaDetail cobranzaDetail = new CobranzaDetail();
                cobranzaDetail.IdCuentaPorCobrarTit = cxc.Identity;
                cobranzaDetail.FechaCuentaPorCobrar = cxc.FechaSys;
                cobranzaDetail.SetAdded();
                cobranzaDetail.Importe = importe;

                _Cobranza.Details.Add(cobranzaDetail);
            }
            catch (BusinessException exception)
            {
                throw exception;
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al agregar el detalle de la cobranza", exception);
            }
        }

        /// <summary>
        /// Actualiza la cobranza procesada en el middle
        /// </summary>
        protected CobranzaInfo UpdateCobranza(string cobranzaNoDefinida)
        {
            try
            {
                // Only this case includes the accumulated row errors; the empty-details case below
                // does not.
                if (_Cobranza == null)
                    throw new BusinessException("No se han definido la cobranza: "  + cobranzaNoDefinida);

                if (_Cobranza.Details.Count == 0)
                    throw new BusinessException("La cobranza no cuenta con detalles de pago");

                Miratix.Business.Credito.CobranzaFacade facade = new Miratix.Business.Credito.CobranzaFacade();
                // The saved collection returned by the facade is the one the importers read
                // Identity and JSON from.
                return facade.Update(Session.SessionID, _Cobranza);
            }
            catch (BusinessException exception)
            {
                throw exception;
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al guardar la cobranza", exception);
            }
        }

        /// <summary>
        /// Cosnulta un comprobante a partir del folio mas la fecha de carga y el rfc del receptor
        /// </summary>
        public string GetComprobante(string serieFolio, DateTime? fechaDocumento, string rfcReceptor)
        {
            try
            {
                FunctionSQL sql = new FunctionSQL("Accounting", "fxComprobanteSerieFolioFecha", Connection, Transaction);
                sql.Parameters.Add("@SerieFolio", DbType.String).Value = serieFolio;

                // A missing date is sent as DBNull, so the SQL function receives NULL.
                if (fechaDocumento.HasValue)
                    sql.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = fechaDocumento.Value;
                else
                    sql.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = DBNull.Value;

                sql.Parameters.Add("@RfcReceptor", DbType.String).Value = rfcReceptor;

                object result = sql.GetScalar();

                // The function yields one scalar. A DBNull result means no match and becomes null,
                // which the callers record as an invoice not found.
                return result != DBNull.Value ? (string)result : null;
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al consultar el comprobante fiscal", exception);
            }
        }

        public string GetComprobanteByRfcFolio(string rfcReceptor, long folio)
        {
            try
            {
                FunctionSQL sql = new FunctionSQL("Accounting", "fxComprobanteRfcReceptorFolio", Connection, Transaction);
                
                sql.Parameters.Add("@RfcReceptor", DbType.String).Value = rfcReceptor;
                // The numeric folio is bound as Int64 under the @SerieFolio name.
                sql.Parameters.Add("@SerieFolio", DbType.Int64).Value = folio;
                
                object result = sql.GetScalar();

                return result != DBNull.Value ? (string)result : null;
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al consultar el comprobante fiscal", exception);
            }
        }

        public string GetComprobanteByRfcFolioFecha(string rfcReceptor, long folio, DateTime fecha)
        {
            try
            {
                FunctionSQL sql = new FunctionSQL("Accounting", "fxComprobanteFolioFecha", Connection, Transaction);
                sql.Parameters.Add("@Folio", DbType.Int64).Value = folio;
                sql.Parameters.Add("@FechaPago", DbType.DateTime).Value = fecha;
                sql.Parameters.Add("@RfcReceptor", DbType.String).Value = rfcReceptor;
                
                object result = sql.GetScalar();

                return result != DBNull.Value ? (string)result : null;
            }
            catch (BusinessException exception)
            {
                // Only a BusinessException is wrapped here. Other exceptions leave the method
                // unchanged and are wrapped by the importer's outer handler.
                throw new BusinessException("Error al consultar el comprobante fiscal", exception);
            }
        }
        
        public string GetComprobanteByUUID(string uuid)
        {
            try
            {
                FunctionSQL sql = new FunctionSQL("Accounting", "fxComprobanteByUUID", Connection, Transaction);
                
                // The caller passes the UUID already trimmed.
                sql.Parameters.Add("@UUID", DbType.String).Value = uuid;
              
                object result = sql.GetScalar();

                return result != DBNull.Value ? (string)result : null;
            }
            catch (BusinessException exception)
            {
                throw new BusinessException("Error al consultar el comprobante fiscal", exception);
            }
        }
    }
}
