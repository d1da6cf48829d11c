/*
 * Hierarchy of Flujo nodes, each adding an accounting account id to the base hierarchy node.
 * FlujoService is built with the names Accounting and Flujo. It adds IdCuenta on read after the
 * base load, and on write as an extra stored-procedure parameter before the base update. Creating
 * a child node saves it immediately under the given parent and company with a placeholder name.
 * FlujoFacade only wires the service into the generic hierarchy facade.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    [Serializable]
    public class FlujoInfo : HierarchyInfo<FlujoInfo>
    {
        public int IdCuenta { get; set; }
    }

    public class FlujoService : HierarchyService<FlujoInfo>
    {
        /// <summary>
        /// Used by the facade; it chains to the full constructor with an empty session, no
        /// connection and no transaction.
        /// </summary>
        internal FlujoService() : this(Guid.Empty)
        {
        }

        public FlujoService(Guid sessionID) : this(sessionID, null)
        {
        }

        public FlujoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        public FlujoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Accounting", "Flujo", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Crear entidad
        /// </summary>
        /// <returns></returns>
        public override FlujoInfo Create()
        {
            return new FlujoInfo();
        }

        /// <summary>
        /// crear el nodo nuevo de tipo carpeta o comprobante
        /// </summary>
        /// <param name="idParent"></param>
        /// <param name="idCompany"></param>
        /// <returns></returns>
        public override FlujoInfo Create(int idParent, int idCompany)
        {
            try
            {
                FlujoInfo newnodo = new FlujoInfo();
                newnodo.IdPadre = idParent;
                newnodo.Nombre = "Nuevo nodo";
                newnodo.IdCompany = idCompany;

                // The new service reuses this instance's session, connection and transaction, so
                // the insert joins any transaction the caller already runs.
                FlujoService service = new FlujoService(SessionID, Connection, Transaction);

                // The node is persisted before returning, and the caller receives the object
                // Update returns, not the one built above.
                newnodo = service.Update(newnodo);

                return newnodo;
            }
            catch (Exception ex)
            {
                // Any failure, including one from Update, is wrapped with the original as inner
                // exception.
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Flujo)", ex);
            }

        }

        /// <summary>
        /// Caragr los datos de la entidad
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="flujo"></param>
        /// <param name="checkStatus"></param>
        public override void GetDetail(int itemID, FlujoInfo flujo, bool checkStatus)
        {
            base.GetDetail(itemID, flujo, checkStatus);

            // Must follow base.GetDetail, which loads ItemInfo; the cast needs a non-null integer
            // in IdCuenta.
            flujo.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// Actualizar data
        /// </summary>
        /// <param name="flujo"></param>
        /// <returns></returns>
        public override FlujoInfo Update(FlujoInfo flujo)
        {
            // Added before base.Update executes the procedure, so @IdCuenta travels with the base
            // parameters.
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = flujo.IdCuenta;

            return base.Update(flujo);
        }
    }

    public class FlujoFacade : HierarchyFacade<FlujoInfo, FlujoService>
    {
        public FlujoFacade() : base(new FlujoService())
        {
        }
    }
}
