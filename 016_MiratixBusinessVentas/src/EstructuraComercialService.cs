/*
 * Hierarchy service for the commercial structure tree. It adds an account ID, IdCuenta, to the
 * base node fields, reading it in GetDetail and sending it in Update. New child nodes are created
 * and saved in one call.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Ventas
{
    public class EstructuraComercialService:HierarchyService<EstructuraComercialInfo>
    {
        internal EstructuraComercialService() : this(Guid.Empty) { }
        public EstructuraComercialService(Guid sessionID) : this(sessionID, null) { }
        public EstructuraComercialService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public EstructuraComercialService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Sales", "EstCom", sessionID)
        { Connection = connection; Transaction = transaction; }

        public override EstructuraComercialInfo Create()
        {
            return new EstructuraComercialInfo();
        }

        /// <summary>
        /// Builds a child node named "Nuevo nodo" under idParent and saves it right away through a
        /// fresh service on the same connection and transaction, then returns the saved node. Any
        /// failure is wrapped in a BusinessException.
        /// </summary>
        public override EstructuraComercialInfo Create(int idParent, int idCompany)
        {
            try
            {
                EstructuraComercialInfo estructuraComercialInfo = new EstructuraComercialInfo();

                estructuraComercialInfo.IdPadre = idParent;
                estructuraComercialInfo.Nombre = "Nuevo nodo";
                estructuraComercialInfo.IdCompany = idCompany;

                EstructuraComercialService svrEstructuraComercial = new EstructuraComercialService(SessionID, this.Connection, this.Transaction);
                estructuraComercialInfo = svrEstructuraComercial.Update(estructuraComercialInfo);
                return estructuraComercialInfo;
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (EstructuraComercial)", exception);
            }
        }

        public override void GetDetail(int itemID, EstructuraComercialInfo estructuraComercial, bool checkStatus)
        {
            // The base loader fills ItemInfo first; IdCuenta is then cast directly, so a DBNull
            // value throws.
            base.GetDetail(itemID, estructuraComercial, checkStatus);
            estructuraComercial.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override EstructuraComercialInfo Update(EstructuraComercialInfo estructuraComercial)
        {
            // IdCuenta is added to SPUpdate before base.Update is called.
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = estructuraComercial.IdCuenta;

            return base.Update(estructuraComercial);
        }
    }
}
