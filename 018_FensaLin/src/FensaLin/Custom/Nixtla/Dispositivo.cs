/*
 * Catalog hook implementation for DispositivoNixtlaInfo items that changes nothing. The status,
 * delete and export callbacks have empty bodies, and Updating and Updated hand back the info they
 * receive as it is. Each hook receives the catalog operation's connection, transaction and
 * service, none of which is used here.
 */
using System;
using System.Data;

using Miratix.Data;
using Miratix.Business.Contabilidad;
using Miratix.Business.RH;
using Miratix.Business.Compras;
using Miratix.Business.Tesoreria;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.BPM;
using Miratix.Kernel.Queue.Services;
using Miratix.Kernel.Security;
using Miratix.Kernel.Custom;

namespace FensaLin.Custom.Nixtla
{
    public class Dispositivo : ICustomCatalogActions<DispositivoNixtlaInfo>
    {
        /// <summary>
        /// Code added to any of these hooks can use the connection and transaction passed in to do
        /// its work alongside the catalog operation.
        /// </summary>
        public void ChangingStatus(Guid sessionID, IDbConnection connection, IDbTransaction transaction, int itemID, bool active, CatalogService<DispositivoNixtlaInfo> service)
        {
            
        }

        public void Deleted(Guid sessionID, IDbConnection connection, IDbTransaction transaction, int itemID, CatalogService<DispositivoNixtlaInfo> service)
        {
            
        }

        public void Deleting(Guid sessionID, IDbConnection connection, IDbTransaction transaction, int itemID, CatalogService<DispositivoNixtlaInfo> service)
        {
            
        }

        public void Export(Guid sessionID, IDbConnection connection, IDbTransaction transaction, int itemID, CatalogService<DispositivoNixtlaInfo> service)
        {
            
        }

        public void StatusChanged(Guid sessionID, IDbConnection connection, IDbTransaction transaction, int itemID, bool active, CatalogService<DispositivoNixtlaInfo> service)
        {
            
        }

        /// <summary>
        /// Returns the same object it received, so no field is altered after the update.
        /// </summary>
        public DispositivoNixtlaInfo Updated(Guid sessionID, IDbConnection connection, IDbTransaction transaction, DispositivoNixtlaInfo info, CatalogService<DispositivoNixtlaInfo> service)
        {
            return info;
        }

        /// <summary>
        /// Returns info as received, so nothing is changed before the update.
        /// </summary>
        public DispositivoNixtlaInfo Updating(Guid sessionID, IDbConnection connection, IDbTransaction transaction, DispositivoNixtlaInfo info, CatalogService<DispositivoNixtlaInfo> service)
        {
            return info;
        }
    }
}
