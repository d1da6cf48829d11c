/*
 * WCF service contract for session-keyed search: structure, page and record counts, and paged or
 * unpaged searches scoped by branch.
 */
using System;
using System.Data;
using System.ServiceModel;

namespace Miratix.Kernel.Search
{
    [ServiceContract]
    public interface ISearchableFacade
    {
        [OperationContract]
        DataTable GetSearchStructure(Guid sessionID);

        [OperationContract]
        int GetNumberOfPages(Guid sessionID, int idBranch, SearchConditionCollection conditions);

        [OperationContract]
        int GetTotalRecords(Guid sessionID, int idBranch, SearchConditionCollection conditions);


        [OperationContract]
        DataTable Search(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize);

        /// <summary>
        /// The overload needs its own operation name because WCF operation names in one contract
        /// must be unique.
        /// </summary>
        [OperationContract(Name = "SearchAll")]
        DataTable Search(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder);

        /// <summary>
        /// Without OperationContract, this keyword overload is not part of the WCF service
        /// contract.
        /// </summary>
        DataTable Search(Guid sessionID, int idBranch, string keyword);

    }
}
