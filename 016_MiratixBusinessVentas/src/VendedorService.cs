/*
 * Reads and saves salespeople through CatalogService. Each salesperson points to an employee by
 * IdEmpleado. GetDetail also loads that employee through EmpleadoService on the same connection
 * and transaction, while Update and Create(json) deal only with the two ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Manejo de la entidad Vendedor (Sales.Vendedores): un empleado de RH que vende
    /// </summary>
    public class VendedorService : CatalogService<VendedorInfo>
    {
        #region Constructors
        public VendedorService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Sales", "Vendedores", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public VendedorService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public VendedorService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal VendedorService()
            : this(Guid.Empty)
        {
        }
        #endregion

        public override void GetDetail(int itemID, VendedorInfo vendedor, bool checkStatus)
        {
            // The base call comes first. Both ids must be stored as boxed ints for the casts below
            // to succeed.
            base.GetDetail(itemID, vendedor, checkStatus);
            vendedor.IdEmpleado = (int)ItemInfo["IdEmpleado"];
            vendedor.IdCuenta = (int)ItemInfo["IdCuenta"];
            // The employee is loaded only when IdEmpleado is positive, so 0 leaves Empleado
            // untouched. The lookup goes through GetDetailFromCache with this service's session,
            // connection and transaction.
            if (vendedor.IdEmpleado > 0)
                vendedor.Empleado = new Miratix.Business.RH.EmpleadoService(SessionID, Connection, Transaction).GetDetailFromCache(vendedor.IdEmpleado);
        }

        public override VendedorInfo Update(VendedorInfo vendedor)
        {
            // Only the two ids are sent. Empleado is only loaded and never written back.
            SPUpdate.Parameters.Add("@IdEmpleado", DbType.Int32).Value = vendedor.IdEmpleado;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = vendedor.IdCuenta;
            return base.Update(vendedor);
        }

        public override VendedorInfo Create()
        {
            return new VendedorInfo();
        }

        public override VendedorInfo Create(string json)
        {
            VendedorInfo info = base.Create(json);
            JObject jObject = JObject.Parse(json);
            // Missing or null keys give 0, so {"IdEmpleado":12} yields IdEmpleado 12 and IdCuenta
            // 0.
            info.IdEmpleado = (int?)jObject["IdEmpleado"] ?? 0;
            info.IdCuenta = (int?)jObject["IdCuenta"] ?? 0;
            return info;
        }
    }
}
