/*
 * Catalog service for dbo.Impresoras, with Nombre as its only column of its own. LoadList
 * restricts the list to one company through @IdEmpresa, sorts it by Nombre and wraps errors in a
 * BusinessException. GetDetail reads Nombre after the base loads the row, and Update adds it
 * before the base writes.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    public class ImpresoraService : CatalogService<ImpresoraInfo>
    {
        public DataTable LoadList(int idEmpresa)
        {
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxImpresorasCBO", this.Connection, this.Transaction);
                // The list is scoped to the single company passed in. This service has no variant
                // that lists the printers of all companies.
                fn.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                fn.SortExpression = "Nombre";
                return fn.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de impresoras.", ex);
            }
        }


        /// <summary>
        /// The constructors chain down to the four-argument one. The internal one, used by
        /// ImpresoraFacade, has Guid.Empty as the session and no connection.
        /// </summary>
        internal ImpresoraService() : this(Guid.Empty) { }
        public ImpresoraService(Guid sessionID) : this(sessionID, null) { }
        public ImpresoraService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public ImpresoraService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "Impresoras", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public override void GetDetail(int itemID, ImpresoraInfo info, bool checkStatus)
        {
            base.GetDetail(itemID, info, checkStatus);
            info.Nombre = ItemInfo["Nombre"].ToString();
        }

        public override ImpresoraInfo Update(ImpresoraInfo info)
        {
            // The parameter is added before base.Update, which executes SPUpdate.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = info.Nombre;
            return base.Update(info);
        }

        public override ImpresoraInfo Create()
        {
            return new ImpresoraInfo();
        }
    }
}
