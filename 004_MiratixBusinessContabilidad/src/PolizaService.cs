/*
 * Builds, loads and saves accounting entries (pólizas) with their detail lines and their CFDI
 * associations, mostly through "Accounting" schema SQL functions and stored procedures that run on
 * the connection and transaction given to the constructor. Entries are produced in three ways: a
 * stored procedure over a date range (ContabilizarByLote), a stored procedure for one document
 * (ContabilizarByDocumento), and distribution maps run in process through Contabilizador (the two
 * Mapa methods), which return an entry that is not yet saved. Saving goes through Update, which
 * adds the header fields to the base class's SPUpdate, calls the base save and then writes the
 * associations with SaveAsociaciones; UpdateDetail supplies the procedure that saves one detail
 * line. GetDetail reads the extra header columns and the associations after the base load. A
 * cancellation loads the source entry, negates its amounts with ClonarToCNL and saves the result
 * as a new entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Search;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Service for one kind of accounting document. Each helper service or Contabilizador it
    /// creates gets this instance's connection and transaction, so the reads and writes of one call
    /// share the caller's transaction. Almost every public method wraps failures in a
    /// BusinessException and keeps the original as the inner exception.
    /// </summary>
    public class PolizaService : DocumentService<PolizaInfo, PolizaDetail>
    {
        #region methods
        /// <summary>
        /// Takes no parameters and returns the fxPolizasTipoCBO table exactly as the function gives
        /// it.
        /// </summary>
        public DataTable loadTipoPoliza() 
        {
            try
            { 
                FunctionSQL fun = new FunctionSQL("Accounting", "fxPolizasTipoCBO", Connection, Transaction);

                DataTable dtResult = fun.GetTable();

                return dtResult;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al verificar la existencia del comprobante fiscal.", ex);
            }
        }

        /// <summary>
        /// Looks up the CFD XML for a UUID, first with the Purchasing function and then, if that
        /// gives nothing, with the Accounting function of the same name. The XML is then parsed
        /// into a ComprobanteFiscalInfo by a ComprobanteFiscalService on the same connection and
        /// transaction.
        /// </summary>
        public ComprobanteFiscalInfo FindUUID(string UUID)
        {
            try
            {
                FunctionSQL fun = new FunctionSQL("Purchasing", "fxCFDLoad", Connection, Transaction);
                FunctionSQL funcAuto;

                fun.Parameters.Add("@UUID", DbType.String).Value = UUID;

                // The scalar is turned into text, and an empty result sends the lookup on to the
                // Accounting function.
                string cfdXml = fun.GetScalar().ToString();
                if (cfdXml == string.Empty)
                {
                    funcAuto = new FunctionSQL("Accounting", "fxCFDLoad", Connection, Transaction);
                    funcAuto.Parameters.Add("@UUID", DbType.String).Value = UUID;
                    cfdXml = funcAuto.GetScalar().ToString();
                }

                ComprobanteFiscalService comprobanteService = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);

                ComprobanteFiscalInfo comprobante = null;
                if (cfdXml != string.Empty)
                    comprobante = comprobanteService.Parse(cfdXml);
                else
                {
                    // This throw happens inside the try, so the catch below wraps it again.
                    // Callers see the general message, and the "not found" text is in the inner
                    // exception.
                    throw new BusinessException("No se encontró el comprobante con UUID:" + UUID);
                }

                return comprobante;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al verificar la existencia del comprobante fiscal.", ex);
            }
        }

        /// <summary>
        /// Obtiene los perfiles de polizas base para uno de los orígenes vigentes.
        /// </summary>
        /// <param name="idOrigen">Idnetificador del módulo que nos invoca</param>
        /// <returns></returns>
        public DataTable PerfilesList(int idOrigen)
        {
            try
            {
                // Profiles are filtered only by the origin id, and the table comes back unchanged.
                FunctionSQL fun = new FunctionSQL("Accounting", "fxPolizasPerfilesList", Connection, Transaction);

                fun.Parameters.Add("@IdPolizaOrigen", DbType.Int32).Value = idOrigen;

                DataTable dtResult = fun.GetTable();

                return dtResult;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los datos del ejercicio de la empresa.", ex);
            }
        }

        /// <summary>
        /// Returns, as text, the scalar that fxPolizasPerfilesExistsDate gives for this profile,
        /// date and branch. Any failure is rethrown wrapped, so the value returned always comes
        /// from a call that succeeded.
        /// </summary>
        public string getPolizaByPerfilExists(int IdPolizaPerfil, DateTimeOffset Fecha, int IdSucursal)
        {
            string result = string.Empty;

            try
            { 
                FunctionSQL fun = new FunctionSQL("Accounting", "fxPolizasPerfilesExistsDate", Connection, Transaction);

                fun.Parameters.Add("@IdPolizaPerfil", DbType.Int32).Value = IdPolizaPerfil;
                fun.Parameters.Add("@Fecha", DbType.DateTimeOffset).Value = Fecha;
                fun.Parameters.Add("@idSucursal", DbType.Int32).Value = IdSucursal;

                result = fun.GetScalar().ToString();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al verificar la existencia de una poliza en la fecha y perfil indicados.", ex);
            }

            return result;
        }

        /// <summary>
        /// Contabilizar el rango de fechas haciendo uso de la factorisima.
        /// </summary>
        /// <param name="idSucursal"></param>
        /// <param name="idPolizaPerfil"></param>
        /// <param name="fecha"></param>
        /// <returns></returns>
        public PolizaInfo ContabilizarByLote(int idSucursal, int idPolizaPerfil, DateTimeOffset fecha, DateTimeOffset fechaFin)
        {
            // The stored procedure Contabilizar generates the movements on the server and returns
            // them as rows. This method turns those rows into a PolizaInfo and fills its header
            // from the branch, the company and the profile. It also carries over the batch's
            // associations. The entry is returned without being saved, so the caller must still
            // pass it to Update.
            PolizaInfo Poliza = new PolizaInfo();
            // The date and branch filter is sent to the procedure as SQL text, not as parameters.
            // One day is added to fechaFin, so an end date at midnight still covers the whole last
            // day. For example, fecha 1 Mar 00:00 and fechaFin 3 Mar 00:00 give 1 Mar to 4 Mar
            // 00:00 in the same offset. The dates go in ISO 8601, which the server reads the same
            // whatever its date setting.
            string WhereFechas = " WHERE Fecha BETWEEN '" + fecha.ToString("yyyy-MM-ddTHH:mm:sszzz") +
                "' AND '" + fechaFin.AddDays(1).ToString("yyyy-MM-ddTHH:mm:sszzz") + "' AND IdSucursal=" + idSucursal;
            string IdPolizaTit = "", Mensaje = "";

            try
            {
                StoredProcedure sp = new StoredProcedure("Accounting", "Contabilizar", Connection, Transaction);
                sp.CommandTimeOut = 0; //* Forzar a que no termine nunca el timeout para ejecutar la contabilizacion masiva 

                sp.Parameters.Add("@IdPolizaPerfil", DbType.Int32).Value = idPolizaPerfil;
                sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                sp.Parameters.Add("@WhereBussiness", DbType.String).Value = WhereFechas;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                sp.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
                sp.Parameters.Add("@IdPolizaTit", DbType.String, ParameterDirection.InputOutput).Value = "";
                sp.Parameters.Add("@MessageResult", DbType.String, ParameterDirection.InputOutput).Value = "";

                // The two InputOutput text parameters get a Size so the provider can return their
                // values: up to 18 characters for the entry id and up to 1024 for the message.
                IDbDataParameter prmIdPolizaTit = sp.Parameters["@IdPolizaTit"];
                prmIdPolizaTit.Size = 18;
                IDbDataParameter prmMessageResult = sp.Parameters["@MessageResult"];
                prmMessageResult.Size = 1024;

                // GetTable runs the procedure. The output parameters are read after it, once their
                // values have come back.
                DataTable dtMovimientos = sp.GetTable();

                IdPolizaTit = prmIdPolizaTit.Value.ToString();
                Mensaje = prmMessageResult.Value.ToString();

                SucursalService sucService = new SucursalService(this.SessionID, this.Connection, this.Transaction);
                // The branch, and through its IdCompany the company, are read from cache; the
                // company supplies the entry's currency.
                SucursalInfo sucInfo = sucService.GetDetailFromCache(idSucursal);

                EmpresaService empresaService = new EmpresaService(this.SessionID, this.Connection, this.Transaction);
                EmpresaInfo empresaInfo = empresaService.GetDetailFromCache(sucInfo.IdCompany);
                
                PolizaPerfilInfo PolizaPerfil = new PolizaPerfilInfo();
                PolizaPerfilService PolizaPerfilService = new PolizaPerfilService(this.SessionID, this.Connection, this.Transaction);
                // GetDetail fills the PolizaPerfilInfo passed in, which gives the profile's name,
                // range code, type and identity.
                PolizaPerfilService.GetDetail(idPolizaPerfil, PolizaPerfil, false);

                // Only range "D" sets the posting date, to the start date in UTC. For any other
                // range, FechaAfectacion keeps the value a new PolizaInfo starts with.
                if (PolizaPerfil.Rango == "D")
                    Poliza.FechaAfectacion = fecha.ToUniversalTime();

                Poliza.IdDivisa = empresaInfo.IdDivisa;
                Poliza.IdPolizaPerfil = PolizaPerfil.Identity;
                Poliza.IdPolizaOrigen = 0;
                Poliza.IdPolizaTipo = PolizaPerfil.IdPolizaTipo;
                Poliza.IdSucursal = idSucursal;
                // Each returned row becomes a PolizaDetail.
                List<PolizaDetail> polizaDetailList = dtMovimientos.ToList<PolizaDetail>();
                // Lines are added in sorted order: IdReferencia descending, then Orden ascending.
                // For example, lines (B,2), (A,1), (B,1) are added as (B,1), (B,2), (A,1). Each
                // one is flagged modified before it is added.
                polizaDetailList.OrderByDescending(d => d.IdReferencia).ThenBy(d => d.Orden).ToList().ForEach(movimiento =>
                {
                    movimiento.SetModified();
                    Poliza.Details.Add(movimiento);
                });

                // The concept joins the profile name, the branch name in brackets and the local
                // short date of FechaAfectacion, with no spaces between them.
                Poliza.Concepto = PolizaPerfil.Nombre + "[" + sucInfo.SucursalBase.Nombre + "]" + Poliza.FechaAfectacion.ToLocalTime().Date.ToShortDateString();

                Guid idLote = new Guid("00000000-0000-0000-0000-000000000000");
                // The batch id comes from the IdGuidLote column of the first row only. With no
                // rows, associations are neither loaded nor deleted, and Poliza.Asociaciones keeps
                // its initial value.
                if (dtMovimientos.Rows.Count > 0)
                {
                    idLote = new Guid(dtMovimientos.Rows[0]["IdGuidLote"].ToString());

                    sp = new StoredProcedure("Accounting", "AsociacionesLoteSEL", Connection, Transaction);
                    sp.Parameters.Add("@IdGuidLote", DbType.String).Value = idLote.ToString();
                    Poliza.Asociaciones = sp.GetTable();

                    // The loaded association rows are flagged modified. SaveAsociaciones in this
                    // class sends every row whatever its RowState.
                    foreach (DataRow dr in Poliza.Asociaciones.Rows)
                        dr.SetModified();

                    // Right after being copied into Poliza.Asociaciones, the batch's association
                    // rows are removed on the server. The in-memory table is what SaveAsociaciones
                    // later writes against the saved entry.
                    sp = new StoredProcedure("Accounting", "AsociacionesLoteDEL", Connection, Transaction);
                    sp.Parameters.Add("@IdGuidLote", DbType.String).Value = idLote.ToString();
                    sp.Execute();
                }
            }
            catch (Miratix.Data.CustomErrorException ex)
            {
                // Custom errors raised by the data layer keep their own message. Other errors get
                // a prefix plus the inner exception's message when there is one, otherwise their
                // own.
                throw new BusinessException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al generar la poliza: " + (ex.InnerException ?? ex).Message, ex);
            }

            return Poliza;
        }

        /// <summary>
        /// Contabiliza el documento segun los mapas de distribucion configurados.
        /// </summary>
        /// <param name="IdDocumento">Guarda el identificador de documento</param>
        /// <param name="IdWorkflowStep">Pasos de trabajo que activan la contabilización</param>
        /// <returns> Returna el numero de poliza que se genero o un mensaje con la razon de no haber encontrado una poliza </returns>
        public string ContabilizarByDocumento(string IdDocumento, int IdWorkflowStep)
        {
            // Runs ContabilizarByDocumento on the server for one document and workflow step, and
            // returns the id of the entry it created. The entry is created and saved by the
            // procedure, not by this class.
            string IdTit = string.Empty;
            string Mensaje = string.Empty;

            try
            {
                StoredProcedure sp = new StoredProcedure("Accounting", "ContabilizarByDocumento", Connection, Transaction);

                sp.Parameters.Add("@IdDocumento", DbType.String).Value = IdDocumento;
                sp.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = IdWorkflowStep;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                sp.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
                sp.Parameters.Add("@IdPolizaTit", DbType.String, ParameterDirection.InputOutput).Value = "";
                sp.Parameters.Add("@MessageResult", DbType.String, ParameterDirection.InputOutput).Value = "";

                IDbDataParameter prmIdPolizaTit = sp.Parameters["@IdPolizaTit"];
                prmIdPolizaTit.Size = 18;
                IDbDataParameter prmMessageResult = sp.Parameters["@MessageResult"];
                prmMessageResult.Size = 1024;

                sp.Execute();

                IdTit = prmIdPolizaTit.Value.ToString();
                Mensaje = prmMessageResult.Value.ToString();

                //* Si existe un error volvemos a lanar la excepcion.
                if (IdTit == string.Empty && Mensaje.Length>0)
                    throw new BusinessException("La poliza no se pudo generar: " + Mensaje);

                // An empty id with an empty message returns an empty string instead of throwing;
                // only an empty id with a non-empty message is treated as an error.
                return IdTit;
            }
            catch (Exception ex)
            {
                // This catch also wraps the BusinessException thrown above, so the procedure's
                // message ends up in the inner exception under the general text.
                throw new BusinessException("Problemas al intentar generar la póliza del perfil indicado.", ex);
            }
        }

        /// <summary>
        /// Contabiliza la cancelación del documento segun el ultimo mapa de distribucion configurados.
        /// </summary>
        /// <param name="IdDocumento">Guarda el identificador de documento</param>
        /// <returns> Returna el numero de poliza de cancelacion que se genero</returns>
        public string ContabilizarByDocumentoCancel(string IdDocumento, WorkflowStep WorkflowStep)
        {
            // PolizasTitLogCNL is given the document, the workflow step and the user, and returns
            // rows. The first row's IdPolizaTit names the entry to reverse. With no rows, nothing
            // is saved, and the method returns the Identity of the new, empty PolizaInfo created
            // here.
            PolizaInfo polizaOrigen = new PolizaInfo();
            PolizaInfo polizaCancelacion = new PolizaInfo();
            // A second PolizaService on the same connection and transaction does the load and the
            // save, using the GetDetail and Update overrides below. This way the extra header
            // fields and the associations are read and written too.
            PolizaService _polizaService = new PolizaService(this.SessionID, Connection, Transaction);
            try
            {
                StoredProcedure sp = new StoredProcedure("Accounting", "PolizasTitLogCNL", Connection, Transaction);

                sp.Parameters.Add("@IdDocumento", DbType.String).Value = IdDocumento;
                sp.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = WorkflowStep.IdWorkflowStep;
                sp.Parameters.Add("@UserDeactivate", DbType.Int32).Value = this.Session.User.Identity;

                DataTable dtResult = sp.GetTable();

                if (dtResult.Rows.Count > 0)
                {
                    //* Cargamos la poliza de referencia
                    polizaOrigen = _polizaService.GetDetail(dtResult.Rows[0]["IdPolizaTit"].ToString());

                    //* Invertimos los movimientos y guardamos la poliza de cancelacion
                    polizaCancelacion = ClonarToCNL(polizaOrigen);
                    // The reversed entry is saved as a new document, and the id returned is the
                    // Identity of the object that Update returns.
                    polizaCancelacion = _polizaService.Update(polizaCancelacion);
                }

                return polizaCancelacion.Identity;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al intentar generar la póliza del perfil indicado.", ex);
            }
        }

        /// <summary>
        /// Clona una poliza con signos invertidos
        /// </summary>
        /// <param name="PolizaOrigen">Poliza a clonar</param>
        /// <returns> Returna la poliza de cancelacion con los importes invertidos</returns>
        public PolizaInfo ClonarToCNL(PolizaInfo PolizaOrigen)
        {
            // Copies the currency, origin, profile, type, branch, exchange rate and concept
            // (prefixed with "CANCELACION:") from the source entry. FechaAfectacion, Folio and
            // Asociaciones are not copied, so they keep a new PolizaInfo's values.
            PolizaInfo polizaCancelacion = new PolizaInfo();

            polizaCancelacion.Concepto = "CANCELACION:" + PolizaOrigen.Concepto;
            polizaCancelacion.IdDivisa = PolizaOrigen.IdDivisa;
            polizaCancelacion.IdPolizaOrigen = PolizaOrigen.IdPolizaOrigen;
            polizaCancelacion.IdPolizaPerfil = PolizaOrigen.IdPolizaPerfil;
            polizaCancelacion.IdPolizaTipo = PolizaOrigen.IdPolizaTipo;
            polizaCancelacion.IdSucursal = PolizaOrigen.IdSucursal;
            polizaCancelacion.TipoCambio = PolizaOrigen.TipoCambio;
            foreach (PolizaDetail item in PolizaOrigen.Details)
            {
                PolizaDetail detail = item;
                // Cada movimiento se guarda como renglón nuevo (ID 0, agregado) de la póliza de
                // cancelación, no sobre el de la póliza origen.
                detail.ID = 0;
                detail.SetAdded();
                // Every amount changes sign, so a debit line becomes a credit line of the same
                // size. For example, 150.00 becomes -150.00 and -80.50 becomes 80.50.
                detail.Importe = detail.Importe * -1;
                polizaCancelacion.Details.Add(detail);
            }

            return  polizaCancelacion;
        }

        /// <summary>
        /// Obtiene un listado de polizas por empresa y servicio que se vana importar al sistema contable.
        /// </summary>
        /// <param name="idEmpresa">Identificador de empresa</param>
        /// <param name="idServicio">Identificador del servicio con el que se mando llamar.</param>
        /// <returns></returns>
        public DataTable InterfazLogList(int idEmpresa, int idServicio)
        {
            try
            {
                // Lists the entries waiting for import for one company and service; both ids are
                // passed straight to fxPolizasImportacionLogList.
                FunctionSQL fun = new FunctionSQL("Accounting", "fxPolizasImportacionLogList", Connection, Transaction);

                fun.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                fun.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;

                DataTable dtResult = fun.GetTable();

                return dtResult;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener las polizas a importar para la empresa seleccionada.", ex);
            }
        }

        /// <summary>
        /// Registra la poliza como importada en el log de exportación.
        /// </summary>
        /// <param name="IdPolizaTit">identificador de la poliza a registrar</param>
        /// <returns></returns>
        public bool Exportar(string IdPolizaTit)
        {
            // Calls PolizasTitImportar for one entry id. It returns true when the call succeeds
            // and throws a wrapped exception otherwise, so it never returns false.
            try
            {
                StoredProcedure sp = new StoredProcedure("Accounting", "PolizasTitImportar", Connection, Transaction);

                sp.Parameters.Add("@IdPolizaTit", DbType.String).Value = IdPolizaTit;

                sp.Execute();

                return true;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al marcar la poliza como importada.", ex);
            }
        }

        /// <summary>
        /// Actualiza las asociaciones existentes de las polizas de un mes de acuerdo a un dia
        /// </summary>
        /// <param name="Fecha">dia del mes a contabilizar</param>
        /// <returns></returns>
        public bool AsociacionesRefresh(DateTime Fecha)
        {
            // Runs PolizasAsociacionesRefresh with the given date. Like the other marking methods,
            // it returns true on success or throws, and never returns false.
            try
            {
                StoredProcedure sp = new StoredProcedure("Accounting", "PolizasAsociacionesRefresh", Connection, Transaction);

                sp.Parameters.Add("@IdPolizaTit", DbType.DateTime).Value = Fecha;

                sp.Execute();

                return true;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al marcar la poliza como importada.", ex);
            }
        }
        /// <summary>
        /// Crea un registro de la exportacion de una poliza
        /// </summary>
        /// <param name="IdPolizaTit">identificador de la poliza a registrar</param>
        /// <param name="Estatus">Estatus de la exportacion(Enum)</param>
        /// <param name="Mensaje">Mensaje de termino del proceso de exportacion</param>
        /// <returns></returns>
        public bool MarcarExportacion(string IdPolizaTit, ExportacionStatusEnum Estatus, string Mensaje)
        {
            try
            {
                // Records the outcome of one export: the entry id, the status and a free message.
                // Returns true or throws.
                StoredProcedure sp = new StoredProcedure("Accounting", "PolizasTitImportarMarcar", Connection, Transaction);

                sp.Parameters.Add("@IdPolizaTit", DbType.String).Value = IdPolizaTit;
                // The enum is sent through the Int32 @Resultado parameter.
                sp.Parameters.Add("@Resultado", DbType.Int32).Value = Estatus;
                sp.Parameters.Add("@ErrorMessage", DbType.String).Value = Mensaje;

                sp.Execute();

                return true;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al marcar la poliza como importada.", ex);
            }
        }

        /// <summary>
        /// Obtiene el log de acceso de la interfaz del sistema contable y la fecha que se para la interfaz 
        /// (se establece con el Stored PolizasImportacionLogEstatus).
        /// </summary>
        /// <returns>Retorna el log de la interfaz.</returns>
        public DataTable LoadLog(string IdPolizaTit)
        {
            try
            {
                // Returns fxPolizasTitLogList's rows for a single entry id, unchanged.
                FunctionSQL fun = new FunctionSQL("Accounting", "fxPolizasTitLogList", Connection, Transaction);

                fun.Parameters.Add("@IdPolizaTit", DbType.String).Value = IdPolizaTit;

                DataTable dtResult = fun.GetTable();

                return dtResult;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los registros de error de la poliza.", ex);
            }
        }

        /// <summary>
        /// Crea un registro para asociar a la poliza
        /// </summary>
        /// <param name="IdPolizaTit">IdPoliza</param>
        /// <param name="FechaSys">Fecha poliza</param>
        /// <param name="IdCuenta">Cuenta</param>
        /// <param name="Consecutivo">Referencia</param>
        /// <param name="uuid">UUID</param>
        /// <param name="IdCFDSerie">Serie cfd</param>
        /// <param name="Folio">Folio del cfd</param>
        /// <returns></returns>
        public bool AddAsociacion(string IdPoliza, DateTime FechaSys, int IdCuenta, int Consecutivo, 
            string uuid, int IdCFDSerie, Int64 Folio)
        {
            try
            {
                // Writes one association row through AsociacionesUPD, the same procedure
                // SaveAsociaciones calls for each row of an entry's table.
                StoredProcedure sp = new StoredProcedure("Accounting", "AsociacionesUPD", Connection, Transaction);

                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.Output).Value = 0;
                sp.Parameters.Add("@IdPolizaTit", DbType.String).Value = IdPoliza;
                sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = FechaSys.ToShortDateString();
                sp.Parameters.Add("@IdCuenta", DbType.Int32).Value = IdCuenta;
                sp.Parameters.Add("@Consecutivo", DbType.Int32).Value = Consecutivo;
                sp.Parameters.Add("@UUID", DbType.String).Value = uuid;
                sp.Parameters.Add("@IdCFDSerie", DbType.Int32).Value = IdCFDSerie;
                sp.Parameters.Add("@Folio", DbType.Int64).Value = Folio;

                sp.Execute();

                return true;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar una asociacion a la poliza.", ex);
            }
        }

        /// <summary>
        /// Elimina un registro de asociacion de una poliza
        /// </summary>
        /// <param name="IdPolizaTit">IdPoliza</param>
        /// <param name="FechaSys">Fecha poliza</param>
        /// <param name="IdCuenta">Cuenta</param>
        /// <param name="Consecutivo">Referencia</param>
        /// <param name="uuid">UUID</param>
        /// <returns></returns>
        public bool RemoveAsociacion(string IdPoliza, DateTime FechaSys, int IdCuenta, int Consecutivo,
            string uuid)
        {
            try
            {
                // An association to remove is identified by entry id, date, account, consecutive
                // and UUID. The series and folio used when adding it are not sent.
                StoredProcedure sp = new StoredProcedure("Accounting", "AsociacionesDEL", Connection, Transaction);

                sp.Parameters.Add("@IdPolizaTit", DbType.String).Value = IdPoliza;
                sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = FechaSys.ToShortDateString();
                sp.Parameters.Add("@IdCuenta", DbType.Int32).Value = IdCuenta;
                sp.Parameters.Add("@Consecutivo", DbType.Int32).Value = Consecutivo;
                sp.Parameters.Add("@UUID", DbType.String).Value = uuid;

                sp.Execute();

                return true;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al remover una asociacion a la poliza.", ex);
            }
        }

        /// <summary>
        /// Builds an entry, without saving it, for one branch and profile over a date range by
        /// running each distribution map of the profile through Contabilizador. The branch goes in
        /// as a SearchCondition, and the date and status rules go in as SQL filter text.
        /// </summary>
        public PolizaInfo ContabilizarMapaByPerfil(int idSucursal, int idPerfilPoliza, DateTime fechaIni, DateTime? fechaFin = null)
        {
            try
            {
                SearchCondition oCondition = new SearchCondition();
                oCondition.Value = idSucursal;
                oCondition.Field = "IdSucursal";
                oCondition.ValueType = typeof(int);
                oCondition.Operator = ConditionOperator.Igual;

                var oConditions = new SearchConditionCollection();

                oConditions.Add(oCondition);

                StringBuilder sbActivity = new StringBuilder();
                sbActivity.Append("FechaSys BETWEEN ");
                sbActivity.Append("'");
                // The FechaSys window is five days wider on each side than the posting-date range.
                // For a start day D and end day E, FechaSys runs from D-5 to E+5; with no end,
                // from D-5 to D+5. Dates are written as yyyyMMdd text.
                sbActivity.Append(fechaIni.AddDays(-5).ToString("yyyyMMdd"));

                if (fechaFin.HasValue && fechaFin is DateTime)
                {
                    sbActivity.Append("' AND '");
                    sbActivity.Append(fechaFin.Value.AddDays(5).ToString("yyyyMMdd"));
                    sbActivity.Append("'");
                }
                else
                {
                    sbActivity.Append("' AND '");
                    sbActivity.Append(fechaIni.AddDays(5).ToString("yyyyMMdd"));
                    sbActivity.Append("'");

                }

                // The posting date is compared by calendar day only, from fechaIni to fechaFin, or
                // just fechaIni when there is no end.
                sbActivity.Append(" AND CAST(FechaAfectacion AS DATE) BETWEEN '");
                sbActivity.Append(fechaIni.ToString("yyyyMMdd"));

                if (fechaFin.HasValue && fechaFin is DateTime)
                {
                    sbActivity.Append("' AND '");
                    sbActivity.Append(fechaFin.Value.ToString("yyyyMMdd"));
                    sbActivity.Append("'");

                }
                else
                {
                    sbActivity.Append("' AND '");
                    sbActivity.Append(fechaIni.ToString("yyyyMMdd"));
                    sbActivity.Append("'");
                }

                sbActivity.Append(" AND IdStatus = 2");

                Contabilizador contabilizador = new Contabilizador(this.Session.SessionID, this.Connection, this.Transaction);

                MapaDistribucionService _mapDisService = new MapaDistribucionService(this.Session.SessionID, Connection, Transaction);
                // The maps come from the profile id. With no maps, both loops do nothing, and the
                // entry comes back with only its header.
                List<MapaDistribucionInfo> mapList = _mapDisService.GetByPerfil(idPerfilPoliza);

                SucursalService _sucursalService = new SucursalService(this.SessionID, this.Connection, this.Transaction);
                SucursalInfo _sucursalInfo = _sucursalService.GetDetailFromCache(idSucursal);

                EmpresaService _empresaService = new EmpresaService(this.SessionID, this.Connection, this.Transaction);
                EmpresaInfo _empresaInfo = _empresaService.GetDetailFromCache(_sucursalInfo.IdCompany);

                PolizaPerfilService polizaPerfilService = new PolizaPerfilService(this.SessionID, this.Connection, this.Transaction);
                PolizaPerfilInfo polizaPerfilInfo = polizaPerfilService.GetDetailFromCache(idPerfilPoliza);


                PolizaInfo Poliza = new PolizaInfo();
                Poliza.Concepto = polizaPerfilInfo.Nombre + "[" + _sucursalInfo.SucursalBase.Nombre + "]" + Poliza.FechaAfectacion.ToLocalTime().Date.ToShortDateString();

                // Only range "D" sets the posting date, to fechaIni in UTC.
                if (polizaPerfilInfo.Rango == "D")
                {
                    Poliza.FechaAfectacion = fechaIni.ToUniversalTime();
                }

                Poliza.IdPolizaPerfil = idPerfilPoliza;
                Poliza.IdDivisa = _empresaInfo.IdDivisa;
                Poliza.IdPolizaPerfil = polizaPerfilInfo.Identity;
                Poliza.IdPolizaOrigen = 1; // Tipo manual
                Poliza.IdPolizaTipo = polizaPerfilInfo.IdPolizaTipo;
                Poliza.IdSucursal = idSucursal;

                foreach (MapaDistribucionInfo mapa in mapList)
                {
                    // First pass: each map gets the elements that match the branch condition and
                    // the date filter, and adds lines to the same Poliza.
                    var lst = contabilizador.GetElementos(mapa.Identity, oConditions, sbActivity.ToString());

                    contabilizador.GenerarPoliza(mapa.Identity, lst, Poliza, false, null, 0);
                }

                foreach (MapaDistribucionInfo mapa in mapList)
                {
                    // Second pass: this starts only after every map has run its first pass. It
                    // gives each map the entry itself as the source element and the entry as the
                    // target.
                    contabilizador.GenerarPoliza(mapa.Identity, Poliza, Poliza, false, null, 0);
                }

                int contador = 0;
                // Sorting makes a separate list, so Details keeps its own order; the sort only
                // decides the numbering. Consecutivo counts only lines with an account. For
                // example, sorted lines with IdCuenta 0, 12, 0, 7 get 1 and 2 on the second and
                // fourth lines, and the others keep their values.
                Poliza.Details.OrderByDescending(d => d.IdReferencia).ThenBy(d => d.Orden).ToList().ForEach(movimiento =>
                {
                    movimiento.SetModified();
                    if (movimiento.IdCuenta > 0)
                    {
                        CuentaService _cuentaSer = new CuentaService(this.Session.SessionID, this.Connection, this.Transaction);
                        // The account's Code is read from cache and copied to CuentaText so the
                        // line shows the account code.
                        CuentaInfo _cuentaInfo = _cuentaSer.GetDetailFromCache(movimiento.IdCuenta);
                        movimiento.CuentaText = _cuentaInfo.Code;
                        movimiento.Consecutivo = ++contador;
                    }
                });

                return Poliza;
            }
            catch (BusinessException abe)
            {
                // Business errors from the helpers pass through without another wrapper; any other
                // error is wrapped with a general message below.
                throw abe;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al contabilizar por mapa de distribucion", ex);
            }
        }

        /// <summary>
        /// Genera una poliza contable a partir de un mapa de distribucion
        /// </summary>
        /// <param name="idDocumento">Identificador del documento a contabilizar</param>
        /// <param name="idPerfilPoliza">Perfil de poliza a utilizar</param>
        /// <param name="idSucursal">Sucursal del documento</param>
        /// <returns></returns>
        public PolizaInfo ContabilizarMapaByDocumento(string idDocumento, int idPerfilPoliza, int idSucursal)
        {
            // Builds an entry, without saving it, for a single document by running each
            // distribution map of the profile. The header comes from the profile, the branch and
            // the company, as in ContabilizarMapaByPerfil. Here, though, the posting date and the
            // concept can be replaced by values taken from the document.
            try
            {
                PolizaPerfilService polizaPerfilService = new PolizaPerfilService(this.SessionID, this.Connection, this.Transaction);
                PolizaPerfilInfo polizaPerfilInfo = polizaPerfilService.GetDetailFromCache(idPerfilPoliza);

                SucursalService _sucursalService = new SucursalService(this.SessionID, this.Connection, this.Transaction);
                SucursalInfo _sucursalInfo = _sucursalService.GetDetailFromCache(idSucursal);

                EmpresaService _empresaService = new EmpresaService(this.SessionID, this.Connection, this.Transaction);
                EmpresaInfo _empresaInfo = _empresaService.GetDetailFromCache(_sucursalInfo.IdCompany);

                PolizaInfo Poliza = new PolizaInfo();
                Poliza.Concepto = polizaPerfilInfo.Nombre + "[" + _sucursalInfo.SucursalBase.Nombre + "]" + Poliza.FechaAfectacion.ToLocalTime().Date.ToShortDateString();
                Poliza.IdPolizaPerfil = idPerfilPoliza;
                Poliza.IdDivisa = _empresaInfo.IdDivisa;
                Poliza.IdPolizaPerfil = polizaPerfilInfo.Identity;
                Poliza.IdPolizaOrigen = 1; // Tipo manual
                Poliza.IdPolizaTipo = polizaPerfilInfo.IdPolizaTipo;
                Poliza.IdSucursal = idSucursal;

                MapaDistribucionService _mapDisService = new MapaDistribucionService(this.Session.SessionID, Connection, Transaction);
                List<MapaDistribucionInfo> mapList = _mapDisService.GetByPerfil(idPerfilPoliza);
                Contabilizador contabilizador = new Contabilizador(this.Session.SessionID, this.Connection, this.Transaction);

                foreach (MapaDistribucionInfo mapa in mapList)
                {
                    var documentInfo = contabilizador.GetDocumentoById(mapa.Identity, idDocumento);
                    // Setting Element before GenerarPoliza makes the loaded document the
                    // contabilizador's current element for this map and for the concept evaluation
                    // that follows.
                    contabilizador.Element = documentInfo;
                    contabilizador.GenerarPoliza(mapa.Identity, documentInfo, Poliza, false, null, 0);

                    // The posting date is copied only when the document's direct base type is a
                    // constructed DocumentInfo<T> and its FechaAfectacion property holds a
                    // DateTimeOffset. With several maps, the last match wins.
                    if (documentInfo.GetType().BaseType.IsGenericType && documentInfo.GetType().BaseType.GetGenericTypeDefinition() == typeof(DocumentInfo<>))
                    {
                        var property = documentInfo.GetType().GetProperty("FechaAfectacion");
                        var value = property?.GetValue(documentInfo, null);
                        if (value?.GetType() == typeof(DateTimeOffset))
                        {
                            Poliza.FechaAfectacion = (DateTimeOffset)value;
                        }
                    }

                    if (!string.IsNullOrEmpty(mapa.CodeConcepto))
                    {
                        //* Si encontramos el concepto asignamos el concepto 
                        var task = contabilizador.ContabilizarAsync<string>(mapa.CodeConcepto);
                        // Wait blocks until the concept expression is done. If it fails, Wait
                        // throws, and the outer catch wraps the error with the document id.
                        task.Wait();

                        if (!task.IsFaulted)
                        {
                            // With several maps, the concept of the last map that has a
                            // CodeConcepto replaces the one built from the profile and branch.
                            Poliza.Concepto = task.Result;
                        }
                    }
                }

                foreach (MapaDistribucionInfo mapa in mapList)
                {
                    // As in ContabilizarMapaByPerfil, the second pass starts after every map's
                    // first pass and gives each map the entry itself as its source.
                    contabilizador.GenerarPoliza(mapa.Identity, Poliza, Poliza, false, null, 0);
                }

                int contador = 0;
                // Same numbering as ContabilizarMapaByPerfil: Details keeps its order, and
                // Consecutivo counts only lines with an account, in the sorted order.
                Poliza.Details.OrderByDescending(d => d.IdReferencia).ThenBy(d => d.Orden).ToList().ForEach(movimiento =>
                {
                    movimiento.SetModified();
                    if (movimiento.IdCuenta > 0)
                    {
                        CuentaService _cuentaSer = new CuentaService(this.Session.SessionID, this.Connection, this.Transaction);
                        CuentaInfo _cuentaInfo = _cuentaSer.GetDetailFromCache(movimiento.IdCuenta);
                        movimiento.CuentaText = _cuentaInfo.Code;
                        movimiento.Consecutivo = ++contador;
                    }
                });


                return Poliza;
            }
            catch (BusinessException abe)
            {
                // Business errors pass through unchanged; anything else is wrapped with the
                // document id in the message.
                throw abe;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al contabilizar por mapa de distribucion el documento " + idDocumento, ex);
            }
        }

        #endregion methods

        #region ctor
        /// <summary>
        /// Gives the base the schema, the header and detail table names, a code and the key column
        /// name, then stores the connection and transaction used by every procedure and function
        /// here.
        /// </summary>
        public PolizaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Accounting", "PolizasTit", "PolizasDet", "ACCOUNTING_POLIZA", "IdPolizaTit", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        /// <summary>
        /// The shorter constructors chain to the full one, filling the missing arguments with null
        /// or Guid.Empty.
        /// </summary>
        public PolizaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public PolizaService(Guid sessionID) : this(sessionID, null) { }
        internal PolizaService() : this(Guid.Empty) { }

        public override PolizaInfo Create()
        {
            return new PolizaInfo();
        }
        #endregion ctor

        #region voids
        /// <summary>
        /// Requires at least one line; that count includes lines marked DELETED. Every line not in
        /// the DELETED state must have a non-zero account, a non-zero amount and an Afectador other
        /// than the empty string. For example, a DELETED line with Importe 0 passes, and a null
        /// Afectador also passes the last check. The method either throws or returns true.
        /// </summary>
        private bool ValidateDetail(PolizaInfo poliza)
        {
            if (poliza.Details.Count == 0)
            {
                throw new BusinessException("La poliza debe contener al menos un movimiento.");
            }
            else
            {
                foreach (PolizaDetail detalle in poliza.Details)
                {
                    if (detalle.IdCuenta == 0 && detalle.State != "DELETED")
                        throw new BusinessException("Todas las partidas deben contener una cuenta contable.");
                    if (detalle.Importe == 0 && detalle.State != "DELETED")
                        throw new BusinessException("El monto de Cargo o Abono debe ser diferente de cero.");
                    if (detalle.Afectador == string.Empty && detalle.State != "DELETED")
                        throw new BusinessException("El monto de Cargo o Abono debe ser diferente de cero.");
                }
            }
            return true;
        }
        /// <summary>
        /// Checks run in order: currency, then balance, then lines, then the base rules. Debits and
        /// credits are compared after rounding to two decimals. For example, 1000.004 and 999.996
        /// both round to 1000.00 and pass, while 1000.01 against 1000.00 fails.
        /// </summary>
        protected override bool ValidateInfo(PolizaInfo info)
        {
            if (info.IdDivisa == 0)
                throw new BusinessException("No se ha establecido la divisa de la póliza.");
            if (Math.Round(info.Cargos, 2) != Math.Round(info.Abonos, 2))
                throw new BusinessException("Los montos de la poliza no cuadran.");
            if (ValidateDetail(info))
                return base.ValidateInfo(info);
            else
                return true;
        }
        public override PolizaInfo GetDetail(string documentId)
        {
            // The base load fills DocInfo, and the extra header columns are then read from it.
            var info = base.GetDetail(documentId);
            // These casts expect values of exactly these types and fail on DBNull. Only
            // HoraContabilizacion falls back, to 1 Jan 1900, when the column is null.
            info.Folio = (int)DocInfo["Folio"];
            info._IdPeriodo = (string)DocInfo["IdPeriodo"];
            info._FechaPeriodo = (DateTime)DocInfo["FechaPeriodo"];
            info.IdPolizaTipo = (int)DocInfo["IdPolizaTipo"];
            info.IdPolizaOrigen = (int)DocInfo["IdPolizaOrigen"];
            info.IdPolizaPerfil = (int)DocInfo["IdPolizaPerfil"];
            info.IdDivisa = (int)DocInfo["IdDivisa"];
            info.TipoCambio = (decimal)DocInfo["TipoCambio"];
            info.Concepto = DocInfo["Concepto"].ToString();
            info.ImportacionEstatus = DocInfo["ImportacionEstatus"].ToString();
            if (DocInfo["HoraContabilizacion"] != DBNull.Value) info._HoraContabilizacion = (DateTime)DocInfo["HoraContabilizacion"]; else info._HoraContabilizacion = new DateTime(1900, 1, 1);
            // The associations are read with a separate query by the entry's Identity.
            info.Asociaciones = LoadAsociaciones(info.Identity);
            return info;
        }

        public override PolizaInfo Update(PolizaInfo poliza)
        {
            // For a new entry, identified by an empty Identity, association rows still in the
            // Unchanged state are flagged modified.
            if (poliza.Identity == "")
            {
                foreach (DataRow dr in poliza.Asociaciones.Rows)
                    if (dr.RowState == DataRowState.Unchanged)
                        dr.SetModified();
            }

            // The header parameters are added to SPUpdate before base.Update so they are in place
            // when the base save runs.
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = poliza.FechaAfectacion;
            SPUpdate.Parameters.Add("@Folio", DbType.Int32).Value = poliza.Folio;
            SPUpdate.Parameters.Add("@IdPolizaTipo", DbType.Int32).Value = poliza.IdPolizaTipo;
            SPUpdate.Parameters.Add("@IdPolizaOrigen", DbType.Int32).Value = poliza.IdPolizaOrigen;
            SPUpdate.Parameters.Add("@IdPolizaPerfil", DbType.Int32).Value = poliza.IdPolizaPerfil;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = poliza.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = poliza.TipoCambio;
            SPUpdate.Parameters.Add("@Cargos", DbType.Decimal).Value = poliza.Cargos;
            SPUpdate.Parameters.Add("@Abonos", DbType.Decimal).Value = poliza.Abonos;
            SPUpdate.Parameters.Add("@Concepto", DbType.String).Value = poliza.Concepto;

            PolizaInfo _saveResult = base.Update(poliza);

            // Associations are saved after the base save, using the identity and FechaSys of the
            // poliza argument.
            SaveAsociaciones(poliza);

            return _saveResult;
        }
        public override PolizaDetail CreateDetail()
        {
            return new PolizaDetail();
        }
        protected override void UpdateDetail(PolizaInfo document, PolizaDetail docDetail)
        {
            // A reference date on or before 1 Jan 1900 is raised to exactly 1 Jan 1900. For
            // example, DateTime.MinValue is saved as 1900-01-01.
            if (docDetail.FechaReferencia <= new DateTime(1900, 1, 1))
                docDetail.FechaReferencia = new DateTime(1900, 1, 1);

            StoredProcedure sp = new StoredProcedure("Accounting", "PolizasDetUPD", Connection, Transaction);

            // Each line is saved with the header's Identity and FechaSys, so the header's values
            // decide which entry and date the line is written under.
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            sp.Parameters.Add("@IdDocumento", DbType.String).Value = document.Identity;
            sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            sp.Parameters.Add("@IdCuenta", DbType.Int32).Value = docDetail.IdCuenta;
            sp.Parameters.Add("@Afectador", DbType.String).Value = docDetail.Afectador;
            sp.Parameters.Add("@Importe", DbType.Decimal).Value = docDetail.Importe;
            sp.Parameters.Add("@IdIndicador", DbType.Int32).Value = docDetail.IdIndicador;
            sp.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = docDetail.IdCentroCosto;
            sp.Parameters.Add("@IdCentroBeneficio", DbType.Int32).Value = docDetail.IdCentroBeneficio;
            sp.Parameters.Add("@IdSegmentoNegocio", DbType.Int32).Value = docDetail.IdSegmentoNegocio;
            sp.Parameters.Add("@IdReferencia", DbType.String).Value = docDetail.IdReferencia;
            sp.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = docDetail.FechaReferencia;
            sp.Parameters.Add("@Referencia", DbType.String).Value = docDetail.Referencia;
            sp.Parameters.Add("@Orden", DbType.String).Value = docDetail.Orden;
            sp.Parameters.Add("@Notas", DbType.String).Value = docDetail.Notas;
            sp.Parameters.Add("@Consecutivo", DbType.Int32).Value = docDetail.Consecutivo;

            sp.Execute();
        }
        protected override void ApplyActivity(PolizaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }
        protected override void CancelActivity(PolizaInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        public DataTable LoadAsociaciones(string IdPolizaTit)
        {
            try
            {
                // Returns fxPolizasTitAsociacionesSEL's rows for one entry id; GetDetail stores
                // them in Asociaciones.
                FunctionSQL fun = new FunctionSQL("Accounting", "fxPolizasTitAsociacionesSEL", this.Connection, this.Transaction);

                fun.Parameters.Add("@IdPolizaTit", DbType.String).Value = IdPolizaTit;

                DataTable dtResult = fun.GetTable();

                return dtResult;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener las asociaciones relacionadas a esta póliza.", ex);
            }
        }
        public void SaveAsociaciones(PolizaInfo Poliza)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Accounting", "AsociacionesUPD", Connection, Transaction);

                // Every row in the table is sent to AsociacionesUPD, whatever its RowState. If one
                // row fails, the loop stops, and the rows already sent stay in the caller's
                // transaction.
                foreach (DataRow dr in Poliza.Asociaciones.Rows)
                {
                    sp = new StoredProcedure("Accounting", "AsociacionesUPD", this.Connection, this.Transaction);

                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.Output).Value = 0;
                    sp.Parameters.Add("@IdPolizaTit", DbType.String).Value = Poliza.Identity;
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = Poliza.FechaSys;
                    // The columns are read by the names idCuenta, consecutivo, uuid, idCFDSerie
                    // and folio, and the UUID is sent as text.
                    sp.Parameters.Add("@IdCuenta", DbType.Int32).Value = dr["idCuenta"];
                    sp.Parameters.Add("@Consecutivo", DbType.Int32).Value = dr["consecutivo"];
                    sp.Parameters.Add("@UUID", DbType.String).Value = dr["uuid"].ToString();
                    sp.Parameters.Add("@IdCFDSerie", DbType.Int32).Value = dr["idCFDSerie"];
                    sp.Parameters.Add("@Folio", DbType.Int64).Value = dr["folio"];

                    sp.Execute();
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar las asociaciones relacionadas a esta póliza.", ex);
            }
        }
        #endregion voids
    }
}
