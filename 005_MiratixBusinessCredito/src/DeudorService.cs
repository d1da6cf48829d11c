/*
 * Loads and saves debtors and their child data through "Credit" stored procedures and SQL
 * functions, all run on the connection and transaction given to the constructor. GetDetail fills a
 * DeudorInfo from the base row in ItemInfo, pulls population, taxpayer and debtor-group details
 * through their own services, then loads the per-receipt emails and auto-collection profiles.
 * Update may save the taxpayer first, fills SPUpdate parameters, compares row versions with the
 * stored record and calls base.Update. It then writes the receipt address, business name, email
 * and profile rows and reloads the last two into the returned object. Child lists are synced by
 * their State text: DELETED rows call a DEL procedure, ADDED or MODIFIED rows call an UPD
 * procedure. Most methods wrap failures in BusinessException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Kernel.Common;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// ItemInfo, SPUpdate, SessionID, Connection and Transaction come from
    /// CatalogService&lt;DeudorInfo&gt;, which the constructor initializes with "Credit" and
    /// "Deudores".
    /// </summary>
    public class DeudorService : CatalogService<DeudorInfo>
    {

        // Método que actualiza los correos por comprobante del deudor
        #region UpdateComprobantesCorreos

        public void UpdateComprobantesCorreos(int IdDeudor, DeudorInfo Deudor)
        {
            try
            {
                // Deletes run before upserts, so a receipt type removed and re-added in one save
                // is first deleted and then written again by the UPD pass. Only rows with ID > 0,
                // meaning rows that came from the database, are deleted; a row added and removed
                // before saving is skipped.
                Deudor.ComprobantesCorreos.FindAll(i => i.State == "DELETED" && i.ID > 0).ForEach(
                    i =>
                    {
                        // Se asignan los datos del SP			
                        StoredProcedure SPDeudoresCorreos = new StoredProcedure("Credit", "DeudoresCorreosDEL", this.Connection, this.Transaction);
                        // COMMENT: Store patameters
                        SPDeudoresCorreos.Parameters.Add("@IdDeudor", DbType.Int32).Value = IdDeudor;
                        // Rows are keyed by debtor and receipt type, not by the row ID, so one
                        // debtor has at most one email entry per receipt type at the procedure
                        // level.
                        SPDeudoresCorreos.Parameters.Add("@IdComprobanteTipo", DbType.Int32).Value = i.IdComprobanteTipo;

                        // Se realiza la ejecución del resultado
                        SPDeudoresCorreos.Execute();
                    });

                // ADDED and MODIFIED share the same UPD procedure; rows in any other state cause
                // no database call.
                Deudor.ComprobantesCorreos.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED").ForEach(
                    i =>
                    {
                        // Se asignan los datos del SP			
                        StoredProcedure SPDeudoresCorreos = new StoredProcedure("Credit", "DeudoresCorreosUPD", this.Connection, this.Transaction);
                        // COMMENT: Store patameters
                        SPDeudoresCorreos.Parameters.Add("@IdDeudor", DbType.Int32).Value = IdDeudor;
                        SPDeudoresCorreos.Parameters.Add("@IdComprobanteTipo", DbType.Int32).Value = i.IdComprobanteTipo;
                        SPDeudoresCorreos.Parameters.Add("@Correo", DbType.String).Value = i.Correo;

                        // Se realiza la ejecución del resultado
                        SPDeudoresCorreos.Execute();
                    });
            }
            catch (Exception ex)
            {
                // The first failing row stops the loop; rows already executed are not undone by
                // this method.
                throw new BusinessException("Error al guardar los correos por comprobante del deudor: " + IdDeudor.ToString(), ex);
            }
        }

        #endregion

        public void UpdateAutoCobrosTipos(int idDeudor, DeudorInfo deudor)
        {
            try
            {

                // Unlike the email sync, deletions are not filtered by ID, so every DELETED
                // profile calls the DEL procedure even if it was never saved.
                deudor.PerfilesAutoCobro.FindAll(i => i.State == "DELETED").ForEach(
                        i =>
                        {
                            var sp = new StoredProcedure("Credit", "DeudoresAutoCobrosTiposDEL", this.Connection, this.Transaction);
                            sp.Parameters.Add("@IdDeudor", DbType.Int32).Value = idDeudor;
                            sp.Parameters.Add("@IdPerfilAutoCobroTipo", DbType.Int32).Value = i.IdPerfilAutoCobro;
                            sp.Execute();
                        });

                deudor.PerfilesAutoCobro.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED").ForEach(
                        i =>
                        {
                            var sp = new StoredProcedure("Credit", "DeudoresAutoCobrosTiposUPD", this.Connection, this.Transaction);
                            // @ID is InputOutput and seeded with 0, but the value the procedure
                            // returns is not read back into the profile.
                            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput ).Value = 0;
                            sp.Parameters.Add("@IdDeudor", DbType.Int32).Value = idDeudor;
                            sp.Parameters.Add("@IdPerfilAutoCobroTipo", DbType.Int32).Value = i.IdPerfilAutoCobro;
                            sp.Execute();
                        });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los perfiles de autocobranza: " + idDeudor.ToString(), ex);
            }
        }

        /// <summary>
        /// A nonzero idDeudor targets the debtor's loan debt; otherwise the amount goes to the
        /// group. For example idDeudor 0 with idGrupoDeudor 7 runs
        /// GruposDeudoresAdeudoPrestamoAfectar for group 7. The amount is passed unchanged.
        /// </summary>
        public void AfectaAdeudoPrestamo(ImporteCalculado importePerfil)
        {
            try
            {
                if (importePerfil.idDeudor != 0)
                {
                    StoredProcedure SPDeudoresCorreos = new StoredProcedure("Credit", "DeudoresAdeudoPrestamoAfectar", this.Connection, this.Transaction);
                    // Store patameters
                    SPDeudoresCorreos.Parameters.Add("@IdDeudor", DbType.Int32).Value = importePerfil.idDeudor;
                    SPDeudoresCorreos.Parameters.Add("@Importe", DbType.Decimal).Value = importePerfil.importeCalculado;
                    // Se realiza la ejecución del resultado
                    SPDeudoresCorreos.Execute();
                }
                else
                {
                    StoredProcedure spGruposDeudores = new StoredProcedure("Credit", "GruposDeudoresAdeudoPrestamoAfectar", this.Connection, this.Transaction);
                    // Store patameters
                    spGruposDeudores.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = importePerfil.idGrupoDeudor;
                    spGruposDeudores.Parameters.Add("@Importe", DbType.Decimal).Value = importePerfil.importeCalculado;
                    // Se realiza la ejecución del resultado
                    spGruposDeudores.Execute();
                }

            }
            catch (Exception ex)
            {
                // The message names no debtor or group, but the original exception is kept as the
                // inner exception.
                throw new BusinessException("Error al afectar AdeudoPrestamo", ex);
            }
        }

        #region Métodos

        /// <summary>
        /// Replaces Deudor.ComprobantesCorreos with a fresh list built from fxDeudoresCorreos rows,
        /// so any unsaved State flags on the old list are lost.
        /// </summary>
        private void LoadComprobantesCorreos(int IdDeudor, DeudorInfo Deudor)
        {
            DataTable dtComprobantesCorreos = new DataTable();
            try
            {
                FunctionSQL fDeudoresCorreos = new FunctionSQL("Credit", "fxDeudoresCorreos", this.Connection, this.Transaction);
                // COMMENT: Store patameters
                fDeudoresCorreos.Parameters.Add("@IdDeudor", DbType.Int32).Value = IdDeudor;
                dtComprobantesCorreos = fDeudoresCorreos.GetTable();

                // Row-to-object mapping is done by the ToList<ComprobanteCorreo> extension over
                // the table's columns.
                Deudor.ComprobantesCorreos = dtComprobantesCorreos.ToList<ComprobanteCorreo>();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los correos del deudor.", ex);
            }
        }

        /// <summary>
        /// Runs one function call for the profile ids and then one GetDetail per row. With 3 rows
        /// that is 1 table query plus 3 detail loads, each through a new PerfilAutoCobroTipoService
        /// on the same connection and transaction.
        /// </summary>
        private void LoadAutoCobrosTipos(int IdDeudor, DeudorInfo deudor)
        {
            try
            {

                FunctionSQL fDeudoresAutoCobrosTipos = new FunctionSQL("Credit", "fxDeudoresAutoCobrosTipos", this.Connection, this.Transaction);
                fDeudoresAutoCobrosTipos.Parameters.Add("@IdDeudor", DbType.Int32).Value = IdDeudor;
                var dtAutoCobrosTipos = new DataTable();
                dtAutoCobrosTipos = fDeudoresAutoCobrosTipos.GetTable();
                int id = 0;
                var perfiles = new List<DeudorPerfilAutocobro>();
                foreach (DataRow dr in dtAutoCobrosTipos.Rows)
                {
                    // A direct cast, so a NULL or non-int IdPerfilAutoCobroTipo throws and is
                    // wrapped below.
                    id = (int)dr["IdPerfilAutoCobroTipo"];
                    PerfilAutoCobroTipoService perfilService = new PerfilAutoCobroTipoService(SessionID, Connection, Transaction);
                    PerfilAutoCobroTipoInfo perfilInfo = new PerfilAutoCobroTipoInfo();
                    perfilService.GetDetail(id, perfilInfo, false);
                    var perfil = new DeudorPerfilAutocobro();
                    perfil.IdPerfilAutoCobro = id;
                    perfil.Perfil = perfilInfo;
                    perfiles.Add(perfil);
                }
                // The list is assigned only after every row has loaded, so a failure part way
                // leaves the debtor's previous PerfilesAutoCobro unchanged.
                deudor.PerfilesAutoCobro = perfiles;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los perfiles de autocobranza.", ex);
            }
        }

        /// <summary>
        /// Returns an empty list when the function yields no rows; any failure surfaces as
        /// BusinessException, not as null.
        /// </summary>
        public System.Collections.Generic.List<DeudorItem> LoadBloqueados(int IdEmpresa, DateTime Fecha)
        {
            var deudores = new System.Collections.Generic.List<DeudorItem>();
            try
            {
                var fxConceptos = new FunctionSQL("Credit", "fxDeudoresBloqueadosList", this.Connection, this.Transaction);

                fxConceptos.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                // The date is sent as short-date text, so the time of day is dropped and the text
                // follows the current culture's short date pattern before the provider converts it
                // to DateTime.
                fxConceptos.Parameters.Add("@Fecha", DbType.DateTime).Value = Fecha.ToShortDateString();

                var result = fxConceptos.GetTable();

                deudores = result.ToList<DeudorItem>();

                return deudores;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar los deudores bloqueados", ex);
            }
        }

        /// <summary>
        /// Removes the debtor's block for the given date; the date goes through the same short-date
        /// text conversion as LoadBloqueados.
        /// </summary>
        public void Desbloquear(int IdDeudor, DateTime Fecha)
        {
            try
            {
                // Se asignan los datos del SP			
                StoredProcedure DeudoresDesbloquear = new StoredProcedure("Credit", "DeudoresBloqueadosDEL", this.Connection, this.Transaction);
                // Store patameters
                DeudoresDesbloquear.Parameters.Add("@IdDeudor", DbType.Int32).Value = IdDeudor;
                DeudoresDesbloquear.Parameters.Add("@Fecha", DbType.DateTime).Value = Fecha.ToShortDateString();

                // Se realiza la ejecución del resultado
                DeudoresDesbloquear.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al desbloquear al deudor: " + IdDeudor.ToString(), ex);
            }
        }


        #region Constructores

        /// <summary>
        /// Constructor del servicio con información de la sesión, la conexión y la transacción
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión</param>
        /// <param name="connection">Conexión a la base de datos</param>
        /// <param name="transaction">Transacción</param>
        public DeudorService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "Deudores", sessionID)
        {
            // Asignando propiedades
            this.Connection = connection;
            // The shorter constructors chain down to this one. Omitted arguments become null for
            // the connection and transaction and Guid.Empty for the session, as in the internal
            // parameterless constructor.
            this.Transaction = transaction;
        }


        /// <summary>
        /// Constructor del servicio con información de la sesión y la conexión
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión</param>
        /// <param name="connection">Conexión a la base de datos</param>
        public DeudorService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }


        /// <summary>
        /// Constructor del servicio con información de la sesión
        /// </summary>
        /// <param name="sessionID">Identificador de la sesión</param>
        public DeudorService(Guid sessionID)
            : this(sessionID, null)
        {
        }


        /// <summary>
        /// Constructor de la clase sin sesión
        /// </summary>
        internal DeudorService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region GetDetail

        /// <summary>
        /// Obtiene la información de un elemento
        /// </summary>
        /// <param name="idDeudor">Identificador del elemento</param>
        /// <param name="deudor">Deudor que se va a poblar</param>
        /// <param name="checkStatus">Valor que indica si se verifica el estatus del elemento (Especifica si el elemento se bloquea al accesarlo)</param>
        public override void GetDetail(int idDeudor, DeudorInfo deudor, bool checkStatus)
        {
            // Poblando información general y control de concurrencia
            base.GetDetail(idDeudor, deudor, checkStatus);
            // Poblando información específica del objeto

            deudor.Nombre = this.ItemInfo["Nombre"].ToString();
            // Columns read with a direct cast (int, decimal, bool, byte[]) throw on DBNull.
            // Columns read with ToString yield an empty string on DBNull. The receipt address,
            // business name and payment method are also guarded explicitly.
            deudor.IdGrupoDeudor = (int)this.ItemInfo["IdGrupoDeudor"];
            deudor.TipoDeudor = this.ItemInfo["TipoDeudor"].ToString();
            deudor.IdReferencia = (int)this.ItemInfo["IdReferencia"];
            deudor.CodigoReferencia = this.ItemInfo["CodigoReferencia"].ToString();
            deudor.CondicionesPago = this.ItemInfo["CondicionesPago"].ToString();
            deudor.AdeudoCredito = (decimal)this.ItemInfo["AdeudoCredito"];
            deudor.AdeudoPrestamo = (decimal)this.ItemInfo["AdeudoPrestamo"];
            deudor.IdNotaTipo = (int)this.ItemInfo["IdNotaTipo"];
            deudor.LimiteCredito = (decimal)this.ItemInfo["LimiteCredito"];
            deudor.DiasCredito = (int)this.ItemInfo["DiasCredito"];
            deudor.IdFormaPago = (int)this.ItemInfo["IdFormaPago"];
            deudor.CuentaPago = this.ItemInfo["CuentaPago"].ToString();
            deudor.IdCuenta = (int)this.ItemInfo["IdCuenta"];
            deudor.Facturable = (bool)this.ItemInfo["Facturable"];
            deudor.DesgloseIEPS = (bool)this.ItemInfo["DesgloseIEPS"];
            deudor.IdCFDSerie = (int)this.ItemInfo["IdCFDSerie"];
            deudor.IdComprobanteAddenda = (int)this.ItemInfo["IdComprobanteAddenda"];
            deudor.IdComprobanteDestino = (int)this.ItemInfo["IdComprobanteDestino"];
            deudor.GLN = this.ItemInfo["GLN"].ToString();
            deudor.GLNTienda = this.ItemInfo["GLNTienda"].ToString();
            deudor.GLNComprador = this.ItemInfo["GLNComprador"].ToString();
            deudor.NumProveedor = this.ItemInfo["NumProveedor"].ToString();
            // New DomicilioComprobanteInfo and RazonSocialComprobanteInfo objects replace any the
            // caller had set before GetDetail.
            deudor.DomicilioComprobante = new DomicilioComprobanteInfo();
            deudor.DomicilioComprobante.DomicilioFiscal = this.ItemInfo["DomicilioFiscal"] == DBNull.Value ? "" : this.ItemInfo["DomicilioFiscal"].ToString();
            deudor.DomicilioComprobante.DomicilioSucursal = this.ItemInfo["DomicilioSucursal"] == DBNull.Value ? "" : this.ItemInfo["DomicilioSucursal"].ToString();
            deudor.RazonSocialComprobante = new RazonSocialComprobanteInfo();
            deudor.RazonSocialComprobante.RazonSocial = this.ItemInfo["RazonSocial"] == DBNull.Value ? "" : this.ItemInfo["RazonSocial"].ToString();
            deudor.MetodoPago = this.ItemInfo["MetodoPago"] == DBNull.Value ? "" : this.ItemInfo["MetodoPago"].ToString();
            // RV holds the stored row version bytes that Update compares to detect a concurrent
            // change.
            deudor.RV = (Byte[])this.ItemInfo["RV"];
            // The address is written into the existing Domicilio object rather than a new one.
            deudor.Domicilio.Calle = this.ItemInfo["Calle"].ToString();
            deudor.Domicilio.Cruce1 = this.ItemInfo["Cruce1"].ToString();
            deudor.Domicilio.Cruce2 = this.ItemInfo["Cruce2"].ToString();
            deudor.Domicilio.NumeroExterior = this.ItemInfo["NumExt"].ToString();
            deudor.Domicilio.NumeroInterior = this.ItemInfo["NumInt"].ToString();
            deudor.Domicilio.Colonia = this.ItemInfo["Colonia"].ToString();
            deudor.Domicilio.CodigoPostal = this.ItemInfo["CP"].ToString();
            deudor.Domicilio.Colonia = this.ItemInfo["Colonia"].ToString();
            deudor.Domicilio.IdPoblacion = (int)this.ItemInfo["IdPoblacion"];
            // Population detail is only loaded for a positive id; otherwise Domicilio.Poblacion is
            // left as it was.
            if (deudor.Domicilio.IdPoblacion > 0)
            {
                PoblacionService poblacionService = new PoblacionService(this.SessionID, this.Connection, this.Transaction);
                poblacionService.GetDetail(deudor.Domicilio.IdPoblacion, deudor.Domicilio.Poblacion, false);
            }
            deudor.IdContribuyente = (int)this.ItemInfo["IdContribuyente"];
            if (deudor.IdContribuyente > 0)
            {
                ContribuyenteService constribuyenteService = new ContribuyenteService(this.SessionID, this.Connection, this.Transaction);
                constribuyenteService.GetDetail(deudor.IdContribuyente, deudor.Contribuyente, false);
            }
            // The group's own taxpayer is loaded only when the group id and the group's
            // IdContribuyente are both positive, giving up to two extra service calls.
            if (deudor.IdGrupoDeudor > 0)
            {
                GrupoDeudorService grupoDetudorservice = new GrupoDeudorService(this.SessionID, this.Connection, this.Transaction);
                grupoDetudorservice.GetDetail(deudor.IdGrupoDeudor, deudor.GrupoDeudor, false);
                if (deudor.GrupoDeudor.IdContribuyente > 0)
                {
                    ContribuyenteService constribuyenteService = new ContribuyenteService(this.SessionID, this.Connection, this.Transaction);
                    constribuyenteService.GetDetail(deudor.GrupoDeudor.IdContribuyente, deudor.GrupoDeudor.Contribuyente, false);
                }
            }
            deudor.FacturacionCategorizada = (bool)this.ItemInfo["FacturacionCategorizada"];
            deudor.AdministraSaldo = (bool)this.ItemInfo["AdministraSaldo"];

            // Se obtienen los correos por comprobante del deudor
            LoadComprobantesCorreos(deudor.Identity, deudor);

            // Both child lists are loaded last, keyed by the Identity the object holds after
            // base.GetDetail.
            LoadAutoCobrosTipos(deudor.Identity, deudor);
        }

        #endregion

        #region Update

        /// <summary>
        /// Actualiza en base de datos el deudor
        /// </summary>
        /// <param name="deudor">Deudor que se va a actualizar</param>
        /// <returns>Deudor actualizado</returns>
        public override DeudorInfo Update(DeudorInfo deudor)
        {
            DeudorInfo deudor2;

            // A billable debtor's taxpayer is saved first so the Identity it gets can be sent as
            // @IdContribuyente. Its Code is set from the RFC, and IdContribuyenteOrigen is set to
            // 3 for every taxpayer saved here.
            if (deudor.Facturable)
            {
                //Generar el contribuyente
                ContribuyenteService service = new ContribuyenteService(this.SessionID, this.Connection, this.Transaction);
                deudor.Contribuyente.Code = deudor.Contribuyente.RFC;
                deudor.Contribuyente.IdContribuyenteOrigen = 3;

                // Añadiendo los datos de configuración adicionales
                deudor.Contribuyente.IdBranch = deudor.IdBranch;
                deudor.Contribuyente.IdCompany = deudor.IdCompany;

                // The object returned by the taxpayer service replaces the one on the debtor
                // before its Identity is copied.
                deudor.Contribuyente = service.Update(deudor.Contribuyente);

                deudor.IdContribuyente = deudor.Contribuyente.Identity;
            }

            #region SP 
            // Parameters are only added here; nothing in this method executes SPUpdate before
            // base.Update is called.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = deudor.Nombre;
            SPUpdate.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = deudor.IdGrupoDeudor;
            SPUpdate.Parameters.Add("@TipoDeudor", DbType.String).Value = deudor.TipoDeudor;
            SPUpdate.Parameters.Add("@IdReferencia", DbType.Int32).Value = deudor.IdReferencia;
            SPUpdate.Parameters.Add("@CodigoReferencia", DbType.String).Value = deudor.CodigoReferencia;
            SPUpdate.Parameters.Add("@IdNotaTipo", DbType.Int32).Value = deudor.IdNotaTipo;
            SPUpdate.Parameters.Add("@CondicionesPago", DbType.String).Value = deudor.CondicionesPago;
            SPUpdate.Parameters.Add("@AdeudoPrestamo", DbType.Decimal).Value = deudor.AdeudoPrestamo;
            SPUpdate.Parameters.Add("@LimiteCredito", DbType.Decimal).Value = deudor.LimiteCredito;
            SPUpdate.Parameters.Add("@IdFormaPago", DbType.Int32).Value = deudor.IdFormaPago;
            SPUpdate.Parameters.Add("@CuentaPago", DbType.String).Value = deudor.CuentaPago;
            SPUpdate.Parameters.Add("@DiasCredito", DbType.Int32).Value = deudor.DiasCredito;
            SPUpdate.Parameters.Add("@Facturable", DbType.Boolean).Value = deudor.Facturable;
            SPUpdate.Parameters.Add("@IdContribuyente", DbType.Int32).Value = deudor.IdContribuyente;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = deudor.IdCuenta;
            SPUpdate.Parameters.Add("@DesgloseIEPS", DbType.Int32).Value = deudor.DesgloseIEPS;
            SPUpdate.Parameters.Add("@IdCFDSerie", DbType.Int32).Value = deudor.IdCFDSerie;
            SPUpdate.Parameters.Add("@IdComprobanteAddenda", DbType.Int32).Value = deudor.IdComprobanteAddenda;
            SPUpdate.Parameters.Add("@IdComprobanteDestino", DbType.Int32).Value = deudor.IdComprobanteDestino;
            SPUpdate.Parameters.Add("@GLN", DbType.String).Value = deudor.GLN;
            SPUpdate.Parameters.Add("@GLNTienda", DbType.String).Value = deudor.GLNTienda;
            SPUpdate.Parameters.Add("@GLNComprador", DbType.String).Value = deudor.GLNComprador;
            SPUpdate.Parameters.Add("@NumProveedor", DbType.String).Value = deudor.NumProveedor;
            SPUpdate.Parameters.Add("@Calle", DbType.String).Value = deudor.Domicilio.Calle;
            SPUpdate.Parameters.Add("@Cruce1", DbType.String).Value = deudor.Domicilio.Cruce1;
            SPUpdate.Parameters.Add("@Cruce2", DbType.String).Value = deudor.Domicilio.Cruce2;
            SPUpdate.Parameters.Add("@NumExt", DbType.String).Value = deudor.Domicilio.NumeroExterior;
            SPUpdate.Parameters.Add("@NumInt", DbType.String).Value = deudor.Domicilio.NumeroInterior;
            SPUpdate.Parameters.Add("@Colonia", DbType.String).Value = deudor.Domicilio.Colonia;
            SPUpdate.Parameters.Add("@CP", DbType.String).Value = deudor.Domicilio.CodigoPostal;
            SPUpdate.Parameters.Add("@IdPoblacion", DbType.Int32).Value = deudor.Domicilio.IdPoblacion;
            SPUpdate.Parameters.Add("@FacturacionCategorizada", DbType.Boolean).Value = deudor.FacturacionCategorizada;
            SPUpdate.Parameters.Add("@AdministraSaldo", DbType.Boolean).Value = deudor.AdministraSaldo;
            // MetodoPago is the only string parameter mapped from null to an empty string; the
            // others are passed as they are.
            SPUpdate.Parameters.Add("@MetodoPago", DbType.String).Value = deudor.MetodoPago == null ? "" : deudor.MetodoPago;

            #endregion

            /*
             * Se añade validación de concurrencia para deudores
             * Se asume como la ultima integridad la que se encuentra
             * en base de datos
             */
            if (deudor.Identity != 0)
            {
                // An existing debtor (Identity not 0) is reloaded in full, including related
                // services and child lists, into a temporary object. New debtors skip the check.
                DeudorInfo deudorTmp = new DeudorInfo();
                this.GetDetail(deudor.Identity, deudorTmp, false);
                // Compares the first 8 bytes of the stored RV with the caller's RV; any difference
                // throws before base.Update. By then the taxpayer update above has already run for
                // a billable debtor.
                for (int i = 0; i < 8; i++)
                {
                    if (deudorTmp.RV[i] != deudor.RV[i])
                        throw new BusinessException("El deudor ya ha sido modificado por otro proceso, refresque la información nuevamente");
                }
            }

            // Almacenando el objeto e insertando en el log general
            deudor2 = base.Update(deudor);


            // Se guarda la información del domicilio para el comprobante
            deudor.DomicilioComprobante.IdDeudor = deudor2.Identity;
            // The address and business name are saved for every update, even when both are empty
            // strings from GetDetail's DBNull mapping.
            UpdateDomicilioComprobante(deudor.DomicilioComprobante);

            // Se guarda la información de la razon social para el comprobante
            deudor.RazonSocialComprobante.IdDeudor = deudor2.Identity;
            UpdateRazonSocilaComprobante(deudor.RazonSocialComprobante);

            // Se guardan los correos por comprobante del deudor
            UpdateComprobantesCorreos(deudor2.Identity, deudor);

            //recargar informacion de los correos por comprobante
            LoadComprobantesCorreos(deudor2.Identity, deudor2);


            // Profiles are synced after the emails; a failure here leaves the email and address
            // writes already executed.
            UpdateAutoCobrosTipos(deudor2.Identity, deudor);

            LoadAutoCobrosTipos(deudor2.Identity, deudor2);



            return deudor2;
        }

        #endregion

        /// <summary>
        /// Actualización del domicilio para comprobantes
        /// </summary>
        /// <param name="domicilioComprobante">objeto domicilio comprobante</param>
        public void UpdateDomicilioComprobante(DomicilioComprobanteInfo domicilioComprobante)
        {

            // The debtor id is sent as @ID with type Int64 even though IdDeudor is read from an
            // int-sized id elsewhere.
            try
            {
                // Se asignan los datos del SP			
                StoredProcedure SPDomicilioDeudoresUPD = new StoredProcedure("Credit", "DomiciliosComprobantesUPD", this.Connection, this.Transaction);
                // Store patameters
                SPDomicilioDeudoresUPD.Parameters.Add("@ID", DbType.Int64).Value = domicilioComprobante.IdDeudor;
                SPDomicilioDeudoresUPD.Parameters.Add("@DomicilioFiscal", DbType.String).Value = domicilioComprobante.DomicilioFiscal;
                SPDomicilioDeudoresUPD.Parameters.Add("@DomicilioSucursal", DbType.String).Value = domicilioComprobante.DomicilioSucursal;
                // Se realiza la ejecución del resultado
                SPDomicilioDeudoresUPD.Execute();
            }
            catch (Exception)
            {
                // The original exception is not attached, so callers see only this message.
                throw new BusinessException("Error al guardar el domicilio");
            }
        }

        /// <summary>
        /// Actualización de la Razon Social para comprobantes
        /// </summary>
        /// <param name="razoSocialComprobante">Objeto de tipo RazonSocialComprobante</param>
        public void UpdateRazonSocilaComprobante(RazonSocialComprobanteInfo razoSocialComprobante)
        {
            try
            {
                // Se asignan los datos del SP			
                StoredProcedure SPRazonSocialDeudoresUPD = new StoredProcedure("Credit", "RazonSocialComprobantesUPD", this.Connection, this.Transaction);
                // Store patameters
                SPRazonSocialDeudoresUPD.Parameters.Add("@ID", DbType.Int64).Value = razoSocialComprobante.IdDeudor;
                SPRazonSocialDeudoresUPD.Parameters.Add("@RazonSocial", DbType.String).Value = razoSocialComprobante.RazonSocial;
                // Se realiza la ejecución del resultado
                SPRazonSocialDeudoresUPD.Execute();
            }
            catch (Exception ex)
            {
                // Unlike the address save, the underlying exception is kept as the inner
                // exception.
                throw new BusinessException("Error al guardar la roazon social", ex);
            }
        }

        /// <summary>
        /// Blocks the company's debtors for the given date in one procedure call; unlike
        /// LoadBloqueados and Desbloquear, the full DateTime is passed, including time.
        /// </summary>
        public void BloquearDeudores(DateTime Fecha, int IdEmpresa)
        {
            try
            {
                // Se asignan los datos del SP			
                StoredProcedure DeudoresBloqueoUPD = new StoredProcedure("Credit", "DeudoresBloqueoUPD", this.Connection, this.Transaction);
                // Store patameters
                DeudoresBloqueoUPD.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                DeudoresBloqueoUPD.Parameters.Add("@Fecha", DbType.DateTime).Value = Fecha;

                // Se realiza la ejecución del resultado
                DeudoresBloqueoUPD.Execute();
            }
            catch (Exception)
            {
                // The original exception is not attached to the BusinessException.
                throw new BusinessException("Error al intentar bloquear a los deudores ");
            }
        }

        #region Validaciones

        /// <summary>
        /// Realiza las validaciones generales del deudor
        /// </summary>
        /// <param name="deudor">Deudor a validar</param>
        /// <returns>Verdadero si la validación es exitosa</returns>
        protected override bool ValidateInfo(DeudorInfo deudor)
        {
            bool validate;

            // No debtor-specific rules are added; the result is exactly the base validation.
            validate = base.ValidateInfo(deudor);

            return validate;
        }

        #endregion

        public override DeudorInfo Create()
        {
            // Returns a new DeudorInfo with default values for the catalog base to fill.
            return new DeudorInfo();
        }

        #endregion

    }
}
