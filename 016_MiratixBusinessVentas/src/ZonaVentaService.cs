/*
 * Reads and writes sales zone rows in the Sales schema's ZonasVenta table through the base catalog
 * service, adding Nombre and IdCuenta columns. LoadList separately returns a table from the
 * fxZonasVentaCBO function for one IdEmpresa. It uses whatever connection and transaction the
 * constructor stored.
 */
using Miratix.Kernel.Business;
using Miratix.Ventas.Schema.Registro;
using System;
using System.Data;
using Miratix.Data;

namespace Miratix.Business.Ventas
{
    public class ZonaVentaService : CatalogService<ZonaVentaInfo>
    {
        public DataTable LoadList(int idEmpresa)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("Sales", "fxZonasVentaCBO", Connection, Transaction);
                function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                DataTable result = function.GetTable();
                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including from GetTable, is rethrown as a BusinessException that
                // keeps the original as its inner exception.
                throw new BusinessException("Error al cargar la lista de zonas de venta.", ex);
            }
        }

        /// <summary>
        /// The other constructors chain here and pass null for the connection or transaction they
        /// omit.
        /// </summary>
        public ZonaVentaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Sales", "ZonasVenta", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public ZonaVentaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public ZonaVentaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal ZonaVentaService()
            : this(Guid.Empty)
        {
        }

        public override void GetDetail(int idZonaVenta, ZonaVentaInfo zonaVenta, bool checkStatus)
        {
            base.GetDetail(idZonaVenta, zonaVenta, checkStatus);
            // Nombre goes through ToString, but IdCuenta is cast directly and must hold an Int32.
            zonaVenta.Nombre = ItemInfo["Nombre"].ToString();
            zonaVenta.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override ZonaVentaInfo Update(ZonaVentaInfo zonaVenta)
        {
            // The extra columns go onto SPUpdate so they are set when base.Update runs.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = zonaVenta.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = zonaVenta.IdCuenta; 
            return base.Update(zonaVenta);
        }

        protected override bool ValidateInfo(ZonaVentaInfo zonaVenta)
        {
            return base.ValidateInfo(zonaVenta);
        }

        public override ZonaVentaInfo Create()
        {
            return new ZonaVentaInfo();
        }
    }
}
