/*
 * Catalog service for dbo.Operadores, with Nombre as its only column of its own. Nombre is read
 * after the base loads a row and added to SPUpdate before the base writes one. Unlike the language
 * and printer services, it has no LoadList.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    public class OperadorService : CatalogService<OperadorInfo>
    {

        /// <summary>
        /// The internal constructor, used by OperadorFacade, runs with Guid.Empty as the session
        /// and no connection.
        /// </summary>
        internal OperadorService() : this(Guid.Empty) { }
        public OperadorService(Guid sessionID) : this(sessionID, null) { }
        public OperadorService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public OperadorService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "Operadores", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public override void GetDetail(int itemID, OperadorInfo info, bool checkStatus)
        {
            base.GetDetail(itemID, info, checkStatus);
            info.Nombre = ItemInfo["Nombre"].ToString();
        }

        public override OperadorInfo Update(OperadorInfo info)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = info.Nombre;
            return base.Update(info);
        }

        public override OperadorInfo Create()
        {
            return new OperadorInfo();
        }
    }
}
