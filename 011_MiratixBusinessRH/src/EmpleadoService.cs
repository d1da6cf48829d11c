/*
 * Reads, searches and saves employee records in the RH schema through SQL functions and stored
 * procedures, using the Connection and Transaction supplied at construction. Every helper service
 * it creates gets the same session, connection and transaction, so all the writes of one Update
 * run on the caller's connection and in its transaction when one is given. GetDetail starts from
 * the base catalog row in ItemInfo, then loads the related person, payee, debtor, company,
 * position and contract data. Update works in the other direction: it saves the taxpayer, photo,
 * person, payee and debtor first so their IDs can go to the employee procedure, then links the
 * payee and debtor back to the saved employee. The lookups by code, birth date or password resolve
 * an ID first and return null when that ID is not positive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using System.IO;
using Miratix.Kernel.Security;
using Miratix.Business.Tesoreria;
using static Miratix.Kernel.Server;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Catalog service for EmpleadoInfo, bound through the base constructor to the RH schema and
    /// the Empleados entity.
    /// </summary>
    public class EmpleadoService : CatalogService<EmpleadoInfo>
    {
        #region Métodos constructores

        // Lo omitimos para no generar constructores publicos
        // que permitan instanciar esta clase.
        internal EmpleadoService() : this(Guid.Empty) { }

        /// <summary>
        /// Chains with a null connection and transaction, and both are passed on as null to every
        /// SQL object and nested service this instance creates.
        /// </summary>
        public EmpleadoService(Guid sessionID) : this(sessionID, null) { }

        public EmpleadoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Connection and Transaction are stored after the base constructor runs, and every query
        /// and nested service here reads them. This class never commits, rolls back or disposes
        /// them, so the caller owns their lifetime.
        /// </summary>
        public EmpleadoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "Empleados", sessionID) 
        {
            Connection = connection;
            Transaction = transaction;
        }
        #endregion
        #region Metodos públicos
        /// <summary>
        /// Returns the whole table produced by fxEmpleadosCBO, which takes no parameters. Any
        /// failure is rethrown as a BusinessException with the original as the inner exception.
        /// </summary>
        public DataTable LoadList()
        {
            try
            {
                FunctionSQL SQL = new FunctionSQL("RH", "fxEmpleadosCBO", Connection, Transaction);
                DataTable dt = SQL.GetTable();
                return dt;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de Empleados.", ex);
            }
        }

        /// <summary>
        /// Sends the branch, the session user's Identity and the keyword to the search function, so
        /// the result can differ by logged-in user. The rows are mapped to EmpleadoItem by
        /// DataTableUtils.ToList. The method either returns that list or throws a
        /// BusinessException.
        /// </summary>
        public List<EmpleadoItem> BuscarEmpleados(int idBranch, string keyword)
        {
            List<EmpleadoItem> empleadoList = null;
            try
            {
                FunctionSQL SQL = new FunctionSQL("RH", "fxEmpleadosEmpresaSearch", Connection, Transaction);
                SQL.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                SQL.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                SQL.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                DataTable dt = new DataTable();
                SQL.Fill(dt);
                empleadoList = DataTableUtils.ToList<EmpleadoItem>(dt);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar empleados.", ex);
            }
            return empleadoList;

        }

        /// <summary>
        /// Uses the same user-scoped pattern as BuscarEmpleados, but filters only by branch ID. The
        /// empty list created first is replaced by the mapped result, or the catch throws.
        /// </summary>
        public List<EmpleadoItem> GetEmpleadosEmpresa(int idSucursal)
        {
            List<EmpleadoItem> empleados = new List<EmpleadoItem>();
            try
            {           
                FunctionSQL SQL = new FunctionSQL("RH", "fxEmpleadosEmpresaLST", Connection, Transaction);
                SQL.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                SQL.Parameters.Add("@IdSucursal",DbType.Int32).Value = idSucursal;
                DataTable dt = SQL.GetTable();
                empleados = DataTableUtils.ToList<EmpleadoItem>(dt);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de Empleados.", ex);
            }
            return empleados;
        }
        /// <summary>
        /// Resolves the code to an ID within the branch through CodeToID, then loads the detail
        /// without a status check. It returns null when CodeToID yields 0 or less. There is no
        /// try/catch, so errors from either call reach the caller unwrapped.
        /// </summary>
        public EmpleadoInfo GetDetailByCode(string codigo, int idSucursal)
        {
            int idEmpleado = this.CodeToID(codigo, idSucursal);
            
            if(idEmpleado > 0)
            {
                EmpleadoInfo empleado = new EmpleadoInfo(); 
                // Passes checkStatus false here, while the birth-date and password lookups pass
                // true.
                this.GetDetail(idEmpleado,empleado,false);
                return empleado;
            }
            else
                return null;
                           
        }

        /// <summary>
        /// A parameterized SELECT of every column of RH.Empleados, matched by code and company. An
        /// empty table means no match. Database errors propagate unwrapped because there is no
        /// try/catch.
        /// </summary>
        public DataTable LoadEmpleadoCodigoCompania(string codigo, int idEmpresa)
        {
            SentenceSQL SQL = new SentenceSQL("SELECT * FROM RH.Empleados WHERE Codigo = @Codigo AND IdEmpresa = @IdEmpresa",Connection, Transaction);
            SQL.Parameters.Add("@Codigo", DbType.String).Value = codigo;
            SQL.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
            DataTable dtEmpleado = new DataTable();
            dtEmpleado = SQL.GetTable();
            return dtEmpleado;
        }

        /// <summary>
        /// Runs the import procedure for one employee, identified by external company ID, company
        /// name and employee code. Nothing is returned, so callers must reload to see the imported
        /// data.
        /// </summary>
        public void ImportarEmpleado(int idEmpresaAdam, string compania, string codigoEmpleado)
        {
            try
            {
                StoredProcedure SQL = new StoredProcedure("RH", "EmpleadosAdamUPD", Connection, Transaction);
                SQL.Parameters.Add("@IdEmpresaAdam", DbType.Int32).Value = idEmpresaAdam;
                SQL.Parameters.Add("@Compania", DbType.String).Value = compania;
                SQL.Parameters.Add("@CodigoEmpleado", DbType.String).Value = codigoEmpleado;
                SQL.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al importar el empleado de Adam", ex);
            }
        }

        /// <summary>
        /// Bulk form of the import: a single procedure call covers a whole branch ID.
        /// </summary>
        public void ImportarEmpleadosAdam(int idSucursal)
        {
            try
            {
                StoredProcedure SQL = new StoredProcedure("RH", "InterfazarEmpleadosADAM", Connection, Transaction);
                SQL.Parameters.Add("@IdSucursalSelmevik", DbType.Int32).Value = idSucursal;
                SQL.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al importar el empleados desde ADAM", ex);
            }
        }

        /// <summary>
        /// Resolves an ID from the employee code plus the exact birth date, then loads the full
        /// detail with a status check. The scalar is cast straight to int, so if it is null or
        /// DBNull the cast throws and the failure comes back as a BusinessException.
        /// </summary>
        public EmpleadoInfo GetEmpleadoByFechaNac(string numEmpleado, DateTime fechaNac)
        {
            try
            {
                FunctionSQL SQL = new FunctionSQL("RH", "fxEmpleadoSByFechaNac", Connection, Transaction);
                SQL.Parameters.Add("@Codigo", DbType.String).Value = numEmpleado;
                SQL.Parameters.Add("@FechaNac", DbType.DateTime).Value = fechaNac;

                int idEmpleado = (int)SQL.GetScalar();
                if(idEmpleado >0)
                {
                    EmpleadoInfo empleado = Create();
                    GetDetail(idEmpleado,empleado,true);
                    return empleado;
                }
                else
                    return null;
                
            }
            catch(BusinessException ex)
            {
                // A BusinessException raised by GetDetail is rethrown as it is, so it is not
                // wrapped twice. Any other error gets the generic message below.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el empleado",ex);
            }
        }

        /// <summary>
        /// Same flow as GetEmpleadoByFechaNac, but the code and the given password string are both
        /// passed to fxEmpleadosByContrasena, which does the matching and returns the ID.
        /// </summary>
        public EmpleadoInfo GetEmpleadoByContrasena(string numEmpleado, string contraseana)
        {
            try
            {
                FunctionSQL SQL = new FunctionSQL("RH", "fxEmpleadosByContrasena", Connection, Transaction);
                SQL.Parameters.Add("@Codigo", DbType.String).Value = numEmpleado;
                SQL.Parameters.Add("@Contrasena", DbType.String).Value = contraseana;

                int idEmpleado = (int)SQL.GetScalar();
                if(idEmpleado >0)
                {
                    EmpleadoInfo empleado = Create();
                    GetDetail(idEmpleado,empleado,true);
                    return empleado;
                }
                else
                    return null;
            }
            catch(BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el empleado",ex);
            }
        }

        /// <summary>
        /// Lists the parameter rows stored for one employee and maps them to ParametroItem.
        /// </summary>
        public List<ParametroItem> GetParametros(int idEmpleado)
        {
            try
            {
                FunctionSQL SQL = new FunctionSQL("RH", "fxEmpleadosParametrosLST", Connection, Transaction);
                SQL.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
                DataTable dt = SQL.GetTable();
                return DataTableUtils.ToList<ParametroItem>(dt);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los parámetros del empleado", ex);
            }
        }

        public void UpdateParameter(int idEmpleado, ParametroItem item)
        {
            try
            {
                StoredProcedure SPCompaniaParametroUpdate = new StoredProcedure("RH", "EmpleadosParametrosUPD", Connection, Transaction);
                SPCompaniaParametroUpdate.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;
                SPCompaniaParametroUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
                SPCompaniaParametroUpdate.Parameters.Add("@Path", DbType.String).Value = item.Path;
                SPCompaniaParametroUpdate.Parameters.Add("@Key", DbType.String).Value = item.Key;
                SPCompaniaParametroUpdate.Parameters.Add("@Value", DbType.String).Value = item.Value;
                SPCompaniaParametroUpdate.Execute();
                // The cast expects an int in @ID after execution. A DBNull there throws, and the
                // error is wrapped by the general catch.
                item.ID = (int)SPCompaniaParametroUpdate.Parameters["@ID"].Value;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el parametro", ex);
            }
        }

        /// <summary>
        /// Deletes a single parameter row by that row's own ID, not by employee.
        /// </summary>
        public void DeleteParameter(int idCompaniaParametro)
        {
            try
            {
                StoredProcedure SPCompaniaParametroSelect = new StoredProcedure("RH", "EmpleadosParametrosDEL", Connection, Transaction);
                SPCompaniaParametroSelect.Parameters.Add("@ID", DbType.Int32).Value = idCompaniaParametro;
                SPCompaniaParametroSelect.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el parametro", ex);
            }
        }

        /// <summary>
        /// For each document row, this attaches the document type from the type cache and loads the
        /// file through FileService. One call therefore performs a cache lookup and a file load per
        /// document.
        /// </summary>
        public List<DocumentoEmpleadoItem> GetDocumentos(int idEmpleado)
        {
            try
            {
                FunctionSQL SQL = new FunctionSQL("RH", "fxDocumentosEmpleados", Connection, Transaction);
                SQL.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
                DataTable dt = SQL.GetTable();
                List<DocumentoEmpleadoItem> documentos = DataTableUtils.ToList<DocumentoEmpleadoItem>(dt);
                documentos.ForEach(documento =>
                {
                    // A new DocumentoTipoService is created for each document, sharing this
                    // instance's session, connection and transaction.
                    DocumentoTipoService tipoDocumentoService = new DocumentoTipoService(SessionID, Connection, Transaction);
                    documento.DocumentoTipo = tipoDocumentoService.GetDetailFromCache(documento.IdDocumentoTipo);
                    // IdArchivo is turned into text and parsed back into a Guid by the string
                    // overload of GetDocumento.
                    documento.Archivo = GetDocumento(documento.IdArchivo.ToString());
                });
                return documentos;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los parámetros del empleado", ex);
            }
        }

        /// <summary>
        /// Reads one document by its own ID and builds the item by hand from the first row. It
        /// returns null when there is no row. This overload has no try/catch, so conversion and
        /// query errors reach the caller unwrapped.
        /// </summary>
        public DocumentoEmpleadoItem GetDocumento(int IdDocumentoEmpleado)
        {
            DocumentoEmpleadoItem documento = null;
            DataTable dt = new DataTable();
            FunctionSQL SQL = new FunctionSQL("RH", "fxDocumentoEmpleadoSel", Connection, Transaction);
            SQL.Parameters.Add("@IdDocumentoEmpleado", DbType.Int32).Value = IdDocumentoEmpleado;
            dt = SQL.GetTable();

            if (dt.Rows.Count > 0)
            {
                documento = new DocumentoEmpleadoItem();
                documento.ID = Convert.ToInt32(dt.Rows[0]["ID"].ToString());
                documento.IdDocumentoTipo = Convert.ToInt32(dt.Rows[0]["IdDocumentoTipo"].ToString());
                documento.IdArchivo = new Guid(dt.Rows[0]["IdArchivo"].ToString());
                documento.Descripcion = dt.Rows[0]["Descripcion"].ToString();
                documento.Proceso = dt.Rows[0]["Proceso"].ToString();
                // Calls the string overload, so the file load goes through FileService, and its
                // failures arrive as a BusinessException.
                documento.Archivo = GetDocumento(dt.Rows[0]["IdArchivo"].ToString());
            }
            return documento;
        }

        /// <summary>
        /// Only a file marked IsNew is saved first: it gets the Owner tag, and its new ID is copied
        /// into IdArchivo before the document row is written. An existing file is left untouched
        /// and item.IdArchivo is sent as it is. A null Archivo throws here and is wrapped.
        /// </summary>
        public void UpdateDocumento(int idEmpleado, DocumentoEmpleadoItem item)
        {
            try
            {
                if (item.Archivo.IsNew())
                {
                    item.Archivo.Owner = "dbo-documentos-Empleados";
                    FileService fileService = new FileService(SessionID, Connection, Transaction);
                    item.Archivo = fileService.Save(item.Archivo);
                    // Must run before @IdArchivo is bound below, or the row would get the file ID
                    // the item held before the save.
                    item.IdArchivo = item.Archivo.ID;
                }
                
                StoredProcedure SPCompaniaDocumentoUpdate = new StoredProcedure("RH", "DocumentosEmpleadosUPD", Connection, Transaction);
                // Uses the InputOutput ID pattern of UpdateParameter: the procedure's ID is copied
                // back into item.ID after Execute.
                SPCompaniaDocumentoUpdate.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;
                SPCompaniaDocumentoUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
                SPCompaniaDocumentoUpdate.Parameters.Add("@IdDocumentoTipo", DbType.Int32).Value = item.IdDocumentoTipo;
                SPCompaniaDocumentoUpdate.Parameters.Add("@IdArchivo", DbType.Guid).Value = item.IdArchivo;
                SPCompaniaDocumentoUpdate.Parameters.Add("@Descripcion", DbType.String).Value = item.Descripcion;
                SPCompaniaDocumentoUpdate.Execute();
                item.ID = (int)SPCompaniaDocumentoUpdate.Parameters["@ID"].Value;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el parametro", ex);
            }
        }

        /// <summary>
        /// Steps run in this order: the document row, then the file record through FileService,
        /// then the physical file at FileServerPath joined to Archivo.FilePath with a backslash.
        /// doc.Archivo must be loaded, as GetDocumentos and GetDocumento(int) do, or building the
        /// path throws after both deletes have run. Whether those deletes persist then depends on
        /// the caller's transaction.
        /// </summary>
        public void DeleteDocumento(DocumentoEmpleadoItem doc)
        {
            try
            {
                StoredProcedure SPCompaniaDocumentoDelete = new StoredProcedure("RH", "DocumentosEmpleadosDEL", Connection, Transaction);
                SPCompaniaDocumentoDelete.Parameters.Add("@ID", DbType.Int32).Value = doc.ID;
                SPCompaniaDocumentoDelete.Execute();

                FileService fileService = new FileService(SessionID, Connection, Transaction);
                fileService.Delete(doc.IdArchivo);

                // The existence check means a file already gone from disk does not raise an error.
                if (File.Exists(FileServerPath.ToString() + "\\" + doc.Archivo.FilePath))
                {
                    File.Delete(FileServerPath.ToString() + "\\" + doc.Archivo.FilePath);
                }

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el documento", ex);
            }
        }

        /// <summary>
        /// Parses the text as a Guid and loads the file through FileService. Text that is not a
        /// valid Guid raises a FormatException, which is wrapped with the load-error message.
        /// </summary>
        public Miratix.Kernel.Business.FileInfo GetDocumento(string idArchivo)
        {
            try
            {
                FileService fileService = new FileService(SessionID, Connection, Transaction);
                return fileService.Load(new Guid(idArchivo));
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el documento", ex);
            }
        }

        /// <summary>
        /// Gets the employee IDs of one payroll class from fxEmpleadosByClaseNomina, then loads
        /// each employee through GetDetailFromCache. The IdEmpleado column must hold an int, or the
        /// cast throws and is wrapped.
        /// </summary>
        public List<EmpleadoInfo> GetEmpleadosByClaseNomina(int idClaseNomina)
        {
            try
            {
                List<EmpleadoInfo> empleados = new List<EmpleadoInfo>();
                FunctionSQL SQL = new FunctionSQL("RH", "fxEmpleadosByClaseNomina", Connection, Transaction);
                SQL.Parameters.Add("@IdClaseNomina", DbType.Int32).Value = idClaseNomina;
                DataTable dt = SQL.GetTable();
                foreach(DataRow dr in dt.Rows)
                {
                    int idEmpleado = (int) dr["IdEmpleado"];
                    // A separate service instance is created per row, with the same session,
                    // connection and transaction.
                    EmpleadoService empleadoService = new EmpleadoService(SessionID,Connection,Transaction);
                    EmpleadoInfo empleado = empleadoService.GetDetailFromCache(idEmpleado);                  
                    empleados.Add(empleado);
                }
                return empleados;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }

            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los empleados por clase de nómina", ex);
            }

        }

        /// <summary>
        /// Writes a work period for each day from today up to the day before Fecha, using the
        /// current shift, then registers the new shift through the procedure. For example, if Fecha
        /// is three days after today, dias.Days is 3 and diaCounter runs 0, 1, 2, giving periods
        /// for today, today+1 and today+2. A time of day on Fecha adds only a fraction of a day,
        /// which Days drops. When Fecha is today or earlier, Days is 0 or less and no period is
        /// written, but the procedure still runs.
        /// </summary>
        public void ProgramarCambioTurno(int IdEmpleado,int IdTurnoActual,int IdTurnoNuevo,DateTime Fecha)
        {
            try
            {
                TimeSpan dias = Fecha.Subtract(DateTime.Today);
                for (int diaCounter = 0; diaCounter <= dias.Days - 1; diaCounter++) 
                {
                    PeriodoTrabajoInfo periodo = new PeriodoTrabajoInfo();
                    periodo.IdEmpleado = IdEmpleado;
                    periodo.Fecha = DateTime.Today.AddDays(diaCounter);
                    periodo.IdTurno = IdTurnoActual;
                    periodo.IdHorario = 0;

                    PeriodoTrabajoService periodoService = new PeriodoTrabajoService(SessionID, Connection, Transaction);
                    periodoService.Update(periodo);
                }

                // Runs after the loop and sends only the employee and the new shift; Fecha is not
                // passed to the procedure.
                StoredProcedure SQL = new StoredProcedure("RH", "EmpleadoProgramarTurnoUPD", Connection, Transaction);
                SQL.Parameters.Add("@IdEmpleado",DbType.Int32).Value = IdEmpleado;
                SQL.Parameters.Add("@IdTurnoNuevo",DbType.Int32).Value = IdTurnoNuevo;     
                SQL.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al programar el cambio de turno.", ex);
            }
        }

        /// <summary>
        /// Sends the given password string unchanged to EmpleadoContrasenaByIdUPD, keyed by
        /// employee ID.
        /// </summary>
        public void EstablecerPassword(int IdEmpleado,string Password)
        {
            try
            {
                StoredProcedure SQL = new StoredProcedure("RH", "EmpleadoContrasenaByIdUPD", Connection, Transaction);
                SQL.Parameters.Add("@IdEmpleado",DbType.Int32).Value = IdEmpleado;
                SQL.Parameters.Add("@Password",DbType.String).Value = Password;
                SQL.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al programar el cambio de password.",ex);
            }
        }
        #endregion
        #region Metodos sobreescritos

        /// <summary>
        /// Reads ItemInfo only after base.GetDetail, so the base call must have filled it with the
        /// employee row. The method then copies the employee columns and loads the related objects,
        /// each step guarded by a positive ID: photo, person, payee, debtor (with its taxpayer),
        /// company, and the plaza, position, department and risk chain.
        /// </summary>
        public override void GetDetail(int idEmpleado, EmpleadoInfo empleado, bool checkStatus)
        {
            base.GetDetail(idEmpleado, empleado, checkStatus);
            empleado.Sexo = ItemInfo["Sexo"].ToString();
            // FechaNac, FechaIngreso, IdPlaza, HrsExt, IdTurno, IdCuenta, IdBeneficiario,
            // IdCompania, IdTipoRegimen, Sindicalizado and IdPersona are cast directly, so a
            // DBNull in any of them throws InvalidCastException.
            empleado.FechaNacimiento = (DateTime)ItemInfo["FechaNac"];
            empleado.Titulo = ItemInfo["Titulo"].ToString();          
            empleado.FechaIngreso = (DateTime)ItemInfo["FechaIngreso"];
            empleado.IdPlaza = (int)ItemInfo["IdPlaza"];
            empleado.IMSS = ItemInfo["IMSS"].ToString();
            empleado.CURP = ItemInfo["CURP"].ToString();          
            empleado.HorasExtras = (bool)ItemInfo["HrsExt"];
            empleado.IdTurno = (int)ItemInfo["IdTurno"];
            empleado.IdCuenta = (int)ItemInfo["IdCuenta"];
            empleado.IdBeneficiario = (int)ItemInfo["IdBeneficiario"];
            // The nullable columns are checked for both null and DBNull. When a value is missing,
            // the property keeps whatever value the EmpleadoInfo already had.
            if (ItemInfo["IdDeudor"] != null && ItemInfo["IdDeudor"] != DBNull.Value)
                empleado.IdDeudor = (int)ItemInfo["IdDeudor"];
            empleado.IdCompania = (int)ItemInfo["IdCompania"];
            empleado.IdTipoRegimen = (int)ItemInfo["IdTipoRegimen"];
            empleado.Sindicalizado = (bool)ItemInfo["Sindicalizado"];
            if (ItemInfo["IdClaseNomina"] != null && ItemInfo["IdClaseNomina"]!=DBNull.Value)
                empleado.IdClaseNomina = (int)ItemInfo["IdClaseNomina"];
            if (ItemInfo["IdTipoContrato"] != null && ItemInfo["IdTipoContrato"] != DBNull.Value)
                empleado.IdTipoContrato = (int)ItemInfo["IdTipoContrato"];
            
            if (ItemInfo["RFC"] != null && ItemInfo["RFC"] != DBNull.Value)
                empleado.RFC = ItemInfo["RFC"].ToString();

            //Cargar la imagen de Fotografia
            if (Guid.Parse(ItemInfo["Foto"].ToString()) != System.Guid.Empty)
            {
                // A file load happens only when the Foto column, parsed as a Guid, differs from
                // Guid.Empty; otherwise empleado.Foto is left as it was.
                FileService fileService = new FileService(SessionID, Connection, Transaction);
                empleado.Foto = fileService.Load(Guid.Parse(ItemInfo["Foto"].ToString()));
            }

            empleado.IdPersona = (int)ItemInfo["IdPersona"];

            if(empleado.IdPersona >0)
            {
                PersonaService personaService = new PersonaService(SessionID, Connection, Transaction);
                // Fills the existing Persona object in place instead of replacing it, so
                // empleado.Persona must already be non-null. The same holds for Beneficiario,
                // Deudor and Compania below.
                personaService.GetDetail(empleado.IdPersona,empleado.Persona,false);
            }

            if(empleado.IdBeneficiario>0)
            {
                BeneficiarioService beneficiarioService = new BeneficiarioService(SessionID, Connection, Transaction);
                beneficiarioService.GetDetail(empleado.IdBeneficiario, empleado.Beneficiario, false);
            }
            if(empleado.IdDeudor>0)
            {
                DeudorService deudorService = new DeudorService(SessionID, Connection, Transaction);
                deudorService.GetDetail(empleado.IdDeudor, empleado.Deudor, false);
                // Loading the debtor also replaces Contribuyente with the debtor's taxpayer. This
                // is the only place in this method that sets the taxpayer.
                empleado.Contribuyente = empleado.Deudor.Contribuyente;
                empleado.IdContribuyente = empleado.Deudor.Contribuyente.Identity;
            }
            // When the taxpayer has no RFC, the employee's own RFC column is copied in. Without a
            // debtor, this acts on whatever Contribuyente the EmpleadoInfo already held, so that
            // object must not be null.
            if(string.IsNullOrEmpty(empleado.Contribuyente.RFC))
                empleado.Contribuyente.RFC = empleado.RFC;

            // When the row has a payroll class but no company, the company ID is taken from the
            // cached class so the next block can load it. For example, IdCompania 0 with
            // IdClaseNomina 4 gives IdCompania equal to that class's IdCompania.
            if(empleado.IdClaseNomina >0 && empleado.IdCompania == 0)
            {
                ClaseNominaService claseNominaService = new ClaseNominaService(SessionID, Connection, Transaction);
				ClaseNominaInfo claseNomina = claseNominaService.GetDetailFromCache(empleado.IdClaseNomina);
                empleado.IdCompania = claseNomina.IdCompania;
            }
            if (empleado.IdCompania > 0)
            {
                CompaniaService companiaService = new CompaniaService(SessionID, Connection, Transaction);
                companiaService.GetDetail(empleado.IdCompania, empleado.Compania, false);
            }
            // Each step of the chain from plaza to position to department or risk runs only for a
            // positive ID. It sets the Puesto and Departamento names and the RiesgoPuesto fiscal
            // code.
            if(empleado.IdPlaza>0)
            {
                PlazaService plazaService = new PlazaService(SessionID, Connection, Transaction);
                PlazaInfo plaza = plazaService.GetDetailFromCache(empleado.IdPlaza);
                if (plaza.IdPuesto > 0)
                {
                    PuestoService puestoService = new PuestoService(SessionID, Connection, Transaction);
                    PuestoInfo puesto = puestoService.GetDetailFromCache(plaza.IdPuesto);
                    empleado.Puesto = puesto.Nombre;
                    if (puesto.IdDepartamento > 0)
                    {
                        DepartamentoService departamentoService = new DepartamentoService(SessionID, Connection, Transaction);
                        DepartamentoInfo departamento = departamentoService.GetDetailFromCache(puesto.IdDepartamento);
                        empleado.Departamento = departamento.Nombre;
                    }
                    if (puesto.IdRiesgoPuesto > 0)
                    {
                        RiesgoPuestoService riesgoPuestoService = new RiesgoPuestoService(SessionID, Connection, Transaction);
                        RiesgoPuestoInfo riesgoPuesto = riesgoPuestoService.GetDetailFromCache(puesto.IdRiesgoPuesto);
                        empleado.RiesgoPuesto = riesgoPuesto.CodigoFiscal;
                    }

                }
                // This block sits inside the plaza block, so ClaveEntFed and ClaveTipoContrato are
                // set only when IdPlaza is above 0. The branch comes from the loaded company's
                // IdBranch.
                if(empleado.IdCompania>0)
                {
                    Kernel.Security.SucursalService sucursalService = new Kernel.Security.SucursalService(SessionID, Connection, Transaction);
                    Kernel.Security.SucursalInfo sucursal = sucursalService.GetDetailFromCache(empleado.Compania.IdBranch);
                    // Reads the state Referencia through the branch's address chain, so every link
                    // from Domicilio to Estado must be non-null.
                    empleado.ClaveEntFed = sucursal.Domicilio.Poblacion.Municipio.Estado.Referencia;
                }
                if (empleado.IdTipoContrato > 0)
                {
                    TipoContratoService tipoContratoService = new TipoContratoService(SessionID, Connection, Transaction);
                    TipoContratoInfo tipoContrato = tipoContratoService.GetDetailFromCache(empleado.IdTipoContrato);
                    empleado.ClaveTipoContrato = tipoContrato.CodigoFiscal;
                }
            }
        }

        /// <summary>
        /// Dependents are saved before the employee because the employee procedure needs their IDs:
        /// taxpayer, photo, person, payee, then debtor. base.Update then runs SPUpdate with the
        /// parameters added below. After that, the payee and debtor are saved again with the new
        /// employee reference, and the cache entry is cleared.
        /// </summary>
        public override EmpleadoInfo Update(EmpleadoInfo empleado)
        {
            // Actualizamos el contribuyente
            if(empleado.Contribuyente.IdUsoCFDI == 0)
            {
                Contabilidad.EmpresaService empresaService = new Contabilidad.EmpresaService(SessionID,Connection,Transaction);
                UsoCFDI usoCFDI = empresaService.GetFirstUsoCFDIByCode("P01");
                // When the lookup returns null, the null-conditional leaves IdUsoCFDI at 0 instead
                // of throwing.
                empleado.Contribuyente.IdUsoCFDI = usoCFDI?.ID ?? 0;
            }
            ContribuyenteService contribuyenteService = new ContribuyenteService(SessionID, Connection, Transaction);
            // asigacion de datos de contribuyente a partir de datos generales del empleado
            empleado.Contribuyente.RazonSocial = empleado.Persona.Nombre + " " + empleado.Persona.ApellidoPaterno + " " + empleado.Persona.ApellidoMaterno;          
            // The taxpayer code is always the RFC, so the RFC must be set on Contribuyente before
            // Update is called.
            empleado.Contribuyente.Code = empleado.Contribuyente.RFC;
            empleado.Contribuyente.IdContribuyenteOrigen = 5;
            empleado.Contribuyente.IdBranch = empleado.IdBranch;
            empleado.Contribuyente.IdCompany = empleado.IdCompany;
            empleado.Contribuyente.Domicilio = empleado.Persona.Domicilio;
            empleado.Contribuyente.Correo = empleado.Persona.Correo;
            // Salva el objeto
            empleado.Contribuyente = contribuyenteService.Update(empleado.Contribuyente);
            // The returned taxpayer replaces the one in memory, so IdContribuyente picks up any
            // Identity assigned during the save.
            empleado.IdContribuyente = empleado.Contribuyente.Identity;

            //Guarda el archivo
            if (empleado.Foto != null && empleado.Foto.IsNew())
            {
                // Only a new photo is saved. The returned object's ID is the value that @Foto
                // sends below.
                empleado.Foto.Owner = "dbo-Empleados";
                FileService fileService = new FileService(SessionID, Connection, Transaction);
                empleado.Foto = fileService.Save(empleado.Foto);
            }

            // Se actualiza la persona
            PersonaService personaService = new PersonaService(SessionID, Connection, Transaction);
            PersonaInfo persona = personaService.Update(empleado.Persona);
            // The person is saved after the taxpayer and before the payee and debtor. Its returned
            // Identity becomes IdPersona for the employee procedure.
            empleado.IdPersona = persona.Identity;
            
            // Se actualiza el Beneficiario
            BeneficiarioService beneficiarioService = new BeneficiarioService(SessionID, Connection, Transaction);
            // The payee takes the taxpayer's RFC as its code and the same composed full name.
            // Branch and company are copied from the employee.
            empleado.Beneficiario.Code = empleado.Contribuyente.RFC;
            empleado.Beneficiario.Nombre = empleado.Persona.Nombre + " " + empleado.Persona.ApellidoPaterno + " " + empleado.Persona.ApellidoMaterno;
            empleado.Beneficiario.TipoBeneficiario = "E";            
            empleado.Beneficiario.IdBranch = empleado.IdBranch;
            empleado.Beneficiario.IdCompany = empleado.IdCompany;
            // The result is assigned through the backing field _Beneficiario, and Identity is then
            // read back through the Beneficiario property.
            empleado._Beneficiario = beneficiarioService.Update(empleado.Beneficiario);
            empleado.IdBeneficiario = empleado.Beneficiario.Identity;

            // Se actualiza el Deudor
            DeudorService deudorService = new DeudorService(SessionID, Connection, Transaction);
            empleado.Deudor.Code = empleado.Contribuyente.RFC;
            empleado.Deudor.Nombre = empleado.Persona.Nombre + " " + empleado.Persona.ApellidoPaterno + " " + empleado.Persona.ApellidoMaterno;
            empleado.Deudor.CondicionesPago = "E";
            empleado.Deudor.TipoDeudor = "E";
            empleado.Deudor.IdContribuyente = empleado.IdContribuyente;
            empleado.Deudor.Domicilio = empleado.Persona.Domicilio;
            empleado.Deudor.IdBranch = empleado.IdBranch;
            empleado.Deudor.IdCompany = empleado.IdCompany;
            
            // When the debtor has no payment form, the branch's form with code "01" is looked up
            // and used only if it exists. Otherwise IdFormaPago stays 0.
            if(empleado.Deudor.IdFormaPago == 0)
            {
                Credito.FormaPagoService formaPagoService = new Credito.FormaPagoService(SessionID, Connection, Transaction);
                bool exists = formaPagoService.Exists(empleado.IdBranch, "01");
                if(exists)
                {
                    Credito.FormaPagoInfo formaPago = formaPagoService.Create();
                    formaPagoService.GetDetail(empleado.IdBranch, "01", formaPago, false);
                    empleado.Deudor.IdFormaPago = formaPago.Identity;
                }
            }
            
            empleado._Deudor = deudorService.Update(empleado.Deudor);
            empleado.IdDeudor = empleado.Deudor.Identity;

            // These employee-specific parameters are added to the base SPUpdate before base.Update
            // executes it. @RFC is taken from the taxpayer, not from empleado.RFC, and @Foto is
            // Guid.Empty when there is no photo.
            SPUpdate.Parameters.Add("@Sexo", DbType.String).Value = empleado.Sexo;
            SPUpdate.Parameters.Add("@FechaNac", DbType.DateTime).Value = empleado.FechaNacimiento;
            SPUpdate.Parameters.Add("@Titulo", DbType.String).Value = empleado.Titulo;
            SPUpdate.Parameters.Add("@FechaIngreso", DbType.DateTime).Value = empleado.FechaIngreso;
            SPUpdate.Parameters.Add("@IdPlaza", DbType.Int32).Value = empleado.IdPlaza;
            SPUpdate.Parameters.Add("@IMSS", DbType.String).Value = empleado.IMSS;
            SPUpdate.Parameters.Add("@CURP", DbType.String).Value = empleado.CURP;
            SPUpdate.Parameters.Add("@RFC", DbType.String).Value = empleado.Contribuyente.RFC;
            SPUpdate.Parameters.Add("@Sueldo", DbType.Decimal).Value = empleado.Sueldo;
            SPUpdate.Parameters.Add("@HrsExt", DbType.Boolean).Value = empleado.HorasExtras;
            SPUpdate.Parameters.Add("@IdTurno", DbType.Int32).Value = empleado.IdTurno;
            SPUpdate.Parameters.Add("@IdBeneficiario", DbType.Int32).Value = empleado.IdBeneficiario;
            SPUpdate.Parameters.Add("@IdTipoRegimen", DbType.Int32).Value = empleado.IdTipoRegimen;
            SPUpdate.Parameters.Add("@IdClaseNomina",DbType.Int32).Value = empleado.IdClaseNomina;
            SPUpdate.Parameters.Add("@IdTipoContrato",DbType.Int32).Value = empleado.IdTipoContrato;
            SPUpdate.Parameters.Add("@Sindicalizado", DbType.Boolean).Value = empleado.Sindicalizado;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = empleado.IdCuenta;
            SPUpdate.Parameters.Add("@Foto",DbType.Guid).Value = empleado.Foto != null ? empleado.Foto.ID : Guid.Empty;
            SPUpdate.Parameters.Add("@IdPersona",DbType.Int32).Value = empleado.IdPersona;
            SPUpdate.Parameters.Add("@IdDeudor",DbType.Int32).Value = empleado.IdDeudor;
            
            // The saved employee returned here supplies the Identity and Code used as references
            // in the second payee and debtor saves.
            EmpleadoInfo updated = base.Update(empleado);
            // Actualiza las referencias
            empleado.Beneficiario.IdReferencia = updated.Identity;
            // The payee is saved a second time, now that an employee ID exists for IdReferencia.
            updated._Beneficiario = beneficiarioService.Update(empleado.Beneficiario);

            // The debtor gets both the employee's Identity and Code as its reference before its
            // second save.
            empleado.Deudor.IdReferencia = updated.Identity;
            empleado.Deudor.CodigoReferencia = updated.Code;
            updated._Deudor = deudorService.Update(updated.Deudor);
                       
            // Runs after every save, for the saved employee's Identity.
            ClearCache(updated.Identity);
            return updated;
        }
        #endregion

        /// <summary>
        /// Returns a plain new EmpleadoInfo; the lookup methods call this before GetDetail fills
        /// it.
        /// </summary>
        public override EmpleadoInfo Create()
        {
            return new EmpleadoInfo();
        }

        /// <summary>
        /// Base deserialization runs first. The same JSON is then parsed again so the Persona
        /// sub-object can be built by PersonaService.Create and stored in the backing field
        /// _Persona. JSON without a Persona key makes o["Persona"] null, and the ToString call then
        /// throws a NullReferenceException.
        /// </summary>
        public override EmpleadoInfo Create(string json)
        {           
            EmpleadoInfo item = base.Create(json);

            // Recupera el objeto JSON como tal
            JObject o = JObject.Parse(json);
            PersonaService personaService = new PersonaService(SessionID, Connection, Transaction);
            item._Persona= personaService.Create(o["Persona"].ToString());
            return item;
        }
    }
}
