/*
 * Reads and writes container records through CatalogService, bound to the "Distribution" area and
 * the "Contenedores" catalog. GetDetail lets the base fill ItemInfo first, then copies two columns
 * into the record and resolves the product through a ProductosService. That service shares this
 * service's session, connection and transaction. Update puts the two extra fields on SPUpdate
 * before handing off to the base class. The constructors chain downward, so a service built from a
 * session id alone has a null connection and a null transaction.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;

namespace Miratix.Business.Distribucion
{
    public class ContenedorService : CatalogService<ContenedorInfo>
    {
        #region Constructors

        public ContenedorService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Distribution", "Contenedores", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public ContenedorService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public ContenedorService(Guid sessionID)
            : this(sessionID, null) { }

        /// <summary>
        /// Internal parameterless form used by facades; it chains with Guid.Empty as the session.
        /// </summary>
        internal ContenedorService() : this(Guid.Empty){}
        #endregion

        #region Operaciones de Negocio

        public override void GetDetail(int idContenedor, ContenedorInfo contenedor, bool checkStatus)
        {
            // The base call has to come first because it fills ItemInfo, which the next two lines
            // read. The (int) cast throws an InvalidCastException if the row holds DBNull for
            // IdProducto.
            base.GetDetail(idContenedor, contenedor, checkStatus);

            contenedor.Nombre = ItemInfo["Nombre"].ToString();
            contenedor.IdProducto = (int)ItemInfo["IdProducto"];

            // Passing the same connection and transaction makes the product lookup run on this
            // service's open connection instead of needing one of its own.
            var _serviceProductos = new ProductosService(SessionID, Connection, Transaction);
            contenedor.Producto = _serviceProductos.GetDetailFromCache(contenedor.IdProducto);
        }

        public override ContenedorInfo Update(ContenedorInfo contenedor)
        {
            // These parameters go onto SPUpdate before base.Update is called, so they must already
            // be in place when the base class takes over.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = contenedor.Nombre;
            SPUpdate.Parameters.Add("@IdProducto", DbType.Int32).Value = contenedor.IdProducto;            

            return base.Update(contenedor);
        }

        protected override bool ValidateInfo(ContenedorInfo contenedor)
        {
            return base.ValidateInfo(contenedor);
        }

        public override ContenedorInfo Create()
        {
            return new ContenedorInfo();
        }

        #endregion
    }
}
