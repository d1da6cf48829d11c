/*
 * Loads and saves Centros catalog records on top of CatalogService, under the Distribution and
 * Centros names. The constructor overloads reduce to a session ID plus an optional connection and
 * transaction, which are shared with the base for every call.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Business.RH;

namespace Miratix.Business.Distribucion
{
    public class CentrosService : CatalogService<CentrosInfo>
    {
        public CentrosService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) 
            : 
            base("Distribution","Centros", sessionID) 
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public CentrosService(Guid sessionID, IDbConnection connection)
            : 
            this(sessionID, connection, null) 
        {
        }

        public CentrosService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal CentrosService() : this(Guid.Empty) { }

        /// <summary>
        /// The base call must run first, because the fields below are read from this.ItemInfo
        /// afterwards. The (int) casts need Int32 column values. Convert.ToSingle accepts any
        /// numeric type but throws InvalidCastException on DBNull.
        /// </summary>
        public override void GetDetail(int idCentros, CentrosInfo centros, bool checkStatus)
        {
            base.GetDetail(idCentros, centros, checkStatus);
            centros.Nombre = this.ItemInfo["Nombre"].ToString();
            centros.IdAreaInventario = (int)this.ItemInfo["IdAreaInventario"];
            centros.IdAlmacenProducto = (int)this.ItemInfo["IdAlmacenProducto"];
            centros.IdAlmacenTarimas = (int)this.ItemInfo["IdAlmacenTarimas"];
            centros.Latitud = Convert.ToSingle(this.ItemInfo["Latitud"]);
            centros.Longigud = Convert.ToSingle(this.ItemInfo["Longigud"]);
            centros.IdCuenta = (int)this.ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// Parameters are added to SPUpdate before base.Update runs. The float Latitud and Longigud
        /// are sent as DbType.Decimal, so the stored precision follows the float value, for example
        /// 19.4326f rather than an exact decimal.
        /// </summary>
        public override CentrosInfo Update(CentrosInfo centros)
        {
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = centros.Nombre;
            this.SPUpdate.Parameters.Add("@IdAreaInventario", DbType.Int32).Value = centros.IdAreaInventario;
            this.SPUpdate.Parameters.Add("@IdAlmacenProducto", DbType.Int32).Value = centros.IdAlmacenProducto;
            this.SPUpdate.Parameters.Add("@IdAlmacenTarimas", DbType.Int32).Value = centros.IdAlmacenTarimas;
            this.SPUpdate.Parameters.Add("@Latitud", DbType.Decimal).Value = centros.Latitud;
            this.SPUpdate.Parameters.Add("@Longigud", DbType.Decimal).Value = centros.Longigud;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = centros.IdCuenta;
            return base.Update(centros);
        }

        protected override Boolean ValidateInfo(CentrosInfo centros)
        {
            return base.ValidateInfo(centros);
        }

        public override CentrosInfo Create()
        {
            return new CentrosInfo();
        }
    }
}
