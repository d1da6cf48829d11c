/*
 * Catalog service for dbo.Idiomas, whose only column of its own is Nombre. LoadList reads the
 * combo function sorted by Nombre and wraps any failure in a BusinessException. GetDetail reads
 * Nombre after the base call, and Update adds it before the base call, with the base doing the
 * rest of the reading and writing.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
    public class IdiomaService : CatalogService<IdiomaInfo>
    {
        public DataTable LoadList()
        {
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxIdiomasCBO", this.Connection, this.Transaction);
                fn.SortExpression = "Nombre";
                return fn.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de idiomas.", ex);
            }
        }


        /// <summary>
        /// Every constructor chains down to the four-argument one. The internal one, used by
        /// IdiomaFacade, runs with Guid.Empty as the session and no connection.
        /// </summary>
        internal IdiomaService() : this(Guid.Empty) { }
        public IdiomaService(Guid sessionID) : this(sessionID, null) { }
        public IdiomaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public IdiomaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "Idiomas", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public override void GetDetail(int itemID, IdiomaInfo info, bool checkStatus)
        {
            base.GetDetail(itemID, info, checkStatus);
            info.Nombre = ItemInfo["Nombre"].ToString();
        }

        public override IdiomaInfo Update(IdiomaInfo info)
        {
            // Nombre has to be on SPUpdate before base.Update runs the procedure.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = info.Nombre;
            return base.Update(info);
        }

        public override IdiomaInfo Create()
        {
            return new IdiomaInfo();
        }
    }
}
