/*
 * Maintains the Accounting SegmentosNegocio catalog. GetDetail and Update extend the base with the
 * Nombre column, and LoadList reads the per-company list through fxSegmentosNegocioCBO on the
 * service's connection and transaction.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using System;
using System.Data;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Proporciona los métodos necesarios para mantener los datos de la tabla SegmentosNegocio
    /// </summary>
    public class SegmentoNegocioService : CatalogService<SegmentoNegocioInfo>
    {
        /// <summary>
        /// The other constructors chain down to this one, passing null for the transaction and then
        /// for the connection when those are omitted.
        /// </summary>
        public SegmentoNegocioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            :base("Accounting", "SegmentosNegocio", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public SegmentoNegocioService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public SegmentoNegocioService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Used by the facade's constructor; its session is Guid.Empty and it has no connection.
        /// </summary>
        internal SegmentoNegocioService()
            : this(Guid.Empty)
        {
        }

        /// <summary>
        /// The base loads the row into ItemInfo first, and Nombre is then read from it.
        /// </summary>
        public override void GetDetail(int idSegmentoNegocio, SegmentoNegocioInfo segmentoNegocio, bool checkStatus)
        {
            base.GetDetail(idSegmentoNegocio, segmentoNegocio, checkStatus);
            segmentoNegocio.Nombre = this.ItemInfo["Nombre"].ToString();
        }

        public override SegmentoNegocioInfo Update(SegmentoNegocioInfo segmentoNegocio)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = segmentoNegocio.Nombre;
            return base.Update(segmentoNegocio);
        }

        protected override bool ValidateInfo(SegmentoNegocioInfo segmentoNegocio)
        {
            return base.ValidateInfo(segmentoNegocio);
        }

        public override SegmentoNegocioInfo Create()
        {
            return new SegmentoNegocioInfo();
        }

        /// <summary>
        /// Gets the Business Segment List
        /// </summary>
        /// <param name="idEmpresa">ID Empresa</param>
        public DataTable LoadList(int idEmpresa)
        {
            try
            {
                // Uses the service's transaction too, so the list can be read inside a caller's
                // transaction.
                FunctionSQL fSucursales = new FunctionSQL("Accounting", "fxSegmentosNegocioCBO", this.Connection, this.Transaction);
                fSucursales.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                DataTable dtSegmentoNegocio = fSucursales.GetTable();
                return dtSegmentoNegocio;
            }
            catch (Exception ex)
            {
                // Any failure, including a closed or null connection, reaches the caller wrapped
                // in a BusinessException with the original as inner exception.
                throw new BusinessException("Error al cargar la lista de segmentos de negocio.", ex);
            }
        }
    }
}
