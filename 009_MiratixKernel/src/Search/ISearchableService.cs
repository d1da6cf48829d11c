/*
 * Session-free search contract. Except for the structure query, every member is scoped by branch
 * id. GetFilterGroups appears here only, not on the facade.
 */
using System.Data;

namespace Miratix.Kernel.Search
{
    public interface ISearchableService
    {

        DataTable GetSearchStructure();
        int GetNumberOfPages(int idBranch, SearchConditionCollection conditions);
        int GetTotalRecords(int idBranch, SearchConditionCollection conditions);
        DataTable GetFilterGroups(int idBranch, SearchConditionCollection conditions);
        DataTable Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize);
        DataTable Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder);
        DataTable Search(int idBranch, string keyword);

    }
}
