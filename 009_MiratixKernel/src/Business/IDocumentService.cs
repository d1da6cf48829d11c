/*
 * Document service contract typed by document and detail classes, with documents keyed by a string
 * id. It is internal, not public. NextStep takes a target workflow step id, while PreviousStep
 * needs only the document.
 */
using Miratix.Kernel.Search;

namespace Miratix.Kernel.Business
{
    interface IDocumentService<document, detail> : IService, ISearchableService
         where document : DocumentInfo<detail>
         where detail : DocumentDetail
    {
        #region Principal Methods
        document Create();
        document Create(string json);
        document Update(document info);
        void Delete(string documentId);
        bool Exists(string documentId);
        void Export(string documentId);
        document GetDetail(string documentId);
        void NextStep(string documentID, int idWorkflowStep);
        void PreviousStep(string documentID);

        DocumentTypeInfo GetDocumentType();
        #endregion

    }
}
