/*
 * Loads, saves and moves "ficha" documents through workflow steps, using stored procedures and SQL
 * functions in the RH schema for header rows, detail lines and their concepts. ApplyActivity
 * dispatches by activity tag. "APPLY" checks that the employee's documents are complete and, for
 * type "N", saves the deduction type and amount taken from the step arguments. "AUTHORIZE" saves a
 * poliza from the step arguments, runs the ADAM interface procedure for type "N" and removes the
 * employee's RH_FICHAS documents. Every call uses the Connection and Transaction set in the
 * constructor, and the helper services built here receive the same pair.
 */
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
namespace Miratix.Business.RH
{
    public class FichasTitService : DocumentService<FichasTitInfo, FichasTitDetail>
    {
        /// <summary>
        /// The scalar is converted through its string form, so a DBNull result becomes an empty
        /// string, which Convert.ToInt32 rejects with a FormatException instead of returning zero.
        /// </summary>
        public int GetCuentaEmpleado(string idFichaTit)
        {
            var fnObtenerCuenta = new FunctionSQL("RH", "fxCuentaIdByFicha", Connection, Transaction);
            fnObtenerCuenta.Parameters.Add("@IdFichaTit", DbType.String).Value = idFichaTit;
            var result = fnObtenerCuenta.GetScalar().ToString();
            return Convert.ToInt32(result);
        }
        /// <summary>
        /// Runs RH.EmpledoInfoADAM for one branch and employee code. The empty table created first
        /// is simply replaced by whatever GetTable returns.
        /// </summary>
        public DataTable EmpleadoInfoADAM(string CodigoEmpleado,int IdSucursal)
        {
            var res = new DataTable();
            var spEmpleadoInfoADAM = new StoredProcedure("RH", "EmpledoInfoADAM"
                                                          , Connection, Transaction);
            spEmpleadoInfoADAM.Parameters.Add("@IdSucursal", DbType.Int32).Value = IdSucursal;
            spEmpleadoInfoADAM.Parameters.Add("@CodigoEmpleado", DbType.String).Value = CodigoEmpleado;
            res = spEmpleadoInfoADAM.GetTable();
            return res;
        }
        /// <summary>
        /// Handles APPLY. The completeness check comes first for every type, so missing documents
        /// block any ficha. Only type "N" then reads STEP_ARGS; other types pass without changes.
        /// options must contain STEP_ARGS or the indexer throws.
        /// </summary>
        private void Aplicar(FichasTitInfo document, Dictionary<string, object> options)
        {
            if(IsDocumentsComplete(document.IdEmpleado))
            {
                if (document.Tipo == "N")
                {
                    var arg = options["STEP_ARGS"];
                    TiposDescuentosInfo tipo = null;
                    decimal monto = 0;
                    if (arg is JObject)
                    {
                        var args = (JObject)options["STEP_ARGS"];
                        tipo = JsonConvert.DeserializeObject<TiposDescuentosInfo>(args["tipoDescuento"].ToString());
                        // Tipo "M" reads the "monto" field and any other tipo reads "porcentaje",
                        // but both land in MontoDescontar. For example, "M" with monto "150.50"
                        // stores 150.50, while "P" with porcentaje "10" stores 10.
                        if (tipo.Tipo == "M")
                            monto = Convert.ToDecimal(args["monto"].ToString());
                        else
                            monto = Convert.ToDecimal(args["porcentaje"].ToString());
                    }
                    // If STEP_ARGS was not a JObject, tipo is still null, and the step fails here
                    // instead of saving a zero amount.
                    if (tipo != null)
                    {
                        document.IdTipoDescuento = tipo.Identity;
                        document.MontoDescontar = monto;
                        // Update re-sends every header field, so the rest of the document must
                        // already hold its loaded values.
                        document = Update(document);
                    }
                    else
                    {
                        throw new BusinessException("Error, no se obtuvo el tipo de descuento");
                    }
                }
            }
            else
            {
                throw new BusinessException("Error, Aún no se capturan todos los documentos del empleado para la ficha");
            }            
        }
        /// <summary>
        /// Handles AUTHORIZE, and the order is fixed: the poliza is saved first, then the ADAM
        /// procedure runs, then the documents are deleted, all on the shared transaction. Any
        /// exception, including the missing-poliza one, is rewrapped, so the cause is in
        /// InnerException.
        /// </summary>
        public void InterfazarFicha(FichasTitInfo document, Dictionary<string, object> options)
        {
            try
            {
                PolizaInfo poliza = null;
                var polizaService = new PolizaService(SessionID, Connection, Transaction);
                var arg = options["STEP_ARGS"];
                if (arg is JObject)
                {
                    var args = (JObject)options["STEP_ARGS"];
                    // The whole STEP_ARGS object, not a single property of it, is deserialized as
                    // the poliza.
                    poliza = JsonConvert.DeserializeObject<PolizaInfo>(args.ToString());
                }
                if (poliza != null)
                    polizaService.Update(poliza);
                else
                    throw new BusinessException("No se obtuvo la poliza");
                if(document.Tipo=="N")
                {
                    var spInterfazarAdamFicha = new StoredProcedure("RH", "InterfazaADAMFicha", Connection, Transaction);
                    spInterfazarAdamFicha.CommandTimeOut = 0;
                    spInterfazarAdamFicha.Parameters.Add("@IdSucursal", DbType.Int32).Value = document.IdSucursal;
                    spInterfazarAdamFicha.Parameters.Add("@IdFichaTit", DbType.String).Value = document.Identity;
                    spInterfazarAdamFicha.Execute();
                }
                // Runs for every ficha type, not only "N", once the poliza has been saved.
                EliminarDocumentos(document.IdEmpleado);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al interfazar la ficha", ex);
            }                       
        }
        /// <summary>
        /// Calls fxIsDocumentsComplete with the process name "RH_Fichas". The scalar's text must be
        /// "True" or "False" for Convert.ToBoolean; other text throws, and that error is wrapped.
        /// </summary>
        public bool IsDocumentsComplete(int IdEmpleado)
        {
            try
            {
                var fnIsDocumentsComplete = new FunctionSQL("RH", "fxIsDocumentsComplete", Connection, Transaction);
                fnIsDocumentsComplete.Parameters.Add("@IdEmpleado", DbType.Int32).Value = IdEmpleado;
                fnIsDocumentsComplete.Parameters.Add("@Proceso", DbType.String).Value = "RH_Fichas";
                return Convert.ToBoolean(fnIsDocumentsComplete.GetScalar().ToString());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los documentos del empleado",ex);
            }
        }
        /// <summary>
        /// Loads every document of the employee and deletes only the ones tied to this process. A
        /// failure part way leaves earlier deletions to the caller's transaction handling.
        /// </summary>
        public void EliminarDocumentos(int IdEmpleado)
        {
            try
            {
                var empleadoService = new EmpleadoService(SessionID, Connection, Transaction);
                var documentos = empleadoService.GetDocumentos(IdEmpleado);
                foreach (var doc in documentos)
                {
                    // The string comparison is ordinal and case-sensitive, so only documents whose
                    // Proceso is exactly "RH_FICHAS" are deleted.
                    if (doc.Proceso == "RH_FICHAS")
                    {
                        empleadoService.DeleteDocumento(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar los documentos del empleado", ex);
            }
        }
        /// <summary>
        /// Runs RH.ArmarCuentaFichas for one detail id, employee and branch. Any database error is
        /// rewrapped with a fixed message.
        /// </summary>
        public void ArmarCuenta(int IdFichaDet,int IdEmpleado,int IdSucursal)
        {
            try
            {
                var spArmarCuentaFicha = new StoredProcedure("RH", "ArmarCuentaFichas", Connection, Transaction);                
                spArmarCuentaFicha.Parameters.Add("@IdFichaDet", DbType.Int32).Value = IdFichaDet;
                spArmarCuentaFicha.Parameters.Add("@IdSucursal", DbType.Int32).Value = IdSucursal;
                spArmarCuentaFicha.Parameters.Add("@IdEmpleado", DbType.Int32).Value = IdEmpleado;
                spArmarCuentaFicha.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al armar las cuentas", ex);
            }
        }
        #region Members
        /// <summary>
        /// Hands the base class the fixed schema, table, type-code and key-column names for this
        /// document, then stores the connection and transaction that every procedure below uses.
        /// </summary>
        public FichasTitService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("RH", "FichasTit", "FichasDet", "RH_FICHAS_CARGO", "IdFichaTit", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Chains with a null transaction.
        /// </summary>
        public FichasTitService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Chains with a null connection as well.
        /// </summary>
        public FichasTitService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Uses Guid.Empty as the session and has neither a connection nor a transaction.
        /// </summary>
        internal FichasTitService() : this(Guid.Empty) { }

        public override FichasTitInfo Create()
        {
            var res = new FichasTitInfo();
            return res;
        }

        /// <summary>
        /// base.GetDetail fills DocInfo, and this copies the header columns from it. The direct
        /// casts throw InvalidCastException if a numeric or date column is NULL, while NULL text
        /// columns become empty strings through DBNull.ToString.
        /// </summary>
        public override FichasTitInfo GetDetail(string documentId)
        {
            var res = base.GetDetail(documentId);
            res.IdEmpleado = (int)DocInfo["IdEmpleado"];
            res.ConceptoAdam = (int)DocInfo["ConceptoAdam"];
            res.Compania = DocInfo["Compania"].ToString();
            res.ClaseNomina = DocInfo["ClaseNomina"].ToString();
            res.TipoNomina = DocInfo["TipoNomina"].ToString();
            res.Ejercicio = (int)DocInfo["Ejercicio"];
            res.PeriodoDescontar = (int)DocInfo["PeriodoDescontar"];
            res.TotalCargo = (decimal)DocInfo["TotalCargo"];
            res.MontoDescontar = (decimal)DocInfo["MontoDescontar"];
            res.IdTipoDescuento = (int)DocInfo["IdTipoDescuento"];
            res.IdWorkFlowStep = (int)DocInfo["IdWorkflowStep"];
            res.TotalFicha = (decimal)DocInfo["TotalFicha"];
            res.Descripcion =DocInfo["Descripcion"].ToString();
            res.Tipo = DocInfo["Tipo"].ToString();
            res.FechaPago = (DateTime)DocInfo["FechaPago"];
            return res;
        }

        /// <summary>
        /// The header-specific parameters are added to SPUpdate before base.Update runs, so they
        /// are in place when the procedure executes.
        /// </summary>
        public override FichasTitInfo Update(FichasTitInfo fichasTit)
        {
            SPUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = fichasTit.IdEmpleado;
            SPUpdate.Parameters.Add("@ConceptoAdam", DbType.Int32).Value = fichasTit.ConceptoAdam;
            SPUpdate.Parameters.Add("@Compania", DbType.String).Value =fichasTit.Compania;
            SPUpdate.Parameters.Add("@ClaseNomina", DbType.String).Value = fichasTit.ClaseNomina;
            SPUpdate.Parameters.Add("@TipoNomina", DbType.String).Value = fichasTit.TipoNomina;
            SPUpdate.Parameters.Add("@Ejercicio", DbType.Int32).Value = fichasTit.Ejercicio;
            SPUpdate.Parameters.Add("@PeriodoDescontar", DbType.Int32).Value = fichasTit.PeriodoDescontar;
            SPUpdate.Parameters.Add("@TotalCargo", DbType.Decimal).Value = fichasTit.TotalCargo;
            SPUpdate.Parameters.Add("@IdTipoDescuento", DbType.Int32).Value = fichasTit.IdTipoDescuento;
            SPUpdate.Parameters.Add("@MontoDescontar", DbType.Decimal).Value = fichasTit.MontoDescontar;            
            SPUpdate.Parameters.Add("@TotalFicha", DbType.Decimal).Value = fichasTit.TotalFicha;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = fichasTit.Descripcion;
            SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = fichasTit.Tipo;
            SPUpdate.Parameters.Add("@FechaPago", DbType.DateTime).Value = fichasTit.FechaPago;
            return base.Update(fichasTit);
        }

        public override FichasTitDetail CreateDetail()
        {
            return new FichasTitDetail();
        }

        /// <summary>
        /// Saves one detail line through FichasDetUPD. ID goes in as InputOutput so the procedure
        /// can return a value through it. docDetail.Concepto must be set, or reading its Identity
        /// throws.
        /// </summary>
        protected override void UpdateDetail(FichasTitInfo document, FichasTitDetail docDetail)
        {
            var sp = new StoredProcedure("RH", "FichasDetUPD", Connection, Transaction);
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            sp.Parameters.Add("@IdFichaTit", DbType.String).Value = document.Identity;
            sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            sp.Parameters.Add("@IdConcepto", DbType.Int32).Value = docDetail.Concepto.Identity;
            sp.Parameters.Add("@Importe", DbType.Decimal).Value = docDetail.Importe;
            sp.Execute();
        }

        protected override void MapDetails(FichasTitInfo document, DataTable details)
        {
            base.MapDetails(document, details);
            // Creates a ConceptosFichasService for each detail and fills Concepto from its cache
            // by IdConcepto. UpdateDetail depends on that object later.
            document.Details.ForEach(delegate (FichasTitDetail detail)
            {
                var svcConcepto = new ConceptosFichasService(SessionID, Connection, Transaction);
                detail.Concepto = svcConcepto.GetDetailFromCache(detail.IdConcepto);
            });
        }

        /// <summary>
        /// Tags other than APPLY and AUTHORIZE do nothing here.
        /// </summary>
        protected override void ApplyActivity(FichasTitInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "APPLY")
            {
                Aplicar(document, options);
            }
            else if (activity.Tag == "AUTHORIZE")
            {
                InterfazarFicha(document, options);
            }
        }

        /// <summary>
        /// Only AUTHORIZE is blocked from cancelling; every other tag cancels without action here.
        /// </summary>
        protected override void CancelActivity(FichasTitInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "AUTHORIZE")
            {
                throw new BusinessException("No se puede regresar una ficha que ya fue autorizada");
            }
        }
        #endregion
    }
}
