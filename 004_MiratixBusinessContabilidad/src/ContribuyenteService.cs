/*
 * Persists taxpayer records of the "Contribuyentes" catalog and runs the checks around them: RFC
 * lookups through the company's PAC, verification logging, EFO list lookups and per-voucher-type
 * e-mails. GetDetail and Update map the catalog columns plus the embedded address; Update then
 * saves the e-mail list and reloads it, and GetDetail reloads it too, so a loaded or saved item
 * carries the e-mails as stored. Each helper builds its StoredProcedure or FunctionSQL on this
 * service's Connection and Transaction, so the work joins the caller's transaction when one is
 * given, and failures are reported as BusinessException.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Utils;
using Miratix.Kernel.General;
using Miratix.Kernel.Common;

namespace Miratix.Business.Contabilidad
{
    public class ContribuyenteService : CatalogService<ContribuyenteInfo>
    {
        #region Constructors

        #region SessionID&Connection&Transaction
        public ContribuyenteService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Accounting", "Contribuyentes", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        #endregion

        #region SessionID&Connection
        public ContribuyenteService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }
        #endregion

        #region SessionID
        public ContribuyenteService(Guid sessionID)
            : this(sessionID, null)
        { }
        #endregion

        #region Internal
        internal ContribuyenteService()
            : this(Guid.Empty)
        { }
        #endregion
        

        #endregion

        /// <summary>
        /// After the base load, copies columns from ItemInfo: text through ToString, so DBNull
        /// becomes empty, and ids through unboxing Int32 casts, which need non-null integer
        /// columns. It writes into the Domicilio the item already holds, so the item must come from
        /// the constructor or Create. Population and settlement objects are resolved from their
        /// services' caches only for ids above 0; otherwise they keep whatever Domicilio had. The
        /// e-mail list is then replaced, keyed by contribuyente.Identity rather than the
        /// idContribuyente argument.
        /// </summary>
        public override void GetDetail(int idContribuyente, ContribuyenteInfo contribuyente, bool checkStatus)
        {
            base.GetDetail(idContribuyente, contribuyente, checkStatus);
            contribuyente.IdContribuyenteOrigen = (Int32)ItemInfo["IdContribuyenteOrigen"];
            contribuyente.RFC = ItemInfo["RFC"].ToString();
            contribuyente.RazonSocial = ItemInfo["RazonSocial"].ToString();
            contribuyente.Domicilio.Calle = ItemInfo["Calle"].ToString();
            contribuyente.Domicilio.NumeroExterior = ItemInfo["NumExt"].ToString();
            contribuyente.Domicilio.NumeroInterior = ItemInfo["NumInt"].ToString();
            contribuyente.Domicilio.IdAsentamientoHumano = (Int32)ItemInfo["IdAsentamientoHumano"];
            contribuyente.Domicilio.Colonia = ItemInfo["Colonia"].ToString();
            contribuyente.Domicilio.CodigoPostal = ItemInfo["CP"].ToString();
            contribuyente.Domicilio.IdPoblacion = (Int32)ItemInfo["IdPoblacion"];
            contribuyente.Correo = ItemInfo["Correo"].ToString();
            contribuyente.IdUsoCFDI = (int)ItemInfo["IdUsoCFDI"];
            contribuyente.ClaveUsoCFDI = ItemInfo["ClaveUsoCFDI"].ToString();
            contribuyente.IdCuenta = (int)ItemInfo["IdCuenta"];


            if (contribuyente.Domicilio.IdPoblacion > 0)
            {
                PoblacionService svcPoblacion = new PoblacionService(this.SessionID, this.Connection, this.Transaction);
                contribuyente.Domicilio.Poblacion = svcPoblacion.GetDetailFromCache(contribuyente.Domicilio.IdPoblacion);
            }

            if (contribuyente.Domicilio.IdAsentamientoHumano > 0)
            {
                AsentamientoHumanoService svcAsentamientoHumano = new AsentamientoHumanoService(this.SessionID, this.Connection, this.Transaction);
                contribuyente.Domicilio.AsentamientoHumano = svcAsentamientoHumano.GetDetailFromCache(contribuyente.Domicilio.IdAsentamientoHumano);
            }
            LoadComprobantesCorreos(contribuyente.Identity, contribuyente);
        }

        /// <summary>
        /// Binds the catalog and address fields to SPUpdate, saves through base.Update, then writes
        /// the e-mail changes keyed by the identity of the returned item. Change states are read
        /// from the caller's contribuyente, while the reload fills the returned item, so the
        /// returned item is the one holding the stored list. Only IdUsoCFDI is sent; ClaveUsoCFDI
        /// is not bound.
        /// </summary>
        public override ContribuyenteInfo Update(ContribuyenteInfo contribuyente)
        {
            SPUpdate.Parameters.Add("@IdContribuyenteOrigen", DbType.Int32).Value = contribuyente.IdContribuyenteOrigen;
            SPUpdate.Parameters.Add("@RFC", DbType.String).Value = contribuyente.RFC;
            SPUpdate.Parameters.Add("@RazonSocial", DbType.String).Value = contribuyente.RazonSocial;
            SPUpdate.Parameters.Add("@Calle", DbType.String).Value = contribuyente.Domicilio.Calle;
            SPUpdate.Parameters.Add("@NumExt", DbType.String).Value = contribuyente.Domicilio.NumeroExterior;
            SPUpdate.Parameters.Add("@NumInt", DbType.String).Value = contribuyente.Domicilio.NumeroInterior;
            SPUpdate.Parameters.Add("@IdAsentamientoHumano", DbType.Int32).Value = contribuyente.Domicilio.IdAsentamientoHumano;
            SPUpdate.Parameters.Add("@Colonia", DbType.String).Value = contribuyente.Domicilio.Colonia;
            SPUpdate.Parameters.Add("@CP", DbType.String).Value = contribuyente.Domicilio.CodigoPostal;
            SPUpdate.Parameters.Add("@IdPoblacion", DbType.Int32).Value = contribuyente.Domicilio.IdPoblacion;
            SPUpdate.Parameters.Add("@Correo", DbType.String).Value = contribuyente.Correo;
            SPUpdate.Parameters.Add("@IdUsoCFDI", DbType.Int32).Value = contribuyente.IdUsoCFDI;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = contribuyente.IdCuenta;
            ContribuyenteInfo item = base.Update(contribuyente);
            UpdateComprobantesCorreos(item.Identity,contribuyente);
            LoadComprobantesCorreos(item.Identity, item);

            return item;
        }

       

        /// <summary>
        /// RFC is compared exactly with String.Empty, so whitespace passes, while RazonSocial is
        /// trimmed first, so a name of spaces fails; RazonSocial must not be null, as Trim is
        /// called on it. Both checks run before the base validation.
        /// </summary>
        protected override Boolean ValidateInfo(ContribuyenteInfo contribuyente)
        {
            if (contribuyente.RFC == String.Empty)
                throw new BusinessException("El RFC es un campo requerido.");
            if (contribuyente.RazonSocial.Trim() == String.Empty)
                throw new BusinessException("La rarazón social es requerida.");
            return base.ValidateInfo(contribuyente);
        }

        public override ContribuyenteInfo Create()
        {
            return new ContribuyenteInfo();
        }
        /// <summary>
        /// Returns the rows of the fxUsosCFDI_CBO function for the company; any error is rethrown
        /// as BusinessException keeping the original as inner exception.
        /// </summary>
        public DataTable LoadUsosCFDI(int idEmpresa)
        {
            try
            {
                FunctionSQL spl = new FunctionSQL("Accounting", "fxUsosCFDI_CBO", this.Connection, this.Transaction);
                spl.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                DataTable tblResult = spl.GetTable();
                return tblResult;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de usos de CFDI.", ex);
            }
        }

        /// <summary>
        /// Loads the taxpayer with checkStatus false, then goes from its IdCompany to the cached
        /// company and from the company's IdPac to the cached PAC, and asks
        /// ComprobanteFiscalService.GetTimbrador for an IPAC client. The client logs in under the
        /// company's own RFC with the PAC user, password and login URL, then queries the taxpayer's
        /// RFC. A response starting with "Error" gives false and any other text gives true; either
        /// way the result and raw response are logged with UpdateVerificacion, and any exception,
        /// BusinessExceptions included, is wrapped once more.
        /// </summary>
        public Boolean ConsultarRfcInscrito(int idContribuyente)
        {
            Boolean valido = false;
            try
            {
                ContribuyenteInfo contribuyente = Create();
                GetDetail(idContribuyente, contribuyente, false);

                EmpresaService svcEmpresa = new EmpresaService(SessionID, Connection, Transaction);
                EmpresaInfo empresa = svcEmpresa.GetDetailFromCache(contribuyente.IdCompany);

                PACService svcPAC = new PACService(SessionID, Connection, Transaction);
                PACInfo pac = svcPAC.GetDetailFromCache(empresa.IdPac);

                ComprobanteFiscalService svcComprobanteFiscal = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                IPAC timbrador = svcComprobanteFiscal.GetTimbrador(pac, false);
                timbrador.IniciarSesion(empresa.Contribuyente.RFC,pac.Usuario,pac.Password,pac.UrlLogin);
                String response = timbrador.ConsultaRfcInscrito(contribuyente.RFC,pac.UrlConsultaRfc);
                valido = !response.StartsWith("Error");
                UpdateVerificacion(contribuyente.Identity, valido, response);


            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar el RFC inscrito", ex);
            }
            return valido;
        }

        /// <summary>
        /// Same flow for an RFC that need not belong to a stored taxpayer: the company comes from
        /// idEmpresa and the log entry is keyed by RFC. A BusinessException from any step is
        /// rethrown unchanged; other exceptions are wrapped.
        /// </summary>
        public Boolean ConsultarRfcInscrito(string rfc,int idEmpresa)
        {
            Boolean valido = false;
            try
            {
                EmpresaService svcEmpresa = new EmpresaService(SessionID, Connection, Transaction);
                EmpresaInfo empresa = svcEmpresa.GetDetailFromCache(idEmpresa);

                PACService svcPAC = new PACService(SessionID, Connection, Transaction);
                PACInfo pac = svcPAC.GetDetailFromCache(empresa.IdPac);

                ComprobanteFiscalService svcComprobanteFiscal = new ComprobanteFiscalService(SessionID, Connection, Transaction);
                IPAC timbrador = svcComprobanteFiscal.GetTimbrador(pac, false);
                timbrador.IniciarSesion(empresa.Contribuyente.RFC, pac.Usuario, pac.Password, pac.UrlLogin);
                String response = timbrador.ConsultaRfcInscrito(rfc, pac.UrlConsultaRfc);
                valido = !response.StartsWith("Error");
                UpdateVerificacion(rfc, valido, response);


            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar el RFC inscrito", ex);
            }
            return valido;
        }

        /// <summary>
        /// Inserts one verification row through ContribuyentesVerificacionesINS. Fecha carries only
        /// the date and Hora the full local time: at 14:30 on a given day, Fecha holds that day at
        /// 00:00 and Hora that day at 14:30.
        /// </summary>
        public void UpdateVerificacion(int idContribuyente,Boolean valido,String response)
        {
            try
            {
                StoredProcedure spl = new StoredProcedure("Accounting", "ContribuyentesVerificacionesINS", this.Connection, this.Transaction);
                spl.Parameters.Add("@IdContribuyente",DbType.Int32).Value = idContribuyente;
                spl.Parameters.Add("@Fecha", DbType.DateTime).Value = DateTime.Now.Date;
                spl.Parameters.Add("@Hora", DbType.DateTime).Value = DateTime.Now;
                spl.Parameters.Add("@Valido", DbType.Boolean).Value = valido;
                spl.Parameters.Add("@Response", DbType.String).Value = response;
                spl.Execute();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al verificar el rfc del contribuyente", ex);
            }
        }

        public void UpdateVerificacion(string rfc, Boolean valido, String response)
        {
            try
            {
                StoredProcedure spl = new StoredProcedure("Accounting", "ContribuyentesVerificacionesINS", this.Connection, this.Transaction);
                spl.Parameters.Add("@RFC", DbType.String).Value = rfc;
                spl.Parameters.Add("@Fecha", DbType.DateTime).Value = DateTime.Now.Date;
                spl.Parameters.Add("@Hora", DbType.DateTime).Value = DateTime.Now;
                spl.Parameters.Add("@Valido", DbType.Boolean).Value = valido;
                spl.Parameters.Add("@Response", DbType.String).Value = response;
                spl.Execute();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al verificar el rfc del contribuyente", ex);
            }
        }


        /// <summary>
        /// Returns the table of fxContribuyentesVerificaciones, opened in the "Credit" area rather
        /// than "Accounting", with no parameters.
        /// </summary>
        public DataTable LoadContribuyenteVerificar()
        {
            try
            {
                FunctionSQL spl = new FunctionSQL("Credit", "fxContribuyentesVerificaciones", this.Connection, this.Transaction);
                return spl.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar los contribuyentes", ex);
            }
        }

        /// <summary>
        /// Like LoadContribuyenteVerificar, but returns fxContribuyentesVerificacionesRFC from the
        /// "Credit" area.
        /// </summary>
        public DataTable LoadRfcVerfiicar()
        {
            try
            {
                FunctionSQL spl = new FunctionSQL("Credit", "fxContribuyentesVerificacionesRFC", this.Connection, this.Transaction);
                return spl.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar el RFC de los contribuyentes", ex);
            }
        }

        /// <summary>
        /// Returns the scalar of fxContribuyenteIsValido as a Boolean; a null or DBNull scalar
        /// makes the cast throw, which surfaces as BusinessException.
        /// </summary>
        public Boolean IsContribuyenteValidoRFC(int idContribuyente)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("Accounting", "fxContribuyenteIsValido", this.Connection, this.Transaction);
                function.Parameters.Add("@IdContribuyente",DbType.Int32).Value = idContribuyente;

                return (Boolean)function.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar el contribuyente", ex);
            }
        }

        /// <summary>
        /// Applies the list's change states in two passes. First each DELETED entry with ID above 0
        /// is removed by taxpayer and IdComprobanteTipo, while DELETED entries with ID 0 or less
        /// are skipped; then each ADDED or MODIFIED entry is written through
        /// ContribuyentesCorreosUPD. States compare case-sensitively and other states are ignored.
        /// Because deletes run first, a list holding type 1 as DELETED with ID 5 and type 1 as
        /// ADDED ends with the new address stored for type 1. A failure stops the remaining rows
        /// and is wrapped with the taxpayer id.
        /// </summary>
        public void UpdateComprobantesCorreos(int IdContribuyente, ContribuyenteInfo Contribuyente)
        {
            try
            {

                Contribuyente.ComprobantesCorreos.FindAll(i=>i.State == "DELETED" && i.ID > 0).ForEach(i=>
                {
                    StoredProcedure spl = new StoredProcedure("Accounting","ContribuyentesCorreosDEL",Connection,Transaction);
                    spl.Parameters.Add("@IdContribuyente", DbType.Int32).Value = IdContribuyente;
                    spl.Parameters.Add("@IdComprobanteTipo", DbType.Int32).Value = i.IdComprobanteTipo;
                    spl.Execute();
                });

                Contribuyente.ComprobantesCorreos.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED").ForEach(i =>
                {
                    StoredProcedure spl = new StoredProcedure("Accounting","ContribuyentesCorreosUPD",Connection,Transaction);
                    spl.Parameters.Add("@IdContribuyente", DbType.Int32).Value = IdContribuyente;
                    spl.Parameters.Add("@IdComprobanteTipo", DbType.Int32).Value = i.IdComprobanteTipo;
                    spl.Parameters.Add("@Correo", DbType.String).Value = i.Correo;
                    spl.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los correos por comprobante del contribuyente: " + IdContribuyente.ToString(), ex);
            }
        }

        /// <summary>
        /// Replaces the item's e-mail list with the rows of fxContribuyentesCorreos converted by
        /// ToList&lt;ComprobanteCorreo&gt;; if the query or conversion fails, the list is left as
        /// it was and a BusinessException is thrown.
        /// </summary>
        private void LoadComprobantesCorreos(int IdContribuyente, ContribuyenteInfo Contribuyente)
        {
            DataTable tbl = new DataTable();
            try
            {
                FunctionSQL fnc = new FunctionSQL("Accounting","fxContribuyentesCorreos",this.Connection,this.Transaction);
                fnc.Parameters.Add("@IdContribuyente", DbType.Int32).Value = IdContribuyente;
                tbl = fnc.GetTable();

                Contribuyente.ComprobantesCorreos = tbl.ToList<ComprobanteCorreo>();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los correo del contribuyente.", ex);
            }
        }

        /// <summary>
        /// The scalar of fxContribuyenteEFO is cast to Int32; a value above 0 means the RFC is
        /// listed for the company, while 0 or a negative value leaves the result false.
        /// </summary>
        public Boolean InListaNegraEFO(String RFC, int IdEmpresa)
        {
            Boolean InListaNegra = false;
            try
            {
                FunctionSQL fnc = new FunctionSQL("Accounting", "fxContribuyenteEFO", Connection, Transaction);
                fnc.Parameters.Add("@RFC", DbType.String).Value = RFC;
                fnc.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                int scalar =(Int32)fnc.GetScalar();
                if (scalar > 0) InListaNegra = true;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al consultar el contribuyente", ex);
            }
            return InListaNegra;
        }
    } 
}
