/*
 * Defines string codes shared across the BPM layer (control kinds, data kinds, dataset sources,
 * container and section kinds) and the IDocumentActions hook contract for document lifecycle
 * events. The constants are compared as plain strings, so a stored or serialized value must match
 * the exact text, including case. IDocumentActions pairs each change with a before hook (-ing) and
 * an after hook (-ed or Applied). Hooks that run inside a write receive both the connection and
 * its transaction, while Constructor, Loading and Loaded receive only the connection.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// Single-letter codes for the kind of result an action produces; callers must match "E" or "L"
    /// exactly.
    /// </summary>
    public static class ActionReturnType
    {
        public const string EMPTY = "E";
        public const string LINK = "L";
    }
    /// <summary>
    /// Control kind names; several values drop the underscore in the constant's name (DATE_PICKER
    /// holds "DATEPICKER"), so stored text must use the value, not the identifier.
    /// </summary>
    public static class ControlType
    {
        public const string LABEL = "LABEL";
        public const string TEXTBOX = "TEXTBOX";
        public const string CHECKBOX = "CHECKBOX";
        public const string COMBOBOX = "COMBOBOX";
        public const string SELECTOR = "SELECTOR";
        public const string GRID = "GRID";
        public const string IMAGEBOX = "IMAGEBOX";
        public const string FILEBOX = "FILEBOX";
        public const string MEMO = "MEMO";
        public const string DATE_PICKER = "DATEPICKER";
        public const string TIME_PICKER = "TIMEPICKER";
        public const string DATE_TIME_PICKER = "DATETIMEPICKER";
        public const string MAP = "MAP";
        public const string NUMERIC_INPUT = "NUMERICINPUT";
        public const string AUTOCOMPLETE = "AUTOCOMPLETE";
        public const string CAROUSEL = "CAROUSEL";
        public const string MULTI_POINT_MAP = "MULTIPOINTMAP";
    }
    /// <summary>
    /// Field data kinds, stored as upper-case words that match their identifiers.
    /// </summary>
    public static class DataType
    {
        public const string STRING = "STRING";
        public const string INT = "INT";
        public const string BIGINT = "BIGINT";
        public const string DECIMAL = "DECIMAL";
        public const string DATE = "DATE";
        public const string TIME = "TIME";
        public const string DATETIME = "DATETIME";
        public const string LOCATION = "LOCATION";
        public const string POLYGON = "POLYGON";
        public const string FILE = "FILE";
        public const string IMAGE = "IMAGE";
        public const string BINARY = "BINARY";
        public const string BOOLEAN = "BOOLEAN";
        public const string ENTITY = "ENTITY";
    }

    /// <summary>
    /// Dataset source codes; TipoDataset below holds the same three letters, so a value written
    /// through either class compares equal with the other.
    /// </summary>
    public static class DatasetTipo
    {
        public const string ESTATICO = "F";
        public const string SQL = "S";
        public const string ENTIDAD = "E";
    }

    /// <summary>
    /// Container kind codes; the letters "A" and "T" also appear in TipoSeccion, so a code can only
    /// be read correctly when it is known which of the two fields it came from.
    /// </summary>
    public static class TipoContenedor
    {
        public const string Acordeon = "A";
        public const string Tab = "T";
    }
    /// <summary>
    /// Tells whether a node in a container tree is itself a container ("C") or a section ("S").
    /// </summary>
    public static class TipoNodoContenedor
    {
        public const string Contenedor = "C";
        public const string Seccion = "S";
    }

    /// <summary>
    /// Section kind codes: accordion page, tab page or group box.
    /// </summary>
    public static class TipoSeccion
    {
        public const string AcordeonPage = "A";
        public const string TabPage = "T";
        public const string GroupBox = "G";
    }

    public static class TipoDataset
    {
        public const string Estatico = "F";
        public const string SentenciaSQL = "S";
        public const string Entidad = "E";
    }
    /// <summary>
    /// Hooks a document type can implement to act at each stage of a document's life. Each hook
    /// receives the session, the document description and the open connection.
    /// </summary>
    public interface IDocumentActions
    {
        /// <summary>
        /// Receives the version and the XmlDocument, but no instance, step or transaction.
        /// </summary>
        void Constructor(SessionInfo session, DocumentoInfo docInfo, int version, System.Xml.XmlDocument document
        , IDbConnection connection);
        /// <summary>
        /// Creating and Created both receive the workflow step and run inside the caller's
        /// transaction.
        /// </summary>
        void Creating(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, System.Xml.XmlDocument document, WorkflowStep step
                    , IDbConnection connection, IDbTransaction transaction);
        void Created(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, System.Xml.XmlDocument document, WorkflowStep step
                    , IDbConnection connection, IDbTransaction transaction);
        /// <summary>
        /// Loading gets only the version; Loaded also gets the instance, the XML and the current
        /// step.
        /// </summary>
        void Loading(SessionInfo session, DocumentoInfo docInfo, int version
                    , IDbConnection connection);
        void Loaded(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, System.Xml.XmlDocument document, WorkflowStep step
                    , IDbConnection connection);
        void UpdatingDraft(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, System.Xml.XmlDocument document
                    , IDbConnection connection, IDbTransaction transaction);
        void DraftUpdated(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, System.Xml.XmlDocument document
                    , IDbConnection connection, IDbTransaction transaction);
        /// <summary>
        /// Delete hooks receive no XML or step, only the instance.
        /// </summary>
        void Deleting(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance
                    , IDbConnection connection, IDbTransaction transaction);
        void Deleted(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance
                    , IDbConnection connection, IDbTransaction transaction);
        /// <summary>
        /// The options dictionary carries extra named values. All four step hooks take it.
        /// </summary>
        void ApplyingNextStep(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, System.Xml.XmlDocument document
                    , WorkflowStep step, Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction);
        void NextStepApplied(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, System.Xml.XmlDocument document
                    , WorkflowStep step, Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction);
        void ApplyingPreviousStep(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, System.Xml.XmlDocument document
                    , WorkflowStep step, Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction);
        void PreviousStepApplied(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, System.Xml.XmlDocument document
                    , WorkflowStep step, Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction);
        /// <summary>
        /// Collection item hooks identify the document by id and version rather than by
        /// DocumentInfo, and pass the item as a JObject.
        /// </summary>
        void CreatingCollectionItem(SessionInfo session, int idDocumento, int version, int idCollectionField, Newtonsoft.Json.Linq.JObject collectionItem
                    , Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction);
        void UpdatingCollectionItem(SessionInfo session, int idDocumento, int version, int idCollectionField, Newtonsoft.Json.Linq.JObject collectionItem
                    , Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction);
        /// <summary>
        /// This is the only hook that returns a value. It is selected by actionTag and receives the
        /// folio alongside the instance.
        /// </summary>
        string ExecuteUnboundAction(SessionInfo session, int idDocumento, int version, string folio, string actionTag, DocumentInstance instance
                    , IDbConnection connection, IDbTransaction transaction);
    }
}
