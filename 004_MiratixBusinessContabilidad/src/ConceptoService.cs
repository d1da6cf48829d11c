/*
 * Loads and saves concept-hierarchy nodes in the "Conceptos" hierarchy of the "Accounting" area,
 * adding Afectador and Operador to the base hierarchy behavior. Operador is read on load, while
 * this Update binds only Afectador to SPUpdate.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class ConceptoService : HierarchyService<ConceptoInfo> 
    {
        #region Constructors

        internal ConceptoService() : this(Guid.Empty) { }

        public ConceptoService(Guid sessionID) : this(sessionID, null) { }

        public ConceptoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public ConceptoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Accounting", "Conceptos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        #endregion

        public override ConceptoInfo Create()
        {
            return new ConceptoInfo();
        }

        /// <summary>
        /// Builds a child node named "Nuevo nodo" under idParent for idCompany and persists it at
        /// once through a second ConceptoService sharing this session, connection and transaction,
        /// returning what Update returns; any failure is rethrown as a BusinessException with the
        /// original as inner exception.
        /// </summary>
        public override ConceptoInfo Create(int idParent, int idCompany)
        {
            try
            {
                ConceptoInfo concepto = new ConceptoInfo();
                concepto.IdPadre = idParent;
                concepto.Nombre = "Nuevo nodo";
                concepto.IdCompany = idCompany;
                
                ConceptoService conceptoService = new ConceptoService(SessionID, this.Connection, this.Transaction);
                concepto = conceptoService.Update(concepto);

                return concepto;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Concepto)", ex);
            }
        }

        public override void GetDetail(int itemID, ConceptoInfo concepto, bool checkStatus)
        {
            base.GetDetail(itemID, concepto, checkStatus);
            concepto.Afectador = ItemInfo["Afectador"].ToString();
            // Operador goes into the internal field because the public property has no setter.
            concepto._Operador = ItemInfo["Operador"].ToString();
        }

        public override ConceptoInfo Update(ConceptoInfo concepto)
        {

            SPUpdate.Parameters.Add("@Afectador", DbType.String).Value = concepto.Afectador;

            return base.Update(concepto);
        }

    }
}
