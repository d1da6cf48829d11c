/*
 * Payment-type catalog service for the Distribution schema's TiposPagos table, extending the
 * generic catalog base with Nombre, Descripcion, Afectacion, Valor and IdProducto.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Security = Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion {
    public class TipoPagoService : CatalogService<TipoPagoInfo> {

        public TipoPagoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Distribution", "TiposPagos", sessionID) {
            Connection = connection;
            Transaction = transaction;
        }

        public TipoPagoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public TipoPagoService(Guid sessionID) : this(sessionID, null) { }

        internal TipoPagoService() : this(Guid.Empty) { }

        /// <summary>
        /// The string columns turn DBNull into empty strings. The decimal cast for Valor and the
        /// int cast for IdProducto are unboxing casts, though, so either throws
        /// InvalidCastException if its column is DBNull or comes back as any other numeric type.
        /// </summary>
        public override void GetDetail(int idTipoPago, TipoPagoInfo tipoPago, bool checkStatus) {
             base.GetDetail(idTipoPago, tipoPago, checkStatus);
			tipoPago.Nombre = ItemInfo["Nombre"].ToString();
			tipoPago.Descripcion = ItemInfo["Descripcion"].ToString();
			tipoPago.Afectacion = ItemInfo["Afectacion"].ToString();
			tipoPago.Valor = (decimal)ItemInfo["Valor"];
			tipoPago.IdProducto = (int)ItemInfo["IdProducto"];

		}

        /// <summary>
        /// All five values are attached to SPUpdate before base.Update runs it. Valor goes as
        /// Decimal and IdProducto as Int32, the same types GetDetail unboxes.
        /// </summary>
        public override TipoPagoInfo Update(TipoPagoInfo tipoPago) {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoPago.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = tipoPago.Descripcion;
            SPUpdate.Parameters.Add("@Afectacion", DbType.String).Value = tipoPago.Afectacion;
            SPUpdate.Parameters.Add("@Valor", DbType.Decimal).Value = tipoPago.Valor;
            SPUpdate.Parameters.Add("@IdProducto", DbType.Int32).Value = tipoPago.IdProducto;
            return base.Update(tipoPago);
        }

        protected override bool ValidateInfo(TipoPagoInfo tipoPago) {
            return base.ValidateInfo(tipoPago);
		}

		public override TipoPagoInfo Create() {
			return new TipoPagoInfo();
		}
	}
}
