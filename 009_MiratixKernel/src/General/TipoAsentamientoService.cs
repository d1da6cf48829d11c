/*
 * Reads and saves TipoAsentamiento rows in dbo.TiposAsentamiento through the CatalogService base,
 * mapping only Nombre between the row and TipoAsentamientoInfo. LoadList returns the
 * fxTiposAsentamientoCBO rows on the instance's connection and transaction.
 */
using Miratix.Kernel.Business;
using System;
using System.Data;
using System.ServiceModel;

namespace Miratix.Kernel.General
{
    public class TipoAsentamientoService : CatalogService<TipoAsentamientoInfo>
    {
        #region Constructors

        /// <summary>
        /// The shorter constructors chain here; the parameterless one passes Guid.Empty with no
        /// connection or transaction.
        /// </summary>
        public TipoAsentamientoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "TiposAsentamiento", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public TipoAsentamientoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public TipoAsentamientoService(Guid sessionID) : this(sessionID, null) { }

        internal TipoAsentamientoService() : this(Guid.Empty) { }
        #endregion //Constructors

        #region Methods

        public DataTable LoadList()
        {
            DataTable table = null;
            try
            {
                // No SortExpression is set, so rows keep the order the function returns. On
                // failure a BusinessException is thrown, so the initial null is never returned.
                Data.FunctionSQL fxList = new Data.FunctionSQL("dbo", "fxTiposAsentamientoCBO", this.Connection, this.Transaction);
                table = fxList.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de tipos de asentamiento.", ex);
            }
            return table;
        }

        #endregion //Methods

        public override void GetDetail(int idTipoAsentamiento, TipoAsentamientoInfo tipoAsentamiento, bool checkStatus)
        {
            // Nombre is read from the row base.GetDetail just loaded; a DBNull becomes an empty
            // string.
            base.GetDetail(idTipoAsentamiento, tipoAsentamiento, checkStatus);
            tipoAsentamiento.Nombre = this.ItemInfo["Nombre"].ToString();
        }

        public override TipoAsentamientoInfo Update(TipoAsentamientoInfo tipoAsentamiento)
        {
            // The parameter must be on SPUpdate before base.Update is called.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoAsentamiento.Nombre;
            return base.Update(tipoAsentamiento);
        }

        /// <summary>
        /// Adds no checks beyond the base validation, whose result it returns.
        /// </summary>
        protected override bool ValidateInfo(TipoAsentamientoInfo tipoAsentamiento)
        { return base.ValidateInfo(tipoAsentamiento); }

        public override TipoAsentamientoInfo Create()
        {
            return new TipoAsentamientoInfo();
        }
    }
}
