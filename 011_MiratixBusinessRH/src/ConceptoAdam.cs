/*
 * Maintains ADAM concepts together with their expressions and each expression's parameters, a
 * three-level tree saved through stored procedures. ConceptoAdamService loads a concept with its
 * expressions and parameters. It saves the tree by walking each child's tracked State: DELETED
 * rows are removed, other non-UNCHANGED rows are upserted, and IDs returned by the procedures link
 * new children to their parent. Two query methods turn id lists from database functions into
 * cached concept details. ConceptoAdamFacade opens a connection per call and wraps expression
 * saves in a transaction.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Business.RH
{
    public class ConceptoAdamService : CatalogService<ConceptoAdamInfo>
    {
        /// <summary>
        /// fxConceptosAdamIndemizacion returns concept ids for the company and branch. Each id is
        /// then resolved through GetDetailFromCache on a new service that shares this session,
        /// connection and transaction. The list therefore follows the function's row order, and an
        /// empty table gives an empty list.
        /// </summary>
        public List<ConceptoAdamInfo> GetConceptoIndemnizacion(int idCompania, int idSucursal)
        {
            try
            {
                List<ConceptoAdamInfo> conceptos = new List<ConceptoAdamInfo>();
                FunctionSQL fxConceptosAdamIndemizacion = new FunctionSQL("RH", "fxConceptosAdamIndemizacion", Connection, Transaction);
                fxConceptosAdamIndemizacion.Parameters.Add("@IdCompania", DbType.Int32).Value = idCompania;
                fxConceptosAdamIndemizacion.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                DataTable dtConceptos = fxConceptosAdamIndemizacion.GetTable();
                foreach (DataRow row in dtConceptos.Rows)
                {
                    ConceptoAdamService service = new ConceptoAdamService(this.SessionID, this.Connection, this.Transaction);
                    ConceptoAdamInfo conceptoAdam = service.GetDetailFromCache((int)row["IdConceptoAdam"]);
                    conceptos.Add(conceptoAdam);
                }
                return conceptos;
            }
            catch (BusinessException ex)
            {
                // A BusinessException raised inside passes through unwrapped. Any other error
                // becomes a BusinessException with this method's message and the original as inner
                // exception. The same pattern repeats in the methods below.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los conceptos de indemnizacion", ex);
            }
        }

        /// <summary>
        /// Same steps as GetConceptoIndemnizacion, but the ids come from fxConceptosAdamDeudor.
        /// Only the error message differs otherwise.
        /// </summary>
        public List<ConceptoAdamInfo> GetConceptoDeudorInterno(int idCompania, int idSucursal)
        {
            try
            {
                List<ConceptoAdamInfo> conceptos = new List<ConceptoAdamInfo>();
                FunctionSQL fxConceptosAdamIndemizacion = new FunctionSQL("RH", "fxConceptosAdamDeudor", Connection, Transaction);
                fxConceptosAdamIndemizacion.Parameters.Add("@IdCompania", DbType.Int32).Value = idCompania;
                fxConceptosAdamIndemizacion.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                DataTable dtConceptos = fxConceptosAdamIndemizacion.GetTable();
                foreach (DataRow row in dtConceptos.Rows)
                {
                    ConceptoAdamService service = new ConceptoAdamService(this.SessionID, this.Connection, this.Transaction);
                    ConceptoAdamInfo conceptoAdam = service.GetDetailFromCache((int)row["IdConceptoAdam"]);
                    conceptos.Add(conceptoAdam);
                }
                return conceptos;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los conceptos de deudor interno", ex);
            }
        }

        #region Expresion

        /// <summary>
        /// Maps the rows returned for one expression ID and attaches each row's parameters. It then
        /// returns the first row, or null when the function returns no rows, through
        /// FirstOrDefault. Parameters are fetched for every row before the first is chosen.
        /// </summary>
        public ConceptoExpresionItem GetExpresion(int idCeonceptoExpresion)
        {
            try
            {
                FunctionSQL fxConceptosExpresionesSEL = new FunctionSQL("RH", "fxConceptosExpresionesSEL", Connection, Transaction);
                fxConceptosExpresionesSEL.Parameters.Add("@ID", DbType.Int32).Value = idCeonceptoExpresion;
                DataTable dtExpresiones = fxConceptosExpresionesSEL.GetTable();
                var expresiones = DataTableUtils.ToList<ConceptoExpresionItem>(dtExpresiones);
                expresiones.ForEach(expresion => { expresion.ExpresionesParametros = this.GetParametros(expresion.ID); });
                var expresionConcepto = expresiones.FirstOrDefault();
                return expresionConcepto;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar las expresiones", ex);
            }
        }

        /// <summary>
        /// Returns all expressions of one concept, each with its parameter list filled by
        /// GetParametros. That costs one extra query per expression: a concept with 4 expressions
        /// takes 5 function calls. GetDetail and Update both reload through this method.
        /// </summary>
        public List<ConceptoExpresionItem> GetExpresiones(int idConcepto)
        {
            try
            {
                FunctionSQL fxConceptosExpresionesByConcepto = new FunctionSQL("RH", "fxConceptosExpresionesByConcepto", Connection, Transaction);
                fxConceptosExpresionesByConcepto.Parameters.Add("@IdConcepto", DbType.Int32).Value = idConcepto;
                DataTable dtExpresiones = fxConceptosExpresionesByConcepto.GetTable();
                var expresiones = DataTableUtils.ToList<ConceptoExpresionItem>(dtExpresiones);
                expresiones.ForEach(expresion => { expresion.ExpresionesParametros = this.GetParametros(expresion.ID); });
                return expresiones;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar las expresiones", ex);
            }
        }

        public void UpdateExpresion(int idConcepto, ConceptoExpresionItem expresion)
        {
            try
            {
                StoredProcedure spConceptosExpresionesUPD = new StoredProcedure("RH", "ConceptosExpresionesUPD", Connection, Transaction);
                // InputOutput lets the procedure return the ID it stored. The cast after Execute
                // expects an int in that output.
                spConceptosExpresionesUPD.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = expresion.ID;
                spConceptosExpresionesUPD.Parameters.Add("@IdConcepto", DbType.Int32).Value = idConcepto;
                spConceptosExpresionesUPD.Parameters.Add("@Codigo", DbType.String).Value = expresion.Codigo;
                spConceptosExpresionesUPD.Parameters.Add("@Nombre", DbType.String).Value = expresion.Nombre;
                spConceptosExpresionesUPD.Parameters.Add("@TipoExpresion", DbType.String).Value = expresion.TipoExpresion;
                spConceptosExpresionesUPD.Parameters.Add("@Expresion", DbType.String).Value = expresion.Expresion;
                spConceptosExpresionesUPD.Parameters.Add("@Orden", DbType.Int32).Value = expresion.Orden;
                spConceptosExpresionesUPD.Parameters.Add("@Grupo", DbType.String).Value = expresion.Grupo;
                spConceptosExpresionesUPD.Parameters.Add("@Origen", DbType.String).Value = expresion.Origen;

                spConceptosExpresionesUPD.Execute();
                expresion.ID = (int)spConceptosExpresionesUPD.Parameters["@ID"].Value;
                // Parameters follow their State: DELETED removes stored ones, UNCHANGED is
                // skipped, and any other State goes to UpdateParametro under the expression's
                // current ID. For example, take three parameters whose states are UNCHANGED,
                // DELETED with ID 7, and some other value. The first is ignored, row 7 is deleted,
                // and the third is upserted.
                expresion.ExpresionesParametros.ForEach(param =>
                {
                    // Deleted parameters with no ID were never stored, so they are skipped.
                    if(param.State == "DELETED")
                    {
                        if (param.ID > 0)
                        {
                            this.DeleteParametro(param.ID);
                        }
                    }
                    else if (param.State != "UNCHANGED")
                    {
                        this.UpdateParametro(expresion.ID, param);
                    }
                });
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la expresión del concepto", ex);
            }
        }

        /// <summary>
        /// Update calls this for every expression in DELETED state, passing the ID the expression
        /// carries.
        /// </summary>
        public void DeleteExpresion(int idConceptoExpresion)
        {
            try
            {
                StoredProcedure spConceptosExpresionesDEL = new StoredProcedure("RH", "ConceptosExpresionesDEL", Connection, Transaction);
                spConceptosExpresionesDEL.Parameters.Add("@ID", DbType.Int32).Value = idConceptoExpresion;
                spConceptosExpresionesDEL.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar la expresión del concepto", ex);
            }
        }
        #endregion

        #region Parámetros
        public void UpdateParametro(int idConceptoExpresion, ExpresionParametroItem parametro)
        {
            try
            {
                StoredProcedure spExpresionesParametrosUPD = new StoredProcedure("RH", "ExpresionesParametrosUPD", Connection, Transaction);
                spExpresionesParametrosUPD.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = parametro.ID;
                spExpresionesParametrosUPD.Parameters.Add("@IdExpresion", DbType.Int32).Value = idConceptoExpresion;
                spExpresionesParametrosUPD.Parameters.Add("@ParameterName", DbType.String).Value = parametro.ParameterName;
                spExpresionesParametrosUPD.Parameters.Add("@TypeValue", DbType.Int32).Value = parametro.TypeValue;
                spExpresionesParametrosUPD.Parameters.Add("@ParameterExpresion", DbType.String).Value = parametro.ParameterExpresion;
                spExpresionesParametrosUPD.Execute();
                parametro.ID = (int)spExpresionesParametrosUPD.Parameters["@ID"].Value;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el parámetro", ex);
            }
        }

        /// <summary>
        /// UpdateExpresion calls this only for DELETED parameters whose ID is above 0.
        /// </summary>
        public void DeleteParametro(int idExpresionParametro)
        {
            try
            {
                StoredProcedure spExpresionesParametrosDEL = new StoredProcedure("RH", "ExpresionesParametrosDEL", Connection, Transaction);
                spExpresionesParametrosDEL.Parameters.Add("@ID", DbType.Int32).Value = idExpresionParametro;
                spExpresionesParametrosDEL.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el parámetro", ex);
            }
        }

        /// <summary>
        /// Maps the parameter rows of one expression onto ExpresionParametroItem. GetExpresion and
        /// GetExpresiones both use it.
        /// </summary>
        public List<ExpresionParametroItem> GetParametros(int idExpresion)
        {
            try
            {
                FunctionSQL fxExpresionesParametrosByExpresion = new FunctionSQL("RH", "fxExpresionesParametrosByExpresion", Connection, Transaction);
                fxExpresionesParametrosByExpresion.Parameters.Add("@IdExpresion", DbType.Int32).Value = idExpresion;
                var result = fxExpresionesParametrosByExpresion.GetTable();
                return DataTableUtils.ToList<ExpresionParametroItem>(result);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los parametros de la expresión", ex);
            }
        }


        #endregion


        #region [ Constructors ]

        /// <summary>
        /// Binds to the caller's connection and transaction. GetConceptoIndemnizacion,
        /// GetConceptoDeudorInterno and GetDetail pass these same three values to the services they
        /// create, so nested reads share this connection and transaction.
        /// </summary>
        public ConceptoAdamService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("RH", "ConceptosAdam", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public ConceptoAdamService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {

        }

        public ConceptoAdamService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        /// <summary>
        /// Parameterless form with a Guid.Empty session and no connection. ConceptoAdamFacade's
        /// constructor uses it.
        /// </summary>
        internal ConceptoAdamService()
            : this(Guid.Empty)
        {

        }

        #endregion

        /// <summary>
        /// The base GetDetail runs first, and the concept columns are then read from ItemInfo with
        /// direct casts, so each column must hold a value of the cast type. Expressions and their
        /// parameters are reloaded on every call. TipoPerDed is fetched from cache only when
        /// IdTipoPerDed is above 0; for 0 it stays null.
        /// </summary>
        public override void GetDetail(int idConceptoAdam, ConceptoAdamInfo conceptoAdam, bool checkStatus)
        {
            base.GetDetail(idConceptoAdam, conceptoAdam, checkStatus);
            conceptoAdam.Concepto = (int)ItemInfo["Concepto"];
            conceptoAdam.Descripcion = ItemInfo["Descripcion"].ToString();
            conceptoAdam.Abreviatura = ItemInfo["Abreviatura"].ToString();
            conceptoAdam.TipoTransaccion = (int)ItemInfo["TipoTransaccion"];
            conceptoAdam.IdTipoPerDed = (int)ItemInfo["IdTipoPerDed"];
            conceptoAdam.IdCompania = (int)ItemInfo["IdCompania"];

            conceptoAdam.Indemnizacion = (bool)ItemInfo["Indemnizacion"];
            conceptoAdam.DeudorInterno = (bool)ItemInfo["DeudorInterno"];
            conceptoAdam.Acumulable = (bool)ItemInfo["Acumulable"];
            conceptoAdam.Formula = (string)ItemInfo["Formula"];
            conceptoAdam.IdCuenta = (int)ItemInfo["IdCuenta"];

            conceptoAdam.Expresiones = this.GetExpresiones(idConceptoAdam);
            if (conceptoAdam.IdTipoPerDed > 0)
            {
                TipoPerDedService tipoPerDedService = new TipoPerDedService(this.SessionID, this.Connection, this.Transaction);
                conceptoAdam.TipoPerDed = tipoPerDedService.GetDetailFromCache(conceptoAdam.IdTipoPerDed);
            }            
        }

        /// <summary>
        /// Order matters here. The concept's parameters are added to SPUpdate, and base.Update
        /// saves the concept and returns its Identity. Only then is each expression deleted or
        /// upserted under that Identity, so new expressions of a new concept get the right parent.
        /// ClearCache runs last, after every expression write.
        /// </summary>
        public override ConceptoAdamInfo Update(ConceptoAdamInfo conceptoAdam)
        {
            this.SPUpdate.Parameters.Add("@Concepto", DbType.Int32).Value = conceptoAdam.Concepto;
            this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = conceptoAdam.Descripcion;
            this.SPUpdate.Parameters.Add("@Abreviatura", DbType.String).Value = conceptoAdam.Abreviatura;
            this.SPUpdate.Parameters.Add("@TipoTransaccion", DbType.Int32).Value = conceptoAdam.TipoTransaccion;
            this.SPUpdate.Parameters.Add("@IdTipoPerDed", DbType.Int32).Value = conceptoAdam.IdTipoPerDed;
            this.SPUpdate.Parameters.Add("@IdCompania", DbType.Int32).Value = conceptoAdam.IdCompania;
            this.SPUpdate.Parameters.Add("@Indemnizacion", DbType.Boolean).Value = conceptoAdam.Indemnizacion;
            this.SPUpdate.Parameters.Add("@DeudorInterno", DbType.Boolean).Value = conceptoAdam.DeudorInterno;
            this.SPUpdate.Parameters.Add("@Acumulable", DbType.Boolean).Value = conceptoAdam.Acumulable;
            this.SPUpdate.Parameters.Add("@Formula", DbType.String).Value = conceptoAdam.Formula;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = conceptoAdam.IdCuenta;
            var resultInfo = base.Update(conceptoAdam);
            // DELETED expressions go to DeleteExpresion with their ID, and UNCHANGED ones are
            // skipped. Any other State goes to UpdateExpresion, which also saves that expression's
            // parameters.
            conceptoAdam.Expresiones.ForEach(expresion =>
            {
                if(expresion.State == "DELETED")
                {
                    this.DeleteExpresion(expresion.ID);
                }
                else if(expresion.State != "UNCHANGED")
                {
                    this.UpdateExpresion(resultInfo.Identity, expresion);
                }
            });
            // Reloading replaces the list on the result, so expressions removed as DELETED drop
            // out and new ones carry their stored IDs.
            resultInfo.Expresiones = this.GetExpresiones(resultInfo.Identity);
            base.ClearCache(resultInfo.Identity);
            return resultInfo;
        }

        protected override bool ValidateInfo(ConceptoAdamInfo conceptoAdam)
        {
            return base.ValidateInfo(conceptoAdam);
        }


        public override ConceptoAdamInfo Create()
        {
            return new ConceptoAdamInfo();
        }
    }

    /// <summary>
    /// Each method opens its own connection, builds a service on it and closes the connection in
    /// finally. The session is validated before the try, so a failure there is not routed through
    /// HandlException.
    /// </summary>
    public class ConceptoAdamFacade : CatalogFacade<ConceptoAdamInfo, ConceptoAdamService>
    {
        public List<ConceptoAdamInfo> GetConceptoIndemnizacion(Guid sessionID, int idCompania, int idSucursal)
        {
            this.ValidateSession(sessionID);
            // result stays null if the service call does not complete and HandlException does not
            // throw.
            List<ConceptoAdamInfo> result = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                ConceptoAdamService service = new ConceptoAdamService(sessionID, this.Connection, this.Transaction);
                result = service.GetConceptoIndemnizacion(idCompania, idSucursal);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return result;
        }

        #region Expresión
        public ConceptoExpresionItem GetExpresion(Guid sessionID, int idConceptoExpresion)
        {
            this.ValidateSession(sessionID);
            ConceptoExpresionItem result = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                ConceptoAdamService service = new ConceptoAdamService(sessionID, this.Connection, this.Transaction);
                result = service.GetExpresion(idConceptoExpresion);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return result;
        }        

        /// <summary>
        /// Saves an expression and its parameters inside one transaction on a fresh connection. Any
        /// failure in UpdateExpresion rolls back both the expression and the parameter writes. The
        /// error is then rethrown to the outer catch for HandlException.
        /// </summary>
        public void UpdateExpresion(Guid sessionID, int idConcepto, ConceptoExpresionItem expresion)
        {
            this.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    // this.Transaction is set before the service is created, so the service's SQL
                    // runs inside it.
                    this.Transaction = this.Connection.BeginTransaction();
                    ConceptoAdamService service = new ConceptoAdamService(sessionID, this.Connection, this.Transaction);
                    service.UpdateExpresion(idConcepto, expresion);
                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

        #endregion

        public ConceptoAdamFacade() : base(new ConceptoAdamService()) { }
    }

    /// <summary>
    /// A parameter of an expression. Its State from TrackableItem decides whether UpdateExpresion
    /// saves it, deletes it or skips it. Both strings default to empty.
    /// </summary>
    public class ExpresionParametroItem : TrackableItem
    {
        public ExpresionParametroItem()
        {
            this.ParameterName = string.Empty;
            this.ParameterExpresion = string.Empty;
        }

        public int ID { get; set; }
        public string ParameterName { get; set; }
        /// <summary>
        /// Still sent by UpdateParametro despite the attribute, so removing it also means changing
        /// that call.
        /// </summary>
        [Obsolete("Campo no utilizado")]
        public string ParameterExpresion { get; set; }
        public int TypeValue { get; set; }
    }

    /// <summary>
    /// An expression of a concept with its parameters. GetExpresion and GetExpresiones fill
    /// ExpresionesParametros after mapping the rows.
    /// </summary>
    public class ConceptoExpresionItem : TrackableItem
    {
        public ConceptoExpresionItem()
        {
            this.Codigo = string.Empty;
            this.Nombre = string.Empty;
            this.TipoExpresion = string.Empty;
            this.Expresion = string.Empty;
            this.Grupo = string.Empty;
            this.Origen = string.Empty;
            this.ExpresionesParametros = new List<ExpresionParametroItem>();
        }

        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string TipoExpresion { get; set; }
        public string Expresion { get; set; }
        public int Orden { get; set; }
        public string Origen { get; set; }
        /// <summary>
        /// Not set by the loading methods in this class and not sent by UpdateExpresion.
        /// </summary>
        public object Value { get; set; }
        [Obsolete("La variable no será utilizada más, una expresión no definirá un término de nómina solo reflejará un valor")]
        public string Grupo { get; set; }
        public List<ExpresionParametroItem> ExpresionesParametros { get; set; }
    }

    /// <summary>
    /// The concept record. GetDetail fills the scalar fields, Expresiones and, when IdTipoPerDed is
    /// above 0, TipoPerDed. Update sends the scalar fields and saves the Expresiones tree.
    /// </summary>
    public class ConceptoAdamInfo : CatalogInfo
    {
        public ConceptoAdamInfo()
        {
            this.Descripcion = string.Empty;
            this.Abreviatura = string.Empty;
            // New concepts start with TipoTransaccion 1 rather than 0, and TipoPerDed starts null.
            this.TipoTransaccion = 1;            
            this.Formula = string.Empty;
            this.Expresiones = new List<ConceptoExpresionItem>();
        }

        public int Concepto { get; set; }
        public string Descripcion { get; set; }
        public string Abreviatura { get; set; }
        public int TipoTransaccion { get; set; }
        public int IdTipoPerDed { get; set; }
        public int IdCompania { get; set; }

        public bool Indemnizacion { get; set; }
        public bool DeudorInterno { get; set; }
        public bool Acumulable { get; set; }
        public string Formula { get; set; }
        public int IdCuenta { get; set; }

        public TipoPerDedInfo TipoPerDed { get; set; }
        public List<ConceptoExpresionItem> Expresiones { get; set; }
    }
}
