using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Custom;
using Miratix.Kernel.Search;
using Miratix.Kernel.Serialization;
using Miratix.Kernel.Tracing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Kernel.Business
{
	/// <summary>
	/// Provee los metodos necesarios para realizar operaciones de negocio sobre un objeto del sistema
	/// </summary>
	public abstract class DocumentService<TDocument, TDetail> : IDocumentService<TDocument, TDetail>, IService, ISearchableService
        where TDocument : DocumentInfo<TDetail>
        where TDetail : DocumentDetail
	{
		private Guid _SessionID;
		private Security.SessionInfo _Session;
		protected SortedList DocInfo;
		protected StoredProcedure SPUpdate;
		protected FunctionSQL FXSelect;
		protected abstract void UpdateDetail(TDocument info, TDetail docDetail);

        public enum ActivityAction
		{
            /// <summary>
            /// Valor para aplicar una actividad
            /// </summary>
			APLLY = 0,

			/// <summary>
			/// Valor para cancelar una actividad
			/// </summary>
			CANCEL = 1
		}
		public abstract TDetail CreateDetail();
		/// <summary>
		/// Crea una instancia del elemento
		/// </summary>
		/// <returns></returns>
		public abstract TDocument Create();
		/// <summary>
		/// Obtiene el nombre del esquema de base de datos de la clase
		/// </summary>
		public string DocumentSchema { get; protected set; }
		public string DocumentTable { get; protected set; }
		public string DetailsTable { get; protected set; }
		public string DocTypeTag { get; protected set; }
		public string KeyColumn { get; protected set; }
		/// <summary>
		/// Obtiene o establece un valor que indica la conexión con la base de datos
		/// </summary>
		public IDbConnection Connection { get; set; }
		/// <summary>
		/// Obtiene o establece un valor que indica la transacción actual
		/// </summary>
		public IDbTransaction Transaction { get; set; }

        public Security.SessionInfo Session
		{
			get { return _Session; }
		}

		/// <summary>
		/// Obtiene o establece la instancia de session con la que se ejecuta el servicio
		/// </summary>
		protected internal Guid SessionID
		{
			get { return _SessionID; }
			set
			{
				_SessionID = value;
                // An empty session id leaves _Session as it was, so Session can still be null.
                if (_SessionID != Guid.Empty)
                    _Session = Server.Sessions[_SessionID];
			}
		}
		/// <summary>
		/// Inicializa una nueva instancia de la clase
		/// </summary>
		public DocumentService(
			string schema,
			string documentTable,
			string Details,
			string docTypeTag,
			string keyColumn,
			Guid sessionID
		)
		{
			DocumentSchema = schema;
			DocumentTable = documentTable;
			DetailsTable = Details;
			DocTypeTag = docTypeTag;
			KeyColumn = keyColumn;
			SessionID = sessionID;
			DocInfo = new SortedList();
			SPUpdate = new StoredProcedure();
			FXSelect = new FunctionSQL();
		}

		/// <summary>
		/// Obtiene la instancia con la información del tipo de documento al que pertenece esta clase
		/// </summary>
		/// <returns></returns>
		public DocumentTypeInfo GetDocumentType()
		{
            DocumentTypeService docTypeService = new DocumentTypeService(SessionID, Connection, Transaction);
			DocumentTypeInfo docType = docTypeService.GetDetailFromCache(DocTypeTag);
			return docType;
		}
		/// <summary>
		/// Obtiene la clase de la validación personalizada que se le estableció al tipo de documento
		/// </summary>
		/// <returns></returns>
		public ICustomWorkflowProccess<TDocument, TDetail> GetCustomWorkflowClass()
		{
            ICustomWorkflowProccess<TDocument, TDetail> instance = null;
			try
			{
                DocumentTypeService docTypeService = new DocumentTypeService(SessionID, Connection, Transaction);
				DocumentTypeInfo docType = docTypeService.GetDetailFromCache(DocTypeTag);

				// A custom workflow class is only loaded when the type has an assembly id and a
				// class name. A failure to load it is logged and gives null, so the workflow runs
				// without custom hooks.
				if (docType.IdEnsamblado > 0 && docType.CustomClass.Trim() != string.Empty)
				{
                    if (Server.TraceEnabled)
                        EventLog.WriteEntry("Clase de workflow personalizado habilitada: " + docType.CustomClass, EventLogType.Information, GetType().ToString());

                    System.Reflection.Assembly asm = System.Reflection.Assembly.Load(docType.EnsambladoCustom.AssemblyName);
					instance = (ICustomWorkflowProccess<TDocument, TDetail>)asm.CreateInstance(docType.CustomClass);
				}
			}
			catch (Exception ex)
			{
				EventLog.LogException(ex);
			}
			return instance;
		}
		/// <summary>
		/// Obtiene la clase de las acciones personalizadas para el tipo de documento
		/// </summary>
		/// <returns></returns>
		public ICustomDocumentActions<TDocument, TDetail> GetCustomActions()
		{
            ICustomDocumentActions<TDocument, TDetail> instance = null;
			try
			{
                DocumentTypeService docTypeService = new DocumentTypeService(SessionID, Connection, Transaction);
				DocumentTypeInfo docType = docTypeService.GetDetailFromCache(DocTypeTag);

				// Same pattern as the workflow class, but the check is on IdEnsambladoCustom. A
				// failure gives null, and the custom actions are then skipped.
				if (docType.IdEnsambladoCustom > 0 && docType.CustomClass.Trim() != string.Empty)
				{
                    if (Server.TraceEnabled)
                        EventLog.WriteEntry("Clase de acciones personalizadas habilitada: " + docType.CustomClass, EventLogType.Information, GetType().ToString());
                    System.Reflection.Assembly asm = System.Reflection.Assembly.Load(docType.EnsambladoCustom.AssemblyName);
					instance = (ICustomDocumentActions<TDocument, TDetail>)asm.CreateInstance(docType.CustomClass);
				}
			}
			catch (Exception ex)
			{
				EventLog.LogException(ex);
			}
			return instance;
		}

		/// <summary>
		/// Maps a CLR type to its DbType. Any type not listed falls back to String.
		/// </summary>
		private DbType GetDbType(Type type)
		{
			if (type == typeof(int))
			{
				return DbType.Int32;
			}
			else if (type == typeof(decimal))
			{
				return DbType.Decimal;
			}
			else if (type == typeof(string))
			{
				return DbType.String;
			}
			else if (type == typeof(DateTime))
			{
				return DbType.DateTime;
			}
			else if (type == typeof(bool))
			{
				return DbType.Boolean;
			}
			else if (type == typeof(byte[]))
			{
				return DbType.Binary;
			}
			return DbType.String;
		}

		/// <summary>
		/// Status codes used across this class: 0 cancelled, 1 draft, 2 active, 3 processing. Any
		/// other value shows as "N/A".
		/// </summary>
		private string GetStatusDescription(int idStatus)
		{
			switch (idStatus)
			{
				case DocumentStatus.CANCELADO:
					return "Cancelado";
				case DocumentStatus.BORRADOR:
					return "Borrador";
				case DocumentStatus.ACTIVO:
					return "Activo";
				case DocumentStatus.QUEUED:
					return "Procesando";
			}
			return "N/A";
		}
		/// <summary>
		/// Agrega un elemento al log de historial del documento
		/// </summary>
		/// <param name="document"></param>
		/// <param name="docType"></param>
		/// <param name="step"></param>
		private void InsertWorkflowHistory(TDocument document, DocumentTypeInfo docType, WorkflowStep step)
		{
			try
			{
				// The planned end of the step is its start plus Duracion hours. For example, a
				// start at 10:00 with Duracion 4 gives 14:00.
				DateTimeOffset entrada = DateTimeOffset.Now;
				DateTimeOffset salida = entrada.AddHours(Convert.ToDouble(step.Duracion));

				StoredProcedure spDocWorkflowHist = new StoredProcedure("Documents", "WorkflowHistINS", Connection, Transaction);
				spDocWorkflowHist.Parameters.Add("@Fecha", DbType.DateTimeOffset).Value = DateTimeOffset.Now;
				spDocWorkflowHist.Parameters.Add("@IdTipoDocumento", DbType.Int32).Value = docType.Identity;
				spDocWorkflowHist.Parameters.Add("@IdDocumento", DbType.String).Value = document.Identity;
                spDocWorkflowHist.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = document.FechaSys;
				spDocWorkflowHist.Parameters.Add("@IdUsuarioAsignado", DbType.Int32).Value = Session.User.Identity;
				spDocWorkflowHist.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = step.IdWorkflowStep;
				spDocWorkflowHist.Parameters.Add("@StartStep", DbType.DateTimeOffset).Value = entrada;
				// @EndStep is only sent when the step leads somewhere, through NextStep or
				// options. For a final step the parameter is left out and the procedure's default
				// applies.
				if (step.NextStep != null || step.HasOptions)
					spDocWorkflowHist.Parameters.Add("@EndStep", DbType.DateTimeOffset).Value = salida;
				spDocWorkflowHist.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
				spDocWorkflowHist.Execute();
			}
			catch (Exception ex)
			{
				throw new Exception("Error al generar los registros de historial del documento.", ex);
			}
		}
		/// <summary>
		/// Agrega un valor en la pila de llamadas (Rastro de pasos) del documento
		/// </summary>
		/// <param name="document"></param>
		/// <param name="docType"></param>
		/// <param name="step"></param>
		private void AddCallStackRecord(TDocument document, DocumentTypeInfo docType, WorkflowStep step)
        {
            try
            {
                StoredProcedure spDocCallStackIns = new StoredProcedure("Documents", "CallStackINS", Connection, Transaction);
                spDocCallStackIns.Parameters.Add("@Fecha", DbType.DateTimeOffset).Value = DateTimeOffset.Now;
                spDocCallStackIns.Parameters.Add("@IdDocumento", DbType.String).Value = document.Identity;
                spDocCallStackIns.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = document.FechaSys;
                spDocCallStackIns.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = step.IdWorkflowStep;
                spDocCallStackIns.Execute();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al actualizar la pila de llamadas.", ex);
            }

        }
        /// <summary>
		/// Obtiene el paso de flujo de trabajo anterior e indica que se deberá de eliminar el último movimiento (POP) de la pila de llamadas de éste documento
        /// </summary>
        /// <param name="document"></param>
        /// <param name="docType"></param>
        /// <returns></returns>
        private int PopCallStackRecord(TDocument document, DocumentTypeInfo docType)
		{
			try
			{
                StoredProcedure spDocCallStackOut = new StoredProcedure("Documents", "CallStackPOP", Connection, Transaction);
				spDocCallStackOut.Parameters.Add("@IdDocumento", DbType.String).Value = document.Identity;
				// InputOutput parameter: 0 goes in, and the procedure returns the step id it
				// popped.
				spDocCallStackOut.Parameters.Add("@IdWorkflowStep", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
				spDocCallStackOut.Execute();

				int idWorkflowStep = (int)spDocCallStackOut.Parameters["@IdWorkflowStep"].Value;
                return idWorkflowStep;
			}
			catch (Exception exStack)
			{
				throw new BusinessException("Error al actualizar la pila de llamadas", exStack);
			}
		}

		/// <summary>
		/// Obtiene el tamaño de la pila de llamadas del documento
		/// </summary>
		/// <param name="document"></param>
		/// <returns></returns>
		private int GetCallStackSize(TDocument document)
		{
			try
			{
				string qry =
					"SELECT COUNT(*) FROM Documents.CallStack "
					+ "WHERE IdDocumento=@ID AND FechaDocumento=Documents.fxDocumentDate(@ID)";

				SentenceSQL scCallStack = new SentenceSQL(qry, Connection, Transaction);
				scCallStack.Parameters.Add("@ID", DbType.String).Value = document.Identity;
				int size = (int)scCallStack.GetScalar();
				return size;
			}
			catch (Exception ex)
			{
				throw new Exception("Error al obtener el tamaño de la pila de llamadas del documento: " + document.Identity, ex);
			}
		}
		protected virtual bool ValidateInfo(TDocument info)
		{
			return true;
		}
		protected virtual void DeleteDetail(TDocument document, TDetail docDetail)
		{
			StoredProcedure spDetailDelete = new StoredProcedure(DocumentSchema, DetailsTable + "DEL", Connection, Transaction);
			spDetailDelete.Parameters.Add("@ID", DbType.Int32).Value = docDetail.ID;
			spDetailDelete.Parameters.Add("@IdDocumento", DbType.String).Value = document.Identity;
			spDetailDelete.Execute();
		}
		/// <summary>
		/// Actualiza el detalle del documento.
		/// </summary>
		/// <param name="info"></param>
		protected virtual void UpdateDocumentDetail(TDocument info)
		{
			try
			{
				// Only persisted rows (ID > 0) are deleted in the database. Deleted rows that were
				// never saved are just dropped from the list below.
				info.Details.FindAll(d => d.State == "DELETED" && d.ID > 0).ForEach(docDetail =>
				{
					try
					{
						DeleteDetail(info, docDetail);
					}
                    catch (Exception ex)
                    {
                        throw new BusinessException("Error al eliminar la partida del documento", ex);
                    }
				});

				// Deleted rows are removed from the list before the upserts, so they are never
				// sent to UpdateDetail.
				info.Details = info.Details.FindAll(d => d.State != "DELETED");

				info.Details.FindAll(d => d.State == "ADDED" || d.State == "MODIFIED").ForEach(docDetail =>
				{
					try
					{
                        UpdateDetail(info, docDetail);
						// A row becomes UNCHANGED only after its own update succeeds. A failure
						// stops the loop and leaves the remaining rows in their earlier state.
						docDetail.State = "UNCHANGED";
					}
					catch (Exception ex)
					{
						throw new BusinessException("Error al actualizar la partida del documento.", ex);
					}
				});
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al actualizar del detalle del documento", ex);
			}
		}

		/// <summary>
		/// Obtiene una instancia de la clase a partir de un JSON.
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		public virtual TDetail CreateDetail(string json)
		{
            TDetail info = JsonConvert.DeserializeObject<TDetail>(json, new JavascriptDateConverter(SessionID));
			JObject jsonDetail = JObject.Parse(json);

			// ID is read straight from the JSON, so the detail JSON must contain an "ID" field or
			// the cast throws.
			info.ID = (int)jsonDetail["ID"];
			info.State = "UNCHANGED";

			// _destroy wins over the other flags. _modified only counts for saved rows (ID > 0),
			// and _added only for new ones (ID == 0). With no flag set the row stays UNCHANGED and
			// is not written.
			if (jsonDetail["_destroy"] != null && (bool)jsonDetail["_destroy"])
				info.State = "DELETED";
			else
			{
				if (jsonDetail["_modified"] != null && (bool)jsonDetail["_modified"] && info.ID > 0)
					info.State = "MODIFIED";
				if (jsonDetail["_added"] != null && (bool)jsonDetail["_added"] && info.ID == 0)
					info.State = "ADDED";
			}
			return info;
		}
        /// <summary>
        /// Realiza el mapeo de los campos de la tabla de detalle a la instancia de detalle de la clase, todos los campos que coincidan con el nombre de columna de la tabla, se asignarán a la instancia
        /// </summary>
        /// <param name="details"></param>
        protected virtual void MapDetails(TDocument document, DataTable details)
        {
            // no hace nada, método para sobre escritura
        }
        /// <summary>
        /// Obtiene el detalle del documento
        /// </summary>
        /// <param name="document"></param>
		protected virtual void GetDocumentDetail(TDocument document)
		{
			try
			{
                FunctionSQL fxDetail = new FunctionSQL(DocumentSchema, "fx" + DocumentTable + "Detail", Connection, Transaction);
				fxDetail.Parameters.Add("@IdDocumento", DbType.String).Value = document.Identity;
				fxDetail.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;

				DataTable tbl = fxDetail.GetTable();
				document.Details = DataTableUtils.ToList<TDetail>(tbl);

                MapDetails(document, tbl);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar el detalle del documento: " + document.Identity, ex);
			}
		}

        /// <summary>
		/// Realiza la cancelación de una actividad que forma parte del paso que se regresará
		/// </summary>
		/// <param name="document"></param>
		/// <param name="docType"></param>
		/// <param name="activity"></param>
		protected virtual void CancelActivity(TDocument document, DocumentTypeInfo docType, Activity activity)
        {
            // no hace nada, método para sobreescritura
        }
		/// <summary>
		/// Método llamado inmediatamente antes de aplicar el paso anterior del flujo, ésta implementación invoca a los métodos ReturnStep y PreviousStepApplied, se recomienda utilizar la implementación de estos dos métodos en lugar de la base ya que puede invocar a la implementación por default en un punto diferente a lo que normalmente sería.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="docType"></param>
		/// <param name="idWorkflowStep"></param>
		/// <param name="stepTag"></param>
		protected virtual void ApplyingPreviousStep(TDocument document, DocumentTypeInfo docType, int idWorkflowStep, string stepTag)
		{
			ReturnStep(document, docType, idWorkflowStep, stepTag);
			PreviousStepApplied(document, docType, idWorkflowStep, stepTag);
		}
		/// <summary>
		/// Método llamado inmediatamente después de aplicar el paso anterior del flujo, aun no se retorna el control a la siguiente instancia de la entidad sobre escrita.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="docType"></param>
		/// <param name="idWorkflowStep"></param>
		/// <param name="stepTag"></param>
		protected virtual void ReturnStep(TDocument document, DocumentTypeInfo docType, int idWorkflowStep, string stepTag)
		{
			try
			{
				StoredProcedure docPreviousStep = new StoredProcedure(DocumentSchema, DocumentTable + "WorkflowPrev", Connection, Transaction);
				docPreviousStep.Parameters.Add("@ID", DbType.String).Value = document.Identity;
				docPreviousStep.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = idWorkflowStep;
				docPreviousStep.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
				docPreviousStep.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
				docPreviousStep.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al regresar en el flujo de trabajo del documento: " + document.Identity + ". Paso actual: " + document.CurrentStep.StatusText, ex);
			}
		}
		/// <summary>
		/// Método llamado inmediatamente después de aplicar el paso anterior del flujo y retornar el control a la instancia de la entidad sobre escrita.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="docType"></param>
		/// <param name="idWorkflowStep"></param>
		/// <param name="stepTag"></param>
		protected virtual void PreviousStepApplied(TDocument document, DocumentTypeInfo docType, int idWorkflowStep, string stepTag)
        {
            // no hace nada, método para sobreescritura
        }
		/// <summary>
		/// Cancela el documento (borrador, activo o procesando)
		/// </summary>
		/// <param name="document"></param>
		protected virtual void CancelDocument(TDocument document)
		{
			try
			{
				// Cancelling sets status 0, clears the workflow step and its times, and stamps
				// LastUpdate in UTC.
				string tql = "UPDATE " + DocumentSchema + "." + DocumentTable + " SET IdStatus=0, IdWorkflowStep=0, StartStep=NULL, EndStep=NULL, UserUpdate=@UserUpdate, PCUpdate=@PCUpdate, LastUpdate=@HoraActual WHERE " + KeyColumn + "=@ID AND FechaSys=Documents.fxDocumentDate(@ID)";
				SentenceSQL spCancelDoc = new SentenceSQL(tql, Connection, Transaction);
				spCancelDoc.Parameters.Add("@ID", DbType.String).Value = document.Identity;
				spCancelDoc.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
				spCancelDoc.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
				spCancelDoc.Parameters.Add("@HoraActual", DbType.DateTime).Value = DateTime.UtcNow;
				spCancelDoc.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cancelar el documento: " + document.Identity, ex);
			}
		}
		/// <summary>
		/// Realiza la aplicación de una actividad que forma parte del paso del flujo de trabajo ya establecido
		/// </summary>
		/// <param name="document"></param>
		/// <param name="docType"></param>
		/// <param name="activity"></param>
		protected virtual void ApplyActivity(TDocument document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> arguments)
		{
            // no hace nada, método para sobreescritura
		}
		/// <summary>
		/// Método llamado inmediatamente antes de realizar la actualización del documento, ésta implementación invoca al método ApplyStep, se recomienda utilizar la implementación de ese método en lugar de la base ya que puede invocar a la implementación por default que en un punto diferente a lo que normalmente sería.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="docType"></param>
		/// <param name="idWorkflowStep"></param>
		/// <param name="stepTag"></param>
		protected virtual void ApplyingNextStep(TDocument document, DocumentTypeInfo docType, int idWorkflowStep, string stepTag, Dictionary<string, object> options)
		{
			ApplyStep(document, docType, idWorkflowStep, stepTag, options);
		}
		/// <summary>
		/// Aplica el paso especificado en el flujo de trabajo del documento
		/// </summary>
		/// <param name="document"></param>
		/// <param name="docType"></param>
		/// <param name="idWokflowStep"></param>
		/// <param name="stepTag"></param>
		protected virtual void ApplyStep(TDocument document, DocumentTypeInfo docType, int idWokflowStep, string stepTag, Dictionary<string, object> options)
		{
			try
			{
				StoredProcedure docNextStep = new StoredProcedure(DocumentSchema, DocumentTable + "WorkflowNext", Connection, Transaction);
				docNextStep.Parameters.Add("@ID", DbType.String).Value = document.Identity;
				docNextStep.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = idWokflowStep;
				docNextStep.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
				docNextStep.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
				docNextStep.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al aplicar el paso en el flujo de trabajo del documento: " + document.Identity + ". Paso Actual: " + document.CurrentStep.StatusText + ", se intentó aplicar paso: " + idWokflowStep, ex);
			}
		}
		/// <summary>
		/// Método llamado una vez que se han ejecutado todos los procesos subsecuentes luego de actualizar el documento
		/// </summary>
		/// <param name="document"></param>
		/// <param name="docType"></param>
		/// <param name="idWorkflowStep"></param>
		/// <param name="stepTag"></param>
		protected virtual void NextStepApplied(TDocument document, DocumentTypeInfo docType, int idWorkflowStep, string stepTag, Dictionary<string, object> options)
        {
            // Va en la implementación de la clase
        }
		/// <summary>
		/// Marca el documento como activo (listo para avanzar el el workflow)
		/// </summary>
		/// <param name="documentID"></param>
		public void Activate(string documentID)
        {
			try
			{
				string qry =
					"UPDATE " + DocumentSchema + "." + DocumentTable + " SET IdStatus=2, UserUpdate=@UserUpdate, PCUpdate=@PCUpdate"
					+ "\tWHERE " + KeyColumn + "=@ID AND FechaSys=Documents.fxDocumentDate(@ID)";

				SentenceSQL spActivate = new SentenceSQL(qry, Connection, Transaction);
				spActivate.Parameters.Add("@ID", DbType.String).Value = documentID;
				spActivate.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
				spActivate.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
				spActivate.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al activar el documento: " + documentID, ex);
			}
		}
		/// <summary>
		/// Desactiva el documento para que no pueda avanzar el el workflow
		/// </summary>
		/// <param name="documentID"></param>
		public void Deactivate(string documentID)
		{
			try
			{
				string qry =
					"UPDATE " + DocumentSchema + "." + DocumentTable + " SET IdStatus=0, UserUpdate=@UserUpdate, PCUpdate=@PCUpdate"
					+ "\tWHERE " + KeyColumn + "=@ID AND FechaSys=Documents.fxDocumentDate(@ID)";

				SentenceSQL spActivate = new SentenceSQL(qry, Connection, Transaction);
				spActivate.Parameters.Add("@ID", DbType.String).Value = documentID;
				spActivate.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
				spActivate.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
				spActivate.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al desactivar el documento: " + documentID, ex);
			}
		}
		/// <summary>
		/// Envía el documento a la cola de procesamiento
		/// </summary>
		/// <param name="documentID"></param>
		public virtual void Enqueue(string documentID)
		{
			try
			{
				string qry =
					"UPDATE " + DocumentSchema + "." + DocumentTable + " SET IdStatus=3, UserUpdate=@UserUpdate, PCUpdate=@PCUpdate"
					+ "\tWHERE " + KeyColumn + "=@ID AND FechaSys=Documents.fxDocumentDate(@ID)";

				SentenceSQL spActivate = new SentenceSQL(qry, Connection, Transaction);
				spActivate.Parameters.Add("@ID", DbType.String).Value = documentID;
				spActivate.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
				spActivate.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
				spActivate.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al encolar el documento: " + documentID, ex);
			}
		}
		/// <summary>
		/// Obtiene una instancia de la clase a partir de un JSON.
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		public virtual TDocument Create(string json)
		{
            try
            {
                TDocument info = JsonConvert.DeserializeObject<TDocument>(json, new JavascriptDateConverter(SessionID));
                JObject jsonDoc = JObject.Parse(json);

                // These fields are copied explicitly from the JSON after deserializing. Identity,
                // LastUpdate, PCUpdate, UserUpdate, Status, StatusDescription, CurrentWorkflowStep
                // and Details must all be present, or the indexer returns null and the conversion
                // throws.
                info.Identity = jsonDoc["Identity"].ToString();
                info.LastUpdate = JavascriptDateConverter.GetDate((long)jsonDoc["LastUpdate"]);
                info.PCUpdate = jsonDoc["PCUpdate"].ToString();
                info.UserUpdate = (int)jsonDoc["UserUpdate"];
                info.Status = (int)jsonDoc["Status"];
                info.StatusDescription = jsonDoc["StatusDescription"].ToString();

                int idWorkflowStep = (int)jsonDoc["CurrentWorkflowStep"];
                // A step id of 0 means the document is not in a workflow step, so CurrentStep
                // stays unset.
                if (idWorkflowStep > 0)
                {
                    DocumentTypeService service = new DocumentTypeService(SessionID, Connection, Transaction);
                    info.CurrentStep = service.LoadStep(info.GetDocumentType(), idWorkflowStep);
                }
                // Details are rebuilt one by one through CreateDetail(string), so every row gets
                // its State from the _destroy, _modified and _added flags.
                info.Details.Clear();

                JArray jsonDetails = JArray.Parse(jsonDoc["Details"].ToString());

                foreach (JToken det in jsonDetails)
                {
                    TDetail detail = CreateDetail(det.ToString());
                    info.Details.Add(detail);
                }
                return info;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear el documento desde JSON.", ex);
            }
		}
		/// <summary>
		/// Actualiza la información del objeto
		/// </summary>
		/// <param name="info"></param>
		public virtual TDocument Update(TDocument info)
		{
			// Only drafts (Status 1) can be edited, and any other status is rejected before
			// anything is written.
			if (info.Status != DocumentStatus.BORRADOR)
				throw new BusinessException("El documento se encuentra en un estatus que no permite ser editado.");

			// A blank Identity marks a new document, which gets today's UTC date as FechaSys.
			if (info.Identity.Trim() == "")
				info.FechaSys = DateTime.UtcNow.Date;

			this.ValidateInfo(info);

			if (Server.TraceEnabled)
                EventLog.WriteEntry("Actualizando información del documento: \n " + info.GetJSON(), EventLogType.Information, GetType().ToString());

			ICustomDocumentActions<TDocument, TDetail> customActions = this.GetCustomActions();

			if (customActions != null)
				customActions.Updating(SessionID, Connection, Transaction, info, this);

			TDocument instance = default(TDocument);

            SPUpdate.Schema = DocumentSchema;
            SPUpdate.Name = DocumentTable + "UPD";
            // @ID is InputOutput. An empty id goes in and the procedure returns the key it
            // assigned. The size of 18 bounds the returned string.
            SPUpdate.Parameters.Add("@ID", DbType.String, ParameterDirection.InputOutput).Value = info.Identity;
            IDbDataParameter paramId = SPUpdate.Parameters["@ID"];
            paramId.Size = 18;
          
			
			SPUpdate.Parameters.Add("@FechaSys", DbType.DateTime).Value = info.FechaSys;
			SPUpdate.Parameters.Add("@FechaCreacion", DbType.DateTimeOffset).Value = info.FechaCreacion;
			SPUpdate.Parameters.Add("@IdSucursal", DbType.Int32).Value = info.IdSucursal;
			SPUpdate.Parameters.Add("@UserUpdate", DbType.Int32).Value = info.UserUpdate;
			SPUpdate.Parameters.Add("@PCUpdate", DbType.String).Value = info.PCUpdate;
			SPUpdate.Connection = Connection;
			SPUpdate.Transaction = Transaction;

			try
			{
				SPUpdate.Execute();
            
                // The key is read back before the details are saved, so new detail rows are
                // written against the assigned id.
                string id = paramId.Value.ToString();
				info.Identity = id;

				// Parameters are cleared because SPUpdate is a shared field that is reused on the
				// next Update call.
				SPUpdate.Parameters.Clear();
				this.UpdateDocumentDetail(info);

                // The document is reloaded from the database, so the returned instance reflects
                // what was stored, not the object passed in.
                instance = GetDetail(id);

				if (Server.TraceEnabled)
                    EventLog.WriteEntry("Información de documento actualizada: \n " + instance.GetJSON(), EventLogType.Information, GetType().ToString());
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al actualizar la información del documento: " + info.Identity, ex);
			}
			return instance;
		}
		/// <summary>
		/// Clona el documento, creando una nueva instancia con los datos del documento original ya en NO procesado(borrador) y con la llave vacía para que sea un documento nuevo
		/// </summary>
		/// <param name="originalID"></param>
		/// <returns></returns>
		public virtual TDocument Clone(string originalID)
        {
            try
            {
                TDocument instance = GetDetail(originalID);
                // La copia pasa por Create(string) con el JSON en la forma que manda el cliente web:
                // fechas en milisegundos de JavaScript, CurrentWorkflowStep con el id del paso (0: el
                // clon no está en ningún paso) y cada renglón con ID 0 y _added, así los renglones del
                // clon vuelven ADDED y Update los inserta en el documento nuevo.
                JsonSerializer serializer = JsonSerializer.CreateDefault();
                serializer.Converters.Add(new JavascriptDateConverter(SessionID));
                JObject json = JObject.FromObject(instance, serializer);
                json["CurrentWorkflowStep"] = 0;
                foreach (JToken detail in json["Details"])
                {
                    detail["ID"] = 0;
                    detail["_added"] = true;
                }
                TDocument unprocessed = Create(json.ToString());
                // An empty Identity makes the next Update treat the clone as a new document.
                // Status 1 lets it pass Update's draft check.
                unprocessed.Identity = string.Empty;
                unprocessed.FechaSys = DateTime.UtcNow.Date;
                unprocessed.FechaCreacion = DateTimeOffset.Now;
                unprocessed.FechaAfectacion = DateTimeOffset.Now;
                unprocessed.Status = DocumentStatus.BORRADOR;
                unprocessed.StatusDescription = string.Empty;
                unprocessed.CurrentStep = null;
                unprocessed.UserUpdate = Session.User.Identity;
                unprocessed.PCUpdate = Session.WorkStation;

                return unprocessed;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al clonar el elemento: " + originalID, ex);
            }
		}
		public virtual void Delete(string documentId)
		{
			try
			{
                if (Server.TraceEnabled)
                    EventLog.WriteEntry("Eliminando documento: " + documentId, EventLogType.Information, GetType().ToString());

                ICustomDocumentActions<TDocument, TDetail> customActions = this.GetCustomActions();

				if (customActions != null)
					customActions.Deleting(SessionID, Connection, Transaction, documentId, this);

				StoredProcedure spDocumentDelete = new StoredProcedure(DocumentSchema, DocumentTable + "DEL", Connection, Transaction);
				spDocumentDelete.Parameters.Add("@ID", DbType.String).Value = documentId;
				spDocumentDelete.Execute();
			}
			catch (ForeignKeyException fkEx)
			{
				throw new BusinessException("No se puede eliminar éste documento por que ya tiene referencias (" + documentId + ").", fkEx);
			}
			catch (CustomErrorException cEx)
			{
				throw new BusinessException(cEx.Message, cEx);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al intentar eliminar el elemento especificado (" + documentId + ").", ex);
			}
		}
		/// <summary>
		/// Determina si existe el documento especificado
		/// </summary>
		/// <param name="documentId"></param>
		/// <returns></returns>
		public virtual bool Exists(string documentId)
		{
			try
			{
				FunctionSQL fxDocumentExists = new FunctionSQL(DocumentSchema, "fx" + DocumentTable + "Exists", Connection, Transaction);
				fxDocumentExists.Parameters.Add("@ID", DbType.String).Value = documentId;
				return (bool)fxDocumentExists.GetScalar();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al verificar la existencia del documento: " + documentId, ex);
			}
		}
		/// <summary>
		/// Exporta el documento utilizando la implementación de la clase personalizada
		/// </summary>
		/// <param name="documentId"></param>
		public virtual void Export(string documentId)
		{
			try
			{
				ICustomDocumentActions<TDocument, TDetail> customActions = this.GetCustomActions();

				if (customActions != null)
					customActions.Export(SessionID, Connection, Transaction, documentId, this);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al ejecutar el proceso de exportación.", ex);
			}
		}
		/// <summary>
		/// Obtiene la instancia de información de un elemento de la base de datos
		/// </summary>
		/// <param name="documentId"></param>
		/// <returns></returns>
		public virtual TDocument GetDetail(string documentId)
		{
			TDocument info = this.Create();

			FXSelect.Schema = DocumentSchema;
			int idWorkflowStep = 0;

			// FXSelect is a shared field. Its name and parameters are set only on the first call,
			// while the connection and transaction are reassigned on every call.
			if (FXSelect.Name == string.Empty)
			{
				FXSelect.Name = "fx" + DocumentTable + "SEL";
				FXSelect.Parameters.Add("@ID", DbType.String).Value = documentId;
				FXSelect.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
			}
			// Un mismo servicio lee varios documentos (p. ej. la validación de los comprobantes del día).
			FXSelect.Parameters["@ID"].Value = documentId;

			if (Connection.State == ConnectionState.Closed)
				throw new BusinessException("La conexión a la base de datos no ha sido abierta o ya se cerró.");

			FXSelect.Connection = Connection;
			FXSelect.Transaction = Transaction;

            DataRow row = null;
			try
			{
				DataTable dtDocument = FXSelect.GetTable();
				// DocInfo is cleared and then refilled with every column of the first row, keyed
				// by column name, for subclasses to read.
				DocInfo.Clear();

				if (dtDocument.Rows.Count > 0)
				{
					row = dtDocument.Rows[0];

                    // The key is read from the first column by position, not by KeyColumn.
                    info.Identity = row[0].ToString();
					info.FechaSys = (DateTime)row["FechaSys"];
					info.FechaCreacion = (DateTimeOffset)row["FechaCreacion"];
					info.FechaAfectacion = (DateTimeOffset)row["FechaAfectacion"];
					info.IdSucursal = (int)row["IdSucursal"];
					info.LastUpdate = (DateTime)row["LastUpdate"];
					info.PCUpdate = row["PCUpdate"].ToString();
					info.UserUpdate = (int)row["UserUpdate"];
					info.Status = (int)row["IdStatus"];
					info.StatusDescription = GetStatusDescription(info.Status);
					
                    idWorkflowStep = (int)row["IdWorkflowStep"];

					for (int i = dtDocument.Columns.Count, j = 0; j < i; j++)
					{
						DataColumn col = dtDocument.Columns[j];
						DocInfo.Add(col.ColumnName, row[j]);
					}
				}
				else
				{
					throw new BusinessException("El documento " + documentId + " no existe");
				}
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al obtener información del documento: " + documentId, ex);
			}

			try
			{
				if (idWorkflowStep > 0)
				{
                    DocumentTypeService service = new DocumentTypeService(SessionID, Connection, Transaction);
					info.CurrentStep = service.LoadStep(info.GetDocumentType(), idWorkflowStep);
				}
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la información del flujo de trabajo del documento", ex);
			}
			// An empty DetailsTable marks a document type without detail rows, and the detail
			// query is then skipped.
			if (this.DetailsTable != string.Empty)
				this.GetDocumentDetail(info);

			return info;
		}

		/// <summary>
		/// Avanza el documento al paso siguiente del flujo de trabajo (Aprobar, etc...)
		/// </summary>
		/// <param name="documentID"></param>
		public void NextStep(string documentID, int idWorkflowStep)
		{
			Dictionary<string, object> arguments = new Dictionary<string, object>();
			NextStep(documentID, idWorkflowStep, arguments);
		}
		/// <summary>
		/// Avanza el documento al paso siguiente del flujo de trabajo (Aprobar, etc...)
		/// </summary>
		/// <param name="documentID"></param>
		public void NextStep(string documentID, int idWorkflowStep, Dictionary<string, object> arguments)
		{
			try
			{
				TDocument Document = GetDetail(documentID);

				// GetDetail leaves CurrentStep null when the stored step id is zero, so this
				// comparison needs a document already in some workflow step.
				if (Document.CurrentStep.IdWorkflowStep == idWorkflowStep)
					throw new BusinessException("El documento ya se encuentra en el paso que se intenta establecer.");

                DocumentTypeService service = new DocumentTypeService(SessionID, Connection, Transaction);

				DocumentTypeInfo DocType = service.GetDetailFromCache(Document.GetDocumentType());
				WorkflowStep step = DocType.WorkflowSteps.Find(w => w.IdWorkflowStep == idWorkflowStep);
				string stepTag = string.Empty;

				if (step != null)
				{
					stepTag = step.Tag;
				}
				else throw new BusinessException("El documento no soporta el paso especificado: " + idWorkflowStep.ToString());

				// Groups are tried first. Per-user rights are only looked at when no group of the
				// session user grants the action, and only rows for the document's branch count.
				if (step.AccessControl)
				{
					bool hasAccess = false;
                    #region Validar Control de Acceso por Grupos

                    List<int> grupos = new List<int>();
                    Session.User.Grupos.ForEach(item => {
                        grupos.Add(item.ID);
                    });

                    hasAccess = ValidateAccess(step.Groups.ToList<AccessStep>(), ActivityAction.APLLY, grupos.ToArray());
                    #endregion

                    #region Validar Control de Acceso por Usuarios
					if (!hasAccess)
						hasAccess = ValidateAccess(step.Users.FindAll(a => a.IdBranch == Document.IdSucursal).ToList<AccessStep>(), ActivityAction.APLLY, new int[] { Session.User.Identity });
                    #endregion

					if (!hasAccess)
					{
						throw new BusinessException("El usuario no cuenta con el acceso para poder aplicar el paso " + step.StatusText);
					}
				}

				// The custom workflow hook runs before the activities and the base step update, so
				// it can change the document or throw to stop the advance.
				ICustomWorkflowProccess<TDocument, TDetail> customProcess = this.GetCustomWorkflowClass();

				if (customProcess != null)
				{
					customProcess.ApplyingNextStep(SessionID, Connection, Transaction, this, Document, DocType, idWorkflowStep, stepTag, arguments);
				}

				step.Activities.ForEach(actividad =>
				{
					ApplyActivity(Document, DocType, actividad, arguments);
				});

				// Order matters. The step is applied first, then its history is written and it is
				// pushed on the call stack, which PreviousStep later pops to go back.
				// NextStepApplied runs last, after all three.
				ApplyingNextStep(Document, DocType, idWorkflowStep, stepTag, arguments);
				InsertWorkflowHistory(Document, DocType, step);
				AddCallStackRecord(Document, DocType, step);

				NextStepApplied(Document, DocType, idWorkflowStep, stepTag, arguments);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al avanzar al paso " + idWorkflowStep.ToString() + " en el flujo de trabajo del documento", ex);
			}
		}

        /// <summary>
        /// Returns true when at least one entry matches one of the identities and grants the
        /// action: Apply for APLLY, Cancel for CANCEL. An empty access list or empty identities
        /// give false.
        /// </summary>
        public bool ValidateAccess(List<AccessStep> accesses, ActivityAction action, int[] identities)
        {
            // The APLLY branch uses the non-short-circuit &, which gives the same result for
            // bools.
            var response = accesses.FindAll(
                a => identities.Contains(a.GetIdentity()) &&
                ((action == ActivityAction.APLLY & a.Apply) || (action == ActivityAction.CANCEL && a.Cancel))).ToList();

            return response.Count > 0;
        }

        /// <summary>
		/// Realiza el avance del documento hacia el paso especificado. Css: gray, yellow, teal, green, blue, purple, red
		/// </summary>
		/// <param name="documentID"></param>
		/// <param name="stepTag"></param>
		public void NextStep(string documentID, string stepTag)
		{
			Dictionary<string, object> arguments = new Dictionary<string, object>();
			NextStep(documentID, stepTag, arguments);
		}
		/// <summary>
		/// Realiza el avance del documento hacia el paso especificado. Css: gray, yellow, teal, green, blue, purple, red
		/// </summary>
		/// <param name="documentID"></param>
		/// <param name="stepTag"></param>
		public void NextStep(string documentID, string stepTag, Dictionary<string, object> arguments)
		{
            DocumentTypeService service = new DocumentTypeService(SessionID, Connection, Transaction);
			DocumentTypeInfo DocType = service.GetDetailFromCache(DocTypeTag);

			var steps = DocType.WorkflowSteps.Find(w => w.Tag == stepTag);
			int idWorkflowStep;

			if (steps != null)
				idWorkflowStep = steps.IdWorkflowStep;
			else
				throw new BusinessException("No se encontró un paso con la etiqueta: " + stepTag);

			NextStep(documentID, idWorkflowStep, arguments);
		}
        /// <summary>
        /// Realiza el retroceso del documento al paso siguiente del flujo de trabajo (Aprobar, etc...)
        /// </summary>
        /// <param name="documentID"></param>
        public void PreviousStep(string documentID)
        {
            try
            {
                TDocument Document = GetDetail(documentID);
                if (Document.Status == DocumentStatus.CANCELADO)
                    throw new BusinessException("El documento ya está cancelado.");
                if (Document.Status == DocumentStatus.BORRADOR)
                    throw new BusinessException("El documento es un borrador.");

                DocumentTypeService service = new DocumentTypeService(SessionID, Connection, Transaction);
                DocumentTypeInfo DocType = service.GetDetailFromCache(Document.GetDocumentType());

                // Popping the call stack comes before counting it, so the size is what remains
                // once the current step has left. Zero means no earlier step is left to go back
                // to, and the document is cancelled instead of moved back.
                int IdWorkflowStep = PopCallStackRecord(Document, DocType);
                int size = GetCallStackSize(Document);
                WorkflowStep step = DocType.WorkflowSteps.Find(w => w.IdWorkflowStep == IdWorkflowStep);
                string stepTag = string.Empty;

                if (step != null)
                    stepTag = step.Tag;

                // Access here is checked against the step being left, using the Cancel right,
                // while NextStep checks the target step using the Apply right.
                if (Document.CurrentStep != null)
                {
                    if (Document.CurrentStep.AccessControl)
                    {
                        bool hasAccess = false;
                        #region Validar Control de Acceso por Grupos

                        List<int> grupos = new List<int>();
                        Session.User.Grupos.ForEach(item =>
                        {
                            grupos.Add(item.ID);
                        });

                        hasAccess = ValidateAccess(Document.CurrentStep.Groups.ToList<AccessStep>(), ActivityAction.CANCEL, grupos.ToArray());
                        #endregion

                        #region Validar Control de Acceso por Usuarios
                        if (!hasAccess)
                            hasAccess = ValidateAccess(Document.CurrentStep.Users.FindAll(a => a.IdBranch == Document.IdSucursal).ToList<AccessStep>(), ActivityAction.CANCEL, new int[] { Session.User.Identity });
                        #endregion

                        if (!hasAccess)
                        {
                            throw new BusinessException("El usuario no cuenta con el acceso para poder cancelar el paso " + Document.CurrentStep.StatusText);
                        }
                    }
                }

                // History is written with the step taken from the stack. When the popped id
                // matches no step of the document type, step is null at this point.
                InsertWorkflowHistory(Document, DocType, step);

                ICustomWorkflowProccess<TDocument, TDetail> customProcess = this.GetCustomWorkflowClass();

                if (customProcess != null)
                {
                    customProcess.ApplyingPreviousStep(SessionID, Connection, Transaction, this, Document, DocType, IdWorkflowStep, stepTag);
                }

                // Each activity of the step being left is cancelled before the document moves back
                // or is cancelled. This needs CurrentStep, which is only loaded when the stored
                // workflow step id is above zero.
                Document.CurrentStep.Activities.ForEach(actividad =>
                {
                    CancelActivity(Document, DocType, actividad);
                });

                // A positive remaining size means an earlier step is still recorded.
                // ApplyingPreviousStep's base version already calls PreviousStepApplied, so the
                // hook is not called again here.
                if (size > 0)
                {
                    ApplyingPreviousStep(Document, DocType, IdWorkflowStep, stepTag);
                }
                else CancelDocument(Document);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al regresar al paso anterior en el workflow del documento: " + documentID, ex);
            }
        }

		/// <summary>
		/// Restablece el valor del identity(llave)
		/// </summary>
		/// <param name="info"></param>
		public virtual void ResetIdentity(TDocument info)
		{
			info.Identity = "";
		}
		DataTable ISearchableService.GetSearchStructure()
		{
			SearchManager mgr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
			mgr.UseLocalCache = false;
			return mgr.GetSearchStructure(this.DocumentSchema + ".fx" + this.DocumentTable + "LST");
		}
		public virtual int GetNumberOfPages(int idBranch, SearchConditionCollection conditions)
		{
			SearchManager mgr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
			mgr.UseLocalCache = false;
			return mgr.GetNumberOfPages(this.DocumentSchema + ".fx" + this.DocumentTable + "LST", idBranch, conditions);
		}
		/// <summary>
		/// Agrega un nuevo grupo de grupos de filtrado
		/// </summary>
		/// <param name="rows"></param>
		/// <param name="groups"></param>
		/// <param name="idStatus"></param>
		/// <param name="idWorkflowStep"></param>
		/// <param name="workflowStep"></param>
		/// <param name="rowCount"></param>
		private void AddFilterGroup(DataTable rows, DataTable groups, int idStatus, int idWorkflowStep, string workflowStep, int rowCount)
		{
			DataRow drNewGroup = groups.NewRow();
			drNewGroup["Status"] = idStatus;
			drNewGroup["IdWorkflowStep"] = idWorkflowStep;
			drNewGroup["WorkflowStep"] = workflowStep;
			drNewGroup["RowCount"] = rowCount;
			groups.Rows.Add(drNewGroup);
		}
		/// <summary>
		/// Obtiene los grupos de filtrado del resultado de la búsqueda
		/// </summary>
		/// <param name="rows"></param>
		/// <returns></returns>
		protected DataTable GetFilterGroups(DataTable rows)
		{
			DataTable tbl = new DataTable();
			DataColumn colStatus = new DataColumn("Status", typeof(int));
			tbl.Columns.Add(colStatus);
			DataColumn colIdWorkflowStep = new DataColumn("IdWorkflowStep", typeof(int));
			tbl.Columns.Add(colIdWorkflowStep);
			DataColumn colWokflowStep = new DataColumn("WorkflowStep", typeof(string));
			tbl.Columns.Add(colWokflowStep);
			DataColumn colRowCount = new DataColumn("RowCount", typeof(int));
			tbl.Columns.Add(colRowCount);
			DataView dvRows;

			try
			{
				// Drafts and cancelled documents get one group each, with workflow step 0. Active
				// ones are grouped by their workflow step below.
				dvRows = new DataView(rows, "IdStatus=" + DocumentStatus.BORRADOR, string.Empty, DataViewRowState.CurrentRows);
				AddFilterGroup(rows, tbl, DocumentStatus.BORRADOR, 0, string.Empty, dvRows.Count);
				dvRows = new DataView(rows, "IdStatus=" + DocumentStatus.CANCELADO, string.Empty, DataViewRowState.CurrentRows);
				AddFilterGroup(rows, tbl, DocumentStatus.CANCELADO, 0, string.Empty, dvRows.Count);

				var Groups = from r in rows.AsEnumerable()
							 where (int)r["IdStatus"] == DocumentStatus.ACTIVO
							 group r by (int)r["IdWorkflowStep"] into g
							 select new { IdWorkfowStep = g.Key, Rows = g };

				foreach (var g in Groups)
				{
					string descrip = string.Empty;
					// Every group from GroupBy has at least one row, so the description comes from
					// its first row.
					if (g.Rows.Count() > 0)
						descrip = g.Rows.First()["WorkflowStep"].ToString();
					AddFilterGroup(rows, tbl, DocumentStatus.ACTIVO, g.IdWorkfowStep, descrip, g.Rows.Count());
				}
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar los grupos de filtrado.", ex);
			}

			return tbl;
		}
        /// <summary>
        /// Devuelve los elementos que coinciden con las condiciones de búsqueda
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="sortOrder"></param>
        /// <returns></returns>
        public virtual DataTable Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
		{
			SearchManager mgr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
			mgr.UseLocalCache = false;
			return mgr.Search(this.DocumentSchema + ".fx" + this.DocumentTable + "LST", idBranch, conditions, sortOrder, page, pageSize);
		}
		DataTable ISearchableService.Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder)
		{
			SearchManager mgr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
			mgr.UseLocalCache = false;
			// Page and page size of 0 are passed when the search interface asks for results
			// without paging.
			return mgr.Search(this.DocumentSchema + ".fx" + this.DocumentTable + "LST", idBranch, conditions, sortOrder, 0, 0);
		}
		public virtual int GetTotalRecords(int idBranch, SearchConditionCollection conditions)
		{
			SearchManager mgr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
			mgr.UseLocalCache = false;
			return mgr.GetTotalRecords(this.DocumentSchema + ".fx" + this.DocumentTable + "LST", idBranch, conditions);
		}
		public virtual DataTable GetFilterGroups(int idBranch, SearchConditionCollection conditions)
		{
			SearchManager mgr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
			mgr.UseLocalCache = false;
			return mgr.GetStatusCount(this.DocumentSchema + ".fx" + this.DocumentTable + "LST", idBranch, conditions);
		}

		public string GetSearchStructureJSON()
		{
			SearchManager mgr = new SearchManager(this.SessionID, this.Connection, this.Transaction);
			mgr.UseLocalCache = false;
			DataTable dt = mgr.GetSearchStructure(this.DocumentSchema + ".fx" + this.DocumentTable + "LST");

			SearchConditionCollection conditions = new SearchConditionCollection();
			// One condition per column of the list function, so the client knows each field's name
			// and type.
			foreach (DataColumn dc in dt.Columns)
			{
				SearchCondition condition = new SearchCondition();
				condition.Field = dc.ColumnName;
				condition.ValueType = dc.DataType;
				conditions.Add(condition);
			}

			string json = JsonConvert.SerializeObject(conditions);

			return json;
		}
		public DataTable Search(int idBranch, string keyword)
		{
			DataTable data = null;
			try
			{
				FunctionSQL fxSearch = new FunctionSQL(DocumentSchema, "fx" + DocumentTable + "Search", Connection, Transaction);
				fxSearch.Parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
				fxSearch.Parameters.Add("@Keyword", DbType.String).Value = keyword;

				data = fxSearch.GetTable();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al realizar la búsqueda.", ex);
			}
            return data;
		}
	}
}
