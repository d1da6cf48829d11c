/*
 * Session-keyed catalog operations, with a session Guid as the first parameter of each member.
 * They mirror ICatalogService, whose methods take no session. Items are found either by numeric id
 * or by branch and code, and search members come from ISearchableFacade.
 */
using Miratix.Kernel.Custom;
using Miratix.Kernel.Search;
using System;
using System.ServiceModel;

namespace Miratix.Kernel.Business
{
    public interface ICatalogFacade<info> : ISearchableFacade where info : CatalogInfo
    {
        void ChangeStatus(Guid sessionID, int itemID, bool active);
        info Create(Guid sessionID);
        info Create(Guid sessionID, string json);
        CatalogOptions GetOptions(Guid sessionID, int idEmpresa);
        void Delete(Guid sessionID, int itemID);
        bool Exists(Guid sessionID, int idBranch, string code);
        bool Exists(Guid sessionID, int itemID);
        /// <summary>
        /// The checkStatus flag is passed on each detail lookup, for both the id and the
        /// branch-and-code forms.
        /// </summary>
        info GetDetail(Guid sessionID, int idBranch, string code, bool checkStatus);
        info GetDetail(Guid sessionID, int itemID, bool checkStatus);
        info GetDetailFromCache(Guid sessionID, int itemID);
        info Clone(Guid sessionID, int itemID);
        void Sync(Guid sessionID, DateTime lastUpdate);
        info Update(Guid sessionID, info catalogInfo);
    }
}
