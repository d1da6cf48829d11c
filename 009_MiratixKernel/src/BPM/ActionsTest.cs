/*
 * Defines a document-action handler that the BPM workflow can call at each lifecycle point of a
 * document: construction, create, load, draft update, delete, step changes, collection items and
 * unbound actions. Only the Creating hook does any work; it adds four sample urban-equipment
 * elements to the XML content before the document is created. All other hooks leave the document,
 * options and database untouched, and the unbound action returns an empty string.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// Each IDocumentActions hook receives the session, document metadata and the open connection,
    /// and in most cases the transaction as well, so any database work added here runs inside the
    /// caller's unit of work.
    /// </summary>
    public class ActionsTest : IDocumentActions
    {
        public void Constructor(SessionInfo session, DocumentoInfo docInfo, int version, XmlDocument document, IDbConnection connection)
        {

        }

        /// <summary>
        /// Runs before creation and changes the passed XmlDocument in place, so the added elements
        /// become part of the content that gets stored.
        /// </summary>
        public void Creating(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, XmlDocument document, WorkflowStep step, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                // The document must already contain /Root/EquipamientoUrbano. Otherwise node is
                // null, AppendChild fails, and the failure surfaces as the BusinessException
                // below.
                XmlNode node = document.SelectSingleNode("/Root/EquipamientoUrbano");

                // Four iterations give i = 0, 1, 2 and 3, so exactly four Equipamiento children
                // are appended to the existing node, after any children it already has.
                for (int i = 0; i < 4; i++)
                {
                    //Inserta nuevo equipamiento urbano

                    XmlElement equipamiento = document.CreateElement("Equipamiento");

                    // Every generated item is marked with Existe = "false".
                    XmlAttribute existe = document.CreateAttribute("Existe");
                    existe.Value = "false";
                    equipamiento.Attributes.Append(existe);

                    // The attribute name is "Clas". Its value is "Equipamiento " followed by the
                    // index, which gives "Equipamiento 0" through "Equipamiento 3".
                    XmlAttribute clase = document.CreateAttribute("Clas");
                    clase.Value = "Equipamiento " + i.ToString();
                    equipamiento.Attributes.Append(clase);

                    XmlAttribute distancia = document.CreateAttribute("Distancia");
                    // Distance grows in steps of 100 with the index: i = 2 gives "200", so the
                    // four items carry 0, 100, 200 and 300.
                    distancia.Value = (i * 100).ToString();
                    equipamiento.Attributes.Append(distancia);

                    node.AppendChild(equipamiento);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or appending is wrapped in a BusinessException, with
                // the original kept as the inner exception.
                throw new BusinessException("Error al insertar el equipamiento urbano.", ex);
            }
        }

        public void Created(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, XmlDocument document, WorkflowStep step, IDbConnection connection, IDbTransaction transaction)
        {

        }

        public void Loading(SessionInfo session, DocumentoInfo docInfo, int version, IDbConnection connection)
        {

        }

        public void Loaded(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, XmlDocument document, WorkflowStep step, IDbConnection connection)
        {

        }

        public void UpdatingDraft(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, XmlDocument document, IDbConnection connection, IDbTransaction transaction)
        {

        }

        public void DraftUpdated(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, XmlDocument document, IDbConnection connection, IDbTransaction transaction)
        {

        }

        public void Deleting(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, IDbConnection connection, IDbTransaction transaction)
        {

        }

        public void Deleted(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, IDbConnection connection, IDbTransaction transaction)
        {

        }

        public void ApplyingNextStep(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, XmlDocument document, WorkflowStep step, Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction)
        {

        }

        public void NextStepApplied(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, XmlDocument document, WorkflowStep step, Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction)
        {

        }

        public void ApplyingPreviousStep(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, XmlDocument document, WorkflowStep step, Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction)
        {

        }

        public void PreviousStepApplied(SessionInfo session, DocumentoInfo docInfo, DocumentInstance instance, XmlDocument document, WorkflowStep step, Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction)
        {

        }

        public void UpdatingCollectionItem(SessionInfo session, int idDocumento, int version, int idCollectionField, JObject collectionItem, Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction)
        {

        }

        public string ExecuteUnboundAction(SessionInfo session, int idDocumento, int version, string folio, string actionTag, DocumentInstance instance, IDbConnection connection, IDbTransaction transaction)
        {
            // Returns an empty string for every actionTag, folio and instance.
            return string.Empty;
        }

        public void CreatingCollectionItem(SessionInfo session, int idDocumento, int version, int idCollectionField, JObject collectionItem, Dictionary<string, object> options, IDbConnection connection, IDbTransaction transaction)
        {

        }
    }
}
