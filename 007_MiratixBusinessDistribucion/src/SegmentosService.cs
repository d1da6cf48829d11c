/*
 * Catalog service for segments. It binds CatalogService to Distribution "Segmentos" and adds only
 * a name and an IdCuenta to what the base class reads and writes.
 */
using System;
using System.Data;

using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Distribucion
{
    public class SegmentosService : Miratix.Kernel.Business.CatalogService<SegmentosInfo>
    {
        #region Constructors

        /// <summary>
        /// Stores the connection and transaction. The shorter constructors chain here with null,
        /// and the internal one uses Guid.Empty as the session.
        /// </summary>
        public SegmentosService(Guid sessionID, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
            : base("Distribution", "Segmentos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public SegmentosService(Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public SegmentosService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal SegmentosService()
            : this(Guid.Empty)
        {

        }

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// The base GetDetail fills ItemInfo first. IdCuenta must be a non-null int, or the cast
        /// throws.
        /// </summary>
        public override void GetDetail(int idSegmentos, SegmentosInfo segmentos, bool checkStatus)
        {
            base.GetDetail(idSegmentos, segmentos, checkStatus);
            segmentos.Nombre = this.ItemInfo["Nombre"].ToString();
            segmentos.IdCuenta = (int)this.ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// Both parameters are added before base.Update is called, so they are on SPUpdate when the
        /// base class uses it.
        /// </summary>
        public override SegmentosInfo Update(SegmentosInfo segmentos)
        {
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = segmentos.Nombre;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = segmentos.IdCuenta;
            return base.Update(segmentos);
        }

        /// <summary>
        /// Adds no checks beyond the base validation.
        /// </summary>
        protected override bool ValidateInfo(SegmentosInfo segmentos)
        {
            return base.ValidateInfo(segmentos);
        }

        public override SegmentosInfo Create()
        {
            return new SegmentosInfo();
        }

        #endregion
    }
}
