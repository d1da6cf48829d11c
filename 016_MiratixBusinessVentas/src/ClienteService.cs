/*
 * Manages sales clients on top of the generic catalog service. It reads and saves each client
 * together with its linked debtor and portal user, lists contacts, assigns them and removes them,
 * keeps pre-registrations, and turns a client into a portal user. Every nested service is built
 * with this service's session, connection and transaction, so its work joins the caller's
 * transaction when one is set. Portal sign-up runs in two steps: EnviarMailRegistro queues or
 * resets a confirmation job, and Registrar later creates the user and links it to the client.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Business.Credito;
using Miratix.Data;
using Miratix.Kernel.Security;
using Miratix.Kernel.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Methods that need to read a client through the cache create a new ClienteService with the
    /// same session, connection and transaction instead of reusing this instance.
    /// </summary>
    public class ClienteService:CatalogService<ClienteInfo>
    {
        /// <summary>
        /// Obtiener la lista de contactos de un cliente
        /// </summary>
        /// <param name="idCliente">identificador del cliente</param>
        /// <returns>Tabla con la lista de contactos</returns>
        public DataTable LoadListContacto(int idCliente)
        {
            // Starts as an empty table but is replaced by GetTable's result; any failure rethrows,
            // so this initial table is never what a caller sees on error.
            DataTable result = new DataTable();

            try
            {
                FunctionSQL fx = new FunctionSQL("Sales", "fxClientesContactosLST", this.Connection, this.Transaction);

                fx.Parameters.Add("@IdCliente", DbType.Int32).Value = idCliente;

                result = fx.GetTable();
            }
            catch (Exception e)
            { throw new BusinessException("Error al obtener la lista de contactos del cliente.",e); }

            return result;
        }

        /// <summary>
        /// Asignar un contacto a un cliente.
        /// </summary>
        /// <param name="idCliente">ID de cliente a asignar</param>
        /// <param name="idPersona">ID de persona a asignar como contacto</param>
        public void InsertarContacto(int idCliente, int idPersona)
        {
            try
            {
                StoredProcedure spu = new StoredProcedure("Sales", "ClientesContactosINS", this.Connection, this.Transaction);

                spu.Parameters.Add("@IdCliente", DbType.Int32).Value = idCliente;
                spu.Parameters.Add("@IdPersona", DbType.Int32).Value = idPersona;
                // The acting user's identity is sent as the one who made the change, so Session
                // must hold a User when this is called.
                spu.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;

                spu.Execute();
            }
            catch (Exception e)
            { throw new BusinessException("Error al registrar el contacto del cliente.", e); }
        }

        /// <summary>
        /// Remover la asignación de un contacto a un cliente.
        /// </summary>
        /// <param name="idCliente">ID de cliente a remover</param>
        /// <param name="idPersona">ID de persona a remover como contacto</param>
        public void RemoverContacto(int idCliente, int idPersona)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Sales", "ClientesContactosDEL", this.Connection, this.Transaction);

                sp.Parameters.Add("@IdCliente", DbType.Int32).Value = idCliente;
                sp.Parameters.Add("@IdPersona", DbType.Int32).Value = idPersona;

                sp.Execute();
            }
            catch (Exception e)
            { throw new BusinessException("Error al remover el contacto del cliente.", e); }
        }

        public void EnviarMailRegistro(int idCliente)
        {
            try
            {
                // A fresh instance reads the client through the cache while sharing this
                // connection and transaction.
                var svc = new ClienteService(this.Session.SessionID, this.Connection, this.Transaction);
                var cli = svc.GetDetailFromCache(idCliente);

                // Usuario is only filled by GetDetail when IdUsuario is greater than 0, so an
                // Identity of 0 means no portal user is linked yet; a linked client gets an error
                // instead of a second invitation.
                if (cli.Usuario.Identity == 0)
                {
                    // Because of the Trim, an address made only of spaces counts as missing.
                    if (cli.Correo.Trim() != string.Empty)
                    {
                        EmpresaService srvEmp = new EmpresaService(this.Session.SessionID, this.Connection, this.Transaction);
                        // The company's base record supplies the company name that goes into the
                        // message text.
                        var empNueva = srvEmp.GetDetailFromCache(cli.IdCompany);

                        JobEnviarRegistroPortal.Parameters parameters = new JobEnviarRegistroPortal.Parameters();

                        parameters.IdCliente = idCliente;
                        // The message ends with a line break; the link text itself is not added
                        // here.
                        parameters.Mensaje = cli.Nombre + ", Su registro al portal de clientes de " + empNueva.EmpresaBase.Nombre + " está casi listo, confirme su registro dando click en en link a continuación: \r\n";

                        JobService jobSvc = new JobService(SessionID, this.Connection, this.Transaction);
                        Job job = new Job();

                        job.Parameters = JsonConvert.SerializeObject(parameters);
                        // The reference joins today's date as yyyyMMdd with the client ID. For
                        // client 57 it is the eight date digits followed by "-57", so repeated
                        // calls for one client on the same day share a reference and reach the
                        // reset branch, while a call on a later day enqueues a new job.
                        job.Reference = DateTime.Today.ToString("yyyyMMdd") + "-" + idCliente;
                        // The job is scheduled for the current instant, expressed in UTC.
                        job.ScheduleDate = DateTimeOffset.Now.ToUniversalTime();
                        
                        // Looking the job up by type and reference keeps a repeated request from
                        // queuing a duplicate. The existing job is reset rather than replaced, so
                        // the Parameters built above are only used when a new job is enqueued.
                        if (jobSvc.Exists("SALES_PORTAL_CONFIRM", job.Reference))
                        {
                            int idJob = jobSvc.GetJobID("SALES_PORTAL_CONFIRM", job.Reference);
                            jobSvc.Reset(idJob);
                        }
                        else
                        {
                            jobSvc.EnqueueJob("SALES_PORTAL_CONFIRM", job);
                        }
                    }
                    else
                    {
                        throw new BusinessException("El cliente " + idCliente.ToString() + "-" + cli.Nombre + " no tiene asignado un correo electrónico.");
                    }
                }
                else
                {
                    // This error and the missing-mail error are thrown inside the try, so the
                    // caller receives them as the InnerException of the generic error raised by
                    // the catch below.
                    throw new BusinessException("El cliente " + idCliente.ToString() + "-" + cli.Nombre + " ya tiene asignado un usuario.");
                }
            }
            catch (Exception e)
            { throw new BusinessException("Error al enviar el correo electrónico para el registro al portal de clientes.", e); }
        }

        /// <summary>
        /// Creates a portal user whose login code and email are the client's stored email, then
        /// links it to the client. The user must be saved first because ClienteRegistrar needs its
        /// new Identity.
        /// </summary>
        public void Registrar(int idCliente, string password)
        {
            try
            {
                var svc = new ClienteService(this.Session.SessionID, this.Connection, this.Transaction);
                var cli = svc.GetDetailFromCache(idCliente);

                if (cli.Usuario.Identity == 0)
                {
                    if (cli.Correo.Trim() != string.Empty)
                    {                        
                        UsuarioService usrSvc = new UsuarioService(this.SessionID, this.Connection, this.Transaction);
                        UsuarioInfo usr = new UsuarioInfo();

                        usr.Code = cli.Correo;
                        usr.IdBranch = cli.IdBranch;
                        usr.IdCompany = cli.IdCompany;
                        usr.Password = password;
                        usr.Persona.Nombre = cli.Nombre;
                        usr.Persona.IdCompany = cli.IdCompany;
                        usr.Correo = cli.Correo;

                        // Update on a fresh UsuarioInfo is the call that stores the user; the
                        // Identity it returns is the one linked to the client below.
                        var newUsr = usrSvc.Update(usr);

                        StoredProcedure sp = new StoredProcedure("Sales", "ClienteRegistrar", this.Connection, this.Transaction);

                        sp.Parameters.Add("@IdCliente", DbType.Int32).Value = idCliente;
                        sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = newUsr.Identity;

                        sp.Execute();
                    }
                    else
                    {
                        throw new BusinessException("El cliente " + idCliente.ToString() + "-" + cli.Nombre + " no tiene asignado un correo electrónico.");
                    }
                }
                else
                {
                    throw new BusinessException("El cliente " + idCliente.ToString() + "-" + cli.Nombre + " ya tiene asignado un usuario.");
                }
            }
            catch (Exception e)
            { throw new BusinessException("Error al crear el registro del cliente: " + idCliente,e); }
        }

        /// <summary>
        /// Same flow as the two-argument overload, but the login code and email come from correo.
        /// The client's stored email is neither checked nor used, so a client without Correo can
        /// still register.
        /// </summary>
        public void Registrar(int idCliente, string password, string correo)
        {
            try
            {
                var svc = new ClienteService(this.Session.SessionID, this.Connection, this.Transaction);
                var cli = svc.GetDetailFromCache(idCliente);

                if (cli.Usuario.Identity == 0)
                {
                    UsuarioService usrSvc = new UsuarioService(this.SessionID, this.Connection, this.Transaction);
                    UsuarioInfo usr = new UsuarioInfo();

                    usr.Code = correo;
                    usr.IdBranch = cli.IdBranch;
                    usr.IdCompany = cli.IdCompany;
                    usr.Password = password;
                    usr.Persona.Nombre = cli.Nombre;
                    usr.Persona.IdCompany = cli.IdCompany;
                    usr.Correo = correo;

                    var newUsr = usrSvc.Update(usr);

                    StoredProcedure sp = new StoredProcedure("Sales", "ClienteRegistrar", this.Connection, this.Transaction);

                    sp.Parameters.Add("@IdCliente", DbType.Int32).Value = idCliente;
                    sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = newUsr.Identity;

                    sp.Execute();
                }
                else
                {
                    throw new BusinessException("El cliente " + idCliente.ToString() + "-" + cli.Nombre + " ya tiene asignado un usuario.");
                }
            }
            catch (Exception e)
            { throw new BusinessException("Error al crear el registro del cliente: " + idCliente, e); }
        }

        public ClienteInfo GetDetailByUser(int idUsuario, int idEmpresa)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL("Sales", "fxClienteByUser", this.Connection, this.Transaction);

                fx.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;

                // The scalar is cast straight to int, so a null or DBNull result throws here and
                // reaches the caller as the wrapped error below.
                int id = (int)fx.GetScalar();

                // Zero or a negative ID means the user has no client in that company; the specific
                // message ends up as the InnerException of the generic one.
                if (id > 0)
                {
                    var result = GetDetailFromCache(id);
                    return result;
                }
                else
                    throw new BusinessException("No se encontró un cliente con el id de usuario: " + idUsuario.ToString() + " en la empresa: " + idEmpresa.ToString());
            }
            catch (Exception e)
            { throw new BusinessException("Error al cargar la información del cliente basado en su usuario: "+idUsuario.ToString(), e); }
        }

        public DataTable LoadEmpresas(int idUsuario)
        {
            DataTable result = null;

            try
            {
                FunctionSQL fx = new FunctionSQL("Sales", "fxClienteEmpresas", this.Connection, this.Transaction);

                fx.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;

                result = fx.GetTable();
            }
            catch (Exception e)
            { throw new BusinessException("Error al cargar la lista de empresas asociadas al usuario del cliente.", e); }

            return result;
        }

        #region Pre registros

        /// <summary>
        /// Stores the fields exactly as given, with no validation or duplicate check, so callers
        /// that must avoid duplicates can ask PreRegistroExist first.
        /// </summary>
        public void PreRegistrar(ClientePreRegistro preRegistro)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Sales", "ClientesPreRegistroINS", this.Connection, this.Transaction);

                sp.Parameters.Add("@RFC", DbType.String).Value = preRegistro.RFC;
                sp.Parameters.Add("@NombreComercial", DbType.String).Value = preRegistro.NombreComercial;
                sp.Parameters.Add("@RazonSocial", DbType.String).Value = preRegistro.RazonSocial;
                sp.Parameters.Add("@Correo", DbType.String).Value = preRegistro.Correo;
                sp.Parameters.Add("@Password", DbType.String).Value = preRegistro.Password;

                sp.Execute();
            }
            catch (Exception e)
            { throw new BusinessException("Error al pre registrar el contacto del cliente.", e); }
        }

        public bool PreRegistroExist(string correo)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL("Sales", "fxClientesPreRegistroExists", this.Connection, this.Transaction);

                fx.Parameters.Add("@correo", DbType.String).Value = correo;

                // The scalar is cast to bool, so the function has to return a non-null bit value
                // or the cast throws and is wrapped.
                return (bool)fx.GetScalar();
            }
            catch (Exception e)
            { throw new BusinessException("Error al buescar preregistro.", e); }
        }

        /// <summary>
        /// Links a pre-registration to the client ID it was turned into.
        /// </summary>
        public void PreRegistroMarcar(int idPreRegistro, int idCliente)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Sales", "ClientesPreRegistroUPD", this.Connection, this.Transaction);

                sp.Parameters.Add("@IdPreRegistro", DbType.String).Value = idPreRegistro;
                sp.Parameters.Add("@IdCliente", DbType.String).Value = idCliente;

                sp.Execute();
            }
            catch (Exception e)
            { throw new BusinessException("Error al marcar el preregistro", e); }
        }

        public void PreRegistroEliminar(int idPreRegistro)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Sales", "ClientesPreRegistrosDEL", this.Connection, this.Transaction);

                sp.Parameters.Add("@IdPreRegistro", DbType.String).Value = idPreRegistro;

                sp.Execute();
            }
            catch (Exception e)
            { throw new BusinessException("Error al eliminar el preregistro", e); }
        }

        public List<ClientePreRegistro> PreRegistros()
        {
            List<ClientePreRegistro> result = null;

            try
            {
                FunctionSQL fx = new FunctionSQL("Sales", "fxClientesPreRegistroLST", this.Connection, this.Transaction);

                DataTable dt = new DataTable();

                // Fill loads every row the function returns; ToList then maps each row to a
                // ClientePreRegistro.
                fx.Fill(dt);

                result = dt.ToList<ClientePreRegistro>();
            }
            catch (Exception e)
            { throw new BusinessException("Error al listar clientes pre-registrados.", e); }

            return result;
        }

        #endregion

        /// <summary>
        /// The full constructor passes "Sales" and "Clientes" to the catalog base and stores the
        /// connection and transaction. The shorter overloads chain here with null for whatever they
        /// omit, and the internal one also uses Guid.Empty as the session.
        /// </summary>
        public ClienteService(Guid sessionID,IDbConnection connection,IDbTransaction transaction) : base("Sales", "Clientes", sessionID)
        { Connection = connection; Transaction = transaction; }

        public ClienteService(Guid sessionID,IDbConnection connection) : this( sessionID, connection, null) { }

        public ClienteService(Guid sessionID) : this(sessionID, null) { }

        internal ClienteService():this(Guid.Empty) { }

        public override void GetDetail(int idCliente, ClienteInfo cliente, bool checkStatus)
        {
            // base.GetDetail loads the common fields and fills ItemInfo with the row. The direct
            // casts below throw if one of those columns holds DBNull.
            base.GetDetail(idCliente, cliente, checkStatus);

            cliente.Nombre = ItemInfo["Nombre"].ToString();
            cliente.IdCuenta = (int)ItemInfo["IdCuenta"];
            cliente.Latitud = (double)ItemInfo["Latitud"];
            cliente.Longitud = (double)ItemInfo["Longitud"];
            cliente.Telefonos = ItemInfo["Telefonos"].ToString();
            cliente.Celular = ItemInfo["Celular"].ToString();
            cliente.Correo = ItemInfo["Correo"].ToString();
            cliente.PagWeb = ItemInfo["PagWeb"].ToString();
            cliente.IdListaPrecios = (int)ItemInfo["IdListaPrecios"];
            cliente.IdGrupoDescuentos = (int)ItemInfo["IdGrupoDescuentos"];
            cliente.IdUsuario = (int)ItemInfo["IdUsuario"];
            cliente._ListaPrecios = ItemInfo["ListaPrecios"].ToString();
            cliente._GrupoDescuentos = ItemInfo["GrupoDescuentos"].ToString();
            // The purchase dates are the only columns checked for DBNull; when a date is DBNull
            // the property keeps whatever ClienteInfo started with.
            if (!DBNull.Value.Equals(ItemInfo["PrimerCompra"]))
            {
                cliente.PrimerCompra = (DateTime)ItemInfo["PrimerCompra"];
            }
            if (!DBNull.Value.Equals(ItemInfo["UltimaCompra"]))
            {
                cliente.UltimaCompra = (DateTime)ItemInfo["UltimaCompra"];
            }
            cliente.WebUser = ItemInfo["WebUser"].ToString();
            cliente.WebPassword = ItemInfo["WebPassword"].ToString();
            cliente.CodigoReferencia = ItemInfo["CodigoReferencia"].ToString();
            cliente.IdDeudor = (int)ItemInfo["IdDeudor"];

            // The debtor and the user are loaded only for positive IDs, each with checkStatus
            // passed as false.
            if (cliente.IdDeudor > 0)
            {
                DeudorService sDeudor = new DeudorService(SessionID, this.Connection, this.Transaction);
                sDeudor.GetDetail(cliente.IdDeudor, cliente.Deudor, false);
            }

            if (cliente.IdUsuario>0)
            {
                UsuarioService sUsuario = new UsuarioService(this.SessionID, this.Connection, this.Transaction);
                sUsuario.GetDetail(cliente.IdUsuario, cliente.Usuario, false);
            }
        }

        public override ClienteInfo Update(ClienteInfo cliente)
        {
            //actualizar deudor
            DeudorService sDeudor = new DeudorService(SessionID, this.Connection, this.Transaction);

            cliente.Deudor.Nombre = cliente.Nombre;
            cliente.CodigoReferencia = cliente.CodigoReferencia;
            // The debtor is given type "C" and takes the client's name, branch, company, taxpayer
            // and account.
            cliente.Deudor.TipoDeudor = "C";
            cliente.Deudor.IdBranch = cliente.IdBranch;
            cliente.Deudor.IdCompany = cliente.IdCompany;

            cliente.Deudor.IdContribuyente = cliente.IdContribuyente;
            cliente.Deudor.IdCuenta = cliente.IdCuenta;

            cliente._Deudor = sDeudor.Update(cliente.Deudor);
            // IdDeudor is read through the Deudor property after the saved debtor has been stored
            // in _Deudor.
            cliente.IdDeudor = cliente.Deudor.Identity;

            // The client-specific parameters are added to SPUpdate before base.Update is called.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = cliente.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = cliente.IdCuenta;
            SPUpdate.Parameters.Add("@Latitud", DbType.Decimal).Value = cliente.Latitud;
            SPUpdate.Parameters.Add("@Longitud", DbType.Decimal).Value = cliente.Longitud;
            // The coordinates are also sent as a geography point with SRID 4326 (WGS 84).
            // SqlGeography.Point takes latitude before longitude, which matches the order here,
            // and UdtTypeName has to be set for SqlClient to send a UDT value.
            System.Data.SqlClient.SqlParameter locationParam = new System.Data.SqlClient.SqlParameter("@Posicion", Microsoft.SqlServer.Types.SqlGeography.Point(cliente.Latitud, cliente.Longitud, 4326));
            locationParam.UdtTypeName = "Geography";
            SPUpdate.Parameters.Add(locationParam);
            SPUpdate.Parameters.Add("@Telefonos", DbType.String).Value = cliente.Telefonos;
            SPUpdate.Parameters.Add("@Celular", DbType.String).Value = cliente.Celular;
            SPUpdate.Parameters.Add("@Correo", DbType.String).Value = cliente.Correo;
            SPUpdate.Parameters.Add("@PagWeb", DbType.String).Value = cliente.PagWeb;
            SPUpdate.Parameters.Add("@IdListaPrecios", DbType.Int32).Value = cliente.IdListaPrecios;
            SPUpdate.Parameters.Add("@IdGrupoDescuentos", DbType.Int32).Value = cliente.IdGrupoDescuentos;
            SPUpdate.Parameters.Add("@IdDeudor", DbType.Int32).Value = cliente.IdDeudor;
            SPUpdate.Parameters.Add("@WebUser", DbType.String).Value = cliente.WebUser;
            SPUpdate.Parameters.Add("@WebPassword", DbType.String).Value = cliente.WebPassword;
            SPUpdate.Parameters.Add("@CodigoReferencia", DbType.String).Value = cliente.CodigoReferencia;

            ClienteInfo result = base.Update(cliente);

            // Once the client is saved, its Code and Identity become the debtor's reference and
            // the client's email is copied to the taxpayer; the result of this second debtor save
            // is not used.
            cliente.Deudor.CodigoReferencia = result.Code;
            cliente.Deudor.IdReferencia = result.Identity;
            cliente.Deudor.Contribuyente.Correo = cliente.Correo;
            sDeudor.Update(cliente.Deudor);

            return result;
        }

        protected override bool ValidateInfo(ClienteInfo cliente)
        {
            // A new client (Identity 0) is checked against the codes in the current user's branch.
            // An existing client is rejected only if its code changed and the new code already
            // exists in the client's own branch.
            if (cliente.Identity == 0 && Exists(Session.User.IdBranch, cliente.Code))
                throw new BusinessException("El código del cliente ya existe.");
            if (cliente.Identity > 0 && ExistCode(cliente.Identity, cliente.Code, cliente.IdBranch)) //si el identificador no es 0 significa que es update (se checa que no exista el mismo código pero para otra sucursal)
                throw new BusinessException("El código del cliente ya existe.");
            if (cliente.Nombre == string.Empty)
                throw new BusinessException("El nombre del cliente no puede estar vacío.");

            return base.ValidateInfo(cliente);
        }

        private bool ExistCode(int identity, string code, int idBranch)
        {
            ClienteInfo cliente = new ClienteInfo();
            // Loads the stored record with the base loader only, skipping this class's extra
            // columns and nested loads. An unchanged code returns false: saving client 12 with its
            // own code "A1" passes, while changing it to a code already used in the branch returns
            // true.
            base.GetDetail(identity, cliente, false);

            if (code == cliente.Code)
                return false;
            else
                return Exists(idBranch, code);
        }

        public override ClienteInfo Create()
        {
            return new ClienteInfo();
        }

        public override ClienteInfo Create(string json)
        {
            // base.Create fills the common fields from the same JSON. Every key read below must be
            // present, because a missing key makes ToString or the cast throw.
            ClienteInfo info = base.Create(json);
            JObject jsonObj = JObject.Parse(json);

            info.Nombre = jsonObj["Nombre"].ToString();
            info.IdCuenta = (int)jsonObj["IdCuenta"];
            info.Latitud = (double)jsonObj["Latitud"];
            info.Longitud = (double)jsonObj["Longitud"];
            info.Telefonos = jsonObj["Telefonos"].ToString();
            info.Celular = jsonObj["Celular"].ToString();
            info.Correo = jsonObj["Correo"].ToString();
            info.PagWeb = jsonObj["PagWeb"].ToString();
            info.IdListaPrecios = (int)jsonObj["IdListaPrecios"];
            info.IdGrupoDescuentos = (int)jsonObj["IdGrupoDescuentos"];
            info.IdContribuyente = (int)jsonObj["IdContribuyente"];
            info.WebUser = jsonObj["WebUser"].ToString();
            info.WebPassword = jsonObj["WebPassword"].ToString();

            // The nested Deudor object is turned back into JSON text and handed to
            // DeudorService.Create to build the debtor.
            string jsonDeudor = jsonObj["Deudor"].ToString();

            DeudorService sDeudor = new DeudorService(SessionID, this.Connection, this.Transaction);

            info._Deudor = sDeudor.Create(jsonDeudor);

            return info;
        }
    }
}
