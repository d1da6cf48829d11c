/*
 * Catalog service contract without session parameters. The session comes through IService,
 * together with the shared connection and transaction.
 */
using Miratix.Kernel.Custom;
using System;
namespace Miratix.Kernel.Business
{
    public interface ICatalogService<catalog>:IService where catalog:CatalogInfo
    {
        #region principal methods
        catalog Create();
        catalog Create(string json);
        CatalogOptions GetOptions(int idEmpresa);
        catalog Update(catalog info);
        /// <summary>
        /// Unlike the facade, GetDetail fills the info instance passed in rather than returning a
        /// new one.
        /// </summary>
        void GetDetail(int itemID, catalog info, bool checkStatus);
        void GetDetail(int idBranch, string code, catalog info, bool checkStatus);
        catalog GetDetailFromCache(int itemID);
        catalog Clone(int itemID);
        void Delete(int itemID);
        bool Exists(int itemID);
        bool Exists(int idBranch, string code);
        void Export(int itemID);
        void ChangeStatus(int itemID, bool active);
        void Sync(DateTime lastUpdate);
        #endregion

    }
}
