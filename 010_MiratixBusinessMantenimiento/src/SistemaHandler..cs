/*
 * Reads and saves system records under "Sistemas", each linked to a brand that is loaded through
 * MarcaService. GetDetail fills the fields and then the nested Marca, using the shared connection
 * and transaction. Update forces the service type to Informatica before writing.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class SistemaService : CatalogService<SistemaInfo>
    {
        #region Constructores

        public SistemaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Sistemas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public SistemaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public SistemaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal SistemaService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Miembros de IRequestHandler<X, Sistema>

        public override void GetDetail(int idSistema, SistemaInfo sistema, bool checkStatus)
        {
            base.GetDetail(idSistema, sistema, checkStatus);
            sistema.Nombre = ItemInfo["Nombre"].ToString();
            // The stored value is unboxed straight to ServicioTipo. This works only when the
            // column holds a boxed value of the enum's underlying type; DBNull throws.
            sistema.IdServicioTipo = (ServicioTipo)ItemInfo["IdServicioTipo"];
            sistema.IdMarca = (int)ItemInfo["IdMarca"];

            MarcaService marcaService = new MarcaService(SessionID, Connection, Transaction);
            // The brand is filled into the existing sistema.Marca object with checkStatus false,
            // after IdMarca has been read.
            marcaService.GetDetail(sistema.IdMarca, sistema.Marca, false);
        }

        #endregion

        #region Miembros de IRequestHandler<Sistema, Sistema>

        public override SistemaInfo Update(SistemaInfo sistema)
        {
            // Whatever IdServicioTipo the caller set is overwritten, so every system saved here is
            // stored as Informatica. The enum is then sent as an Int32 parameter. Only IdMarca is
            // written; the nested Marca object is not saved by this method.
            sistema.IdServicioTipo = ServicioTipo.Informatica;

            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = sistema.Nombre;
            SPUpdate.Parameters.Add("@IdServicioTipo", DbType.Int32).Value = sistema.IdServicioTipo;
            SPUpdate.Parameters.Add("@IdMarca", DbType.Int32).Value = sistema.IdMarca;

            return base.Update(sistema);
        }

        protected override bool ValidateInfo(SistemaInfo sistema)
        {
            return base.ValidateInfo(sistema);
        }

        #endregion

        #region Miembros de IRequestHandler<Guid, Sistema>

        public override SistemaInfo Create()
        {
            return new SistemaInfo();
        }

        #endregion
    }
}
