/*
 * Extension points that let custom code run around document, catalog and workflow operations. Each
 * hook receives the session Guid, the connection and the service that triggered it. Hooks come in
 * before/after pairs. Updating returns the document or catalog type, so it can hand back an
 * instance for the service to continue with. Which hooks get a transaction differs by interface.
 */
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Kernel.Custom
{
    /// <summary>
    /// For documents, Updating, Deleting and Export get the transaction. Updated and Deleted get
    /// only the connection with the document or its id.
    /// </summary>
    public interface ICustomDocumentActions<document, detail>
       where document : DocumentInfo<detail>
       where detail : DocumentDetail
    {
        document Updating(Guid sessionID, IDbConnection connection, IDbTransaction transaction, document info, DocumentService<document, detail> service);
        document Updated(Guid sessionID, IDbConnection connection, document info, DocumentService<document, detail> service);
        void Deleting(Guid sessionID, IDbConnection connection, IDbTransaction transaction, string documentId, DocumentService<document, detail> service);
        void Deleted(Guid sessionID, IDbConnection connection, string documentId, DocumentService<document, detail> service);
        void Export(Guid sessionID, IDbConnection connection, IDbTransaction transaction, string documentId, DocumentService<document, detail> service);
    }
    /// <summary>
    /// Catalog hooks pass the transaction to every member, after-hooks included, and identify items
    /// by int id.
    /// </summary>
    public interface ICustomCatalogActions<catalog>
        where catalog : CatalogInfo
    {
        catalog Updating(Guid sessionID, IDbConnection connection, IDbTransaction transaction, catalog info, CatalogService<catalog> service);
        catalog Updated(Guid sessionID, IDbConnection connection, IDbTransaction transaction, catalog info, CatalogService<catalog> service);
        void Deleting(Guid sessionID, IDbConnection connection, IDbTransaction transaction, int itemID, CatalogService<catalog> service);
        void Deleted(Guid sessionID, IDbConnection connection, IDbTransaction transaction, int itemID, CatalogService<catalog> service);
        /// <summary>
        /// The status hooks receive the target active flag alongside the item id.
        /// </summary>
        void ChangingStatus(Guid sessionID, IDbConnection connection, IDbTransaction transaction, int itemID, bool active, CatalogService<catalog> service);
        void StatusChanged(Guid sessionID, IDbConnection connection, IDbTransaction transaction, int itemID, bool active, CatalogService<catalog> service);
        void Export(Guid sessionID, IDbConnection connection, IDbTransaction transaction, int itemID, CatalogService<catalog> service);


    }
    /// <summary>
    /// Applying hooks receive the transaction, the document info, its DocumentTypeInfo and the step
    /// id and tag. Applied hooks get only the document id and no transaction. Only the next-step
    /// pair carries the options dictionary, and PreviousStepApplied gets no step id.
    /// </summary>
    public interface ICustomWorkflowProccess<docInfo, detail>
        where docInfo : DocumentInfo<detail>
        where detail : DocumentDetail
    {
        void ApplyingNextStep(Guid sessionID, IDbConnection connection, IDbTransaction transaction, DocumentService<docInfo, detail> service, docInfo info, DocumentTypeInfo docType, int idWorkflowStep, string stepTag, Dictionary<string, object> options);
        void NextStepApplied(Guid sessionID, IDbConnection connection, DocumentService<docInfo, detail> service, string documentID, int idWorkflowStep, Dictionary<string, object> options);
        void ApplyingPreviousStep(Guid sessionID, IDbConnection connection, IDbTransaction transaction, DocumentService<docInfo, detail> service, docInfo info, DocumentTypeInfo docType, int idWorkflowStep, string stepTag);
        void PreviousStepApplied(Guid sessionID, IDbConnection connection, DocumentService<docInfo, detail> service, string documentID);
    }
}
