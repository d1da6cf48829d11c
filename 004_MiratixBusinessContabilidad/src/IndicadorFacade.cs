/*
 * Hierarchy of Indicadores nodes with no fields beyond the base hierarchy node. IndicadorService
 * is built with the names Accounting and Indicadores. It creates child nodes by saving them
 * immediately under the given parent and company with a placeholder name. Its read and update
 * overrides simply defer to the base. IndicadorFacade only plugs this service into the generic
 * hierarchy facade.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    [Serializable]
    public class IndicadorInfo : HierarchyInfo<IndicadorInfo>
    {
    }

    public class IndicadorService : HierarchyService<IndicadorInfo>
    {
        /// <summary>
        /// Used by the facade; it chains to the full constructor with an empty session, no
        /// connection and no transaction.
        /// </summary>
        internal IndicadorService() : this(Guid.Empty)
        {
        }

        public IndicadorService(Guid sessionID) : this(sessionID, null)
        {
        }

        public IndicadorService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        public IndicadorService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Accounting", "Indicadores", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Crear entidad
        /// </summary>
        /// <returns></returns>
        public override IndicadorInfo Create()
        {
            return new IndicadorInfo();
        }

        /// <summary>
        /// crear el nodo
        /// </summary>
        /// <param name="idParent"></param>
        /// <param name="idCompany"></param>
        /// <returns></returns>
        public override IndicadorInfo Create(int idParent, int idCompany)
        {
            try
            {
                IndicadorInfo newnodo = new IndicadorInfo();
                newnodo.IdPadre = idParent;
                newnodo.Nombre = "Nuevo nodo";
                newnodo.IdCompany = idCompany;

                // Reuses this instance's session, connection and transaction, so the insert joins
                // any transaction already open.
                IndicadorService service = new IndicadorService(SessionID, Connection, Transaction);

                // The node is persisted before returning, and the caller gets the object Update
                // returns.
                newnodo = service.Update(newnodo);

                return newnodo;
            }
            catch (Exception ex)
            {
                // Any failure is wrapped with the original kept as inner exception.
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Indicador)", ex);
            }
            
        }

        /// <summary>
        /// Caragr los datos de la entidad
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="indicador"></param>
        /// <param name="checkStatus"></param>
        public override void GetDetail(int itemID, IndicadorInfo indicador, bool checkStatus)
        {
            // IndicadorInfo has no fields of its own, so nothing follows the base load.
            base.GetDetail(itemID, indicador, checkStatus);
        }

        /// <summary>
        /// Actualizar data
        /// </summary>
        /// <param name="indicador"></param>
        /// <returns></returns>
        public override IndicadorInfo Update(IndicadorInfo indicador)
        {
            // Adds no stored-procedure parameters before the base update, unlike FlujoService,
            // which adds @IdCuenta.
            return base.Update(indicador);
        }
    }

    public class IndicadorFacade : HierarchyFacade<IndicadorInfo, IndicadorService>
    {
        public IndicadorFacade() : base(new IndicadorService())
        {
        }
    }
}
