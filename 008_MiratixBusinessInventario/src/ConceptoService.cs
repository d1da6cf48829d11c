/*
 * Manages inventory concepts. The catalog overrides map the Conceptos columns onto ConceptoInfo
 * and send the same fields to SPUpdate. The other methods list concepts per company, either all or
 * through a user-specific function, resolve a concept from its tag via the cache, and grant,
 * revoke and list users' access to a concept. Each of those methods runs a function or stored
 * procedure on the connection and transaction given to the constructor and wraps failures in a
 * BusinessException that carries the original exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Implements the manager for catalog Conceptos
    /// </summary>
    public class ConceptoService : CatalogService<ConceptoInfo>
    {
        /// <summary>
        /// Obtiene lista de conceptos
        /// </summary>
        /// <param name="idEmpresa">Empresa del concepto</param>
        /// <param name="tipo">Tipo del concepto</param>
        public DataTable LoadList(int idEmpresa, string tipo)
        {
            // Stays null only when the call fails, in which case the method throws instead of
            // returning.
            DataTable table = null;
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxConceptosList", this.Connection, this.Transaction);
                function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                function.Parameters.Add("@Tipo", DbType.String).Value = tipo;
                table = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de conceptos.", ex);
            }
            return table;
        }

        /// <summary>
        /// Variant that calls fxConceptosListByUser and also passes the user id along with company
        /// and type.
        /// </summary>
        public DataTable LoadList(int idEmpresa, int idUsuario, string tipo)
        {
            DataTable table = null;
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxConceptosListByUser", this.Connection, this.Transaction);
                function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                function.Parameters.Add("@Tipo", DbType.String).Value = tipo;
                table = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de conceptos.", ex);
            }
            return table;
        }

        public ConceptoInfo GetDetailByTag(string tag)
        {
            ConceptoInfo concepto = null;
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxConceptoByTag", this.Connection, this.Transaction);
                function.Parameters.Add("@Tag", DbType.String).Value = tag;
                // The scalar is unboxed straight to int: if the function yields no value (null or
                // DBNull), the cast throws and the caller gets the BusinessException below. Only
                // an id greater than 0 leads to a cache lookup; 0 or a negative value returns
                // null.
                int idConcepto = (int)function.GetScalar();
                if(idConcepto > 0)
                {
                    concepto = this.GetDetailFromCache(idConcepto);
                }
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al obtener información del concepto: " + tag, ex);
            }
            return concepto;
        }
        /// <summary>
        /// Grants a user access to a concept by inserting a row through ConceptoUsuarioINS;
        /// RemoveUserAccess deletes such a row and LoadUserAccess lists the current holders.
        /// </summary>
        public void AddUserAccess(int idConcepto, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "ConceptoUsuarioINS", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdConcepto", DbType.Int32).Value = idConcepto;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar el usuario al Concepto.", ex);
            }
        }

        /// <summary>
        /// Revokes a user's access to a concept through ConceptoUsuarioDEL, on the same connection
        /// and transaction as the insert.
        /// </summary>
        public void RemoveUserAccess(int idConcepto, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "ConceptoUsuarioDEL", this.Connection, this.Transaction);
                sp.Parameters.Add("@IdConcepto", DbType.Int32).Value = idConcepto;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el usuario del Concepto.", ex);
            }
        }

        public List<UsuarioItem> LoadUserAccess(int idConcepto)
        {
            List<UsuarioItem> usuarios = null;
            try
            {
                // This read runs within the current transaction, so access rows added or removed in
                // an open transaction are seen.
                FunctionSQL function = new FunctionSQL("Inventory", "fxConceptoUsuarios", this.Connection, this.Transaction);
                function.Parameters.Add("@IdConcepto", DbType.Int32).Value = idConcepto;
                DataTable table = function.GetTable();
                usuarios = DataTableUtils.ToList<UsuarioItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener datos de acceso de usuarios a los Conceptos .", ex);
            }
            return usuarios;

        }


        /// <summary>
        /// Creates a new instance 
        /// </summary>        
        /// <param name="sessionID">Identifier of the session</param>        
        /// <param name="connection">DB Connection</param>
        /// <param name="transaction">Active transaction</param>
        public ConceptoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Inventory", "Conceptos", sessionID)
        {
            // Stores the connection and transaction used by every call of the instance; the base
            // constructor binds the catalog to schema Inventory and table Conceptos.
            this.Connection = connection;
            this.Transaction = transaction;
        }
        /// <summary>
        /// The shorter overloads chain down, supplying null for the transaction, and in the
        /// session-only form also for the connection.
        /// </summary>
        public ConceptoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public ConceptoService(Guid sessionID) : this(sessionID, null) { }
        internal ConceptoService() : this(Guid.Empty) { }

        #region CatalogService overrides

        /// <summary>
        /// Completes the current instance with type-specific information
        /// </summary>
        /// <param name="idConcepto">Identifier of the concept</param>
        /// <param name="concepto">Instance to be completed</param>
        /// <param name="checkStatus">True for checking the status of the information</param> 
        public override void GetDetail(int idConcepto, ConceptoInfo concepto, bool checkStatus)
        {
            // The base call runs first, and fields are then read from this.ItemInfo. The string
            // fields use ToString, which turns DBNull into an empty string, while the (bool) and
            // (int) casts throw if a column holds DBNull.
            base.GetDetail(idConcepto, concepto, checkStatus);
            concepto.Nombre = this.ItemInfo["Nombre"].ToString();
            concepto.Tipo = this.ItemInfo["Tipo"].ToString();
            concepto.Automatico = (bool)this.ItemInfo["Automatico"];
            concepto.Tag = this.ItemInfo["Tag"].ToString();
            concepto.DiasVigencia = (int)this.ItemInfo["DiasVigencia"];
            concepto.DiasCancelacion = (int)this.ItemInfo["DiasCancelacion"];
            concepto.ReqApartado = (bool)this.ItemInfo["ReqApartado"];
            concepto.ReqTransporte = (bool)this.ItemInfo["ReqTransporte"];
            concepto.IdCuenta = (int)this.ItemInfo["IdCuenta"];
            concepto.ConsumirReserva = (bool)this.ItemInfo["ConsumirReserva"];
        }

        /// <summary>
        /// Updates the information of a concept
        /// </summary>        
        /// <param name="concepto">Instance with info to update</param>
        public override ConceptoInfo Update(ConceptoInfo concepto)
        {
            // Adds the concept fields to SPUpdate before base.Update runs; these are the same
            // fields GetDetail reads back.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = concepto.Nombre;
            SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = concepto.Tipo;
            SPUpdate.Parameters.Add("@Automatico", DbType.Boolean).Value = concepto.Automatico;
            SPUpdate.Parameters.Add("@Tag", DbType.String).Value = concepto.Tag;
            SPUpdate.Parameters.Add("@DiasVigencia", DbType.Int32).Value = concepto.DiasVigencia;
            SPUpdate.Parameters.Add("@DiasCancelacion", DbType.Int32).Value = concepto.DiasCancelacion;
            SPUpdate.Parameters.Add("@ReqApartado", DbType.Boolean).Value = concepto.ReqApartado;
            SPUpdate.Parameters.Add("@ReqTransporte", DbType.Boolean).Value = concepto.ReqTransporte;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = concepto.IdCuenta;
            SPUpdate.Parameters.Add("@ConsumirReserva", DbType.Boolean).Value = concepto.ConsumirReserva;

            return base.Update(concepto);
        }
        /// <summary>
        /// Validates the information of an especific instance 
        /// </summary>        
        /// <param name="concepto">Instance to be validated</param>
        protected override bool ValidateInfo(ConceptoInfo concepto)
        {
            // No concept-specific rule is checked; validation is left entirely to the base class.
            return base.ValidateInfo(concepto);
        }
        /// <summary>
        /// Creates an instance of ConceptoInfo 
        /// </summary>
        public override ConceptoInfo Create()
        {
            return new ConceptoInfo();
        }
        #endregion CatalogService overrides
    }
}
