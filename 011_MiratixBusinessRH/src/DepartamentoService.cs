/*
 * Reads and writes departments and per-user department access through RH database functions and
 * stored procedures, on whatever connection and transaction the caller supplied at construction.
 * Read methods map result tables onto typed lists, and LoadAccesos fills each access's department
 * from the inherited cache. AccesosUpdate replaces a user's whole access set by deleting then
 * reinserting, so it relies on the caller's transaction to be atomic. GetDetail and Update extend
 * the inherited hierarchy persistence with the IdCuenta column. The query and access methods
 * rethrow failures as a BusinessException wrapping the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.RH
{
    public class DepartamentoService : HierarchyService<DepartamentoInfo>
    {

        public DataTable LoadList(int idSucursal)
        {
            try
            {
                // The function runs on this service's connection and transaction, so it joins the
                // caller's transaction when one was passed.
                FunctionSQL spl = new FunctionSQL("RH", "fxDepartamentosCBO", Connection, Transaction);

                /*Parameters*/
                spl.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

                DataTable dataTable = spl.GetTable();

                return dataTable;

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de Sucursales.", ex);              
            }
        }

        public List<DepartamentoAcceso> LoadAccesos(int idUsuario)
        {
            List<DepartamentoAcceso> departamentoAccesos = new List<DepartamentoAcceso>();

            try
            {
                FunctionSQL spl = new FunctionSQL("RH", "fxDepartamentosAccesosLST", Connection, Transaction);

                /*Parameters*/
                spl.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;

                DataTable dataTable = spl.GetTable();

                // Columns map onto DepartamentoAcceso by DataTableUtils.ToList; each row's
                // Departamento is then looked up in the cache by IdDepartamento, one lookup per
                // row.
                departamentoAccesos = DataTableUtils.ToList<DepartamentoAcceso>(dataTable);

                departamentoAccesos.ForEach(i => {
                    i.Departamento = GetDetailFromCache(i.IdDepartamento);
                });

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de Departamentos.", ex);
            }

            return departamentoAccesos;
        }

        public void AccesosUpdate(int idUsuario, List<DepartamentoAcceso> departamentosAccesos)
        {
            try
            {  
                // Removes every existing access row of the user first, so the inserts below form
                // the complete new set rather than additions to it.
                StoredProcedure spl = new StoredProcedure("RH", "DepartamentosAccesosDEL", Connection, Transaction);

                /*Parameters*/
                spl.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;

                spl.Execute();

                // Entries whose State is "DELETED" are skipped and all others, unchanged ones
                // included, are reinserted; for example three entries with one DELETED give one
                // delete call and two inserts.
                departamentosAccesos.FindAll(acceso => acceso.State != "DELETED").ForEach(i =>
                {
                    StoredProcedure spl2 = new StoredProcedure("RH", "DepartamentosAccesosINS", Connection, Transaction);

                    /*Parameters*/
                    spl2.Parameters.Add("@IdDepartamento", DbType.Int32).Value = i.IdDepartamento;
                    spl2.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                    // Records the session user as the one making the change, which can differ from
                    // idUsuario, whose accesses are being edited.
                    spl2.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;

                    spl2.Execute();
                });

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar acceso a departamentos.", ex);
            }
        }

        public List<DepartamentoItem> SearchKeyWordWithAccess(int idBranch, string keyword)
        {
            List<DepartamentoItem> c = null;

            try
            {
                FunctionSQL fnc = new FunctionSQL("RH", "fxDepartamentosSearchWithAccess", Connection, Transaction);
                /*Parameters*/
                fnc.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                fnc.Parameters.Add("@Keyword", DbType.String).Value = keyword;
                // The session user's identity is passed alongside the search terms; it is not a
                // parameter of this method.
                fnc.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;

                DataTable dt = new DataTable();

                fnc.Fill(dt);

                c = DataTableUtils.ToList<DepartamentoItem>(dt);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar el departamento.", ex);
            }

            return c;
        }

        public List<DepartamentoInfo> NodesWithAccess(int idBranch)
        {
            List<DepartamentoInfo> retList = new List<DepartamentoInfo>();

            try
            {

                // Builds the node list from the session user's own access rows, taking each row's
                // cached Departamento in the order returned.
                List<DepartamentoAcceso> nodos = LoadAccesos(this.Session.User.Identity);
                nodos.ForEach(i =>
                {
                    retList.Add(i.Departamento);
                }
                );

            }
            catch (System.Exception ex)
            {
                throw new BusinessException("Error al buscar buscar nodos con acceso.", ex);
            }

            return retList;
        }

        #region Constructors
        /// <summary>
        /// Internal default with an empty session ID and no connection, used by the facade's
        /// constructor.
        /// </summary>
        internal DepartamentoService()
            : this(System.Guid.Empty)
        { }

        public DepartamentoService(System.Guid sessionID)
            : this(sessionID, null)
        { }

        public DepartamentoService(System.Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }


        /// <summary>
        /// Every other constructor chains here; the base receives "RH" and "Departamentos", and
        /// connection and transaction may be null.
        /// </summary>
        public DepartamentoService(System.Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("RH", "Departamentos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        #endregion

        public override DepartamentoInfo Create()
        {
            return new DepartamentoInfo();
        }

        public override DepartamentoInfo Create(int idParent, int idCompany)
        {
            try
            {
                DepartamentoInfo info = new DepartamentoInfo();
                info.IdPadre = idParent;
                // New nodes start with this fixed name under the given parent and company.
                info.Nombre = "Nuevo nodo";
                info.IdCompany = idCompany;
                // A second service on the same connection and transaction saves the node, so the
                // insert joins any open transaction; the caller gets the object that Update
                // returns.
                DepartamentoService cs = new DepartamentoService(SessionID, this.Connection, this.Transaction);
                info = cs.Update(info);
                return info;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Departamento)", ex);
            }
        }

        public override void GetDetail(int itemID, DepartamentoInfo departamento, bool checkStatus)
        {
            // The base call loads the row into ItemInfo first, and the cast requires the IdCuenta
            // column to hold an Int32 value.
            base.GetDetail(itemID, departamento, checkStatus);

            departamento.IdCuenta = (int)this.ItemInfo["IdCuenta"];
        }

        public override DepartamentoInfo Update(DepartamentoInfo departamento)
        {
            // IdCuenta must be added to the inherited SPUpdate command before the base Update
            // executes it, so these two lines cannot be swapped.
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = departamento.IdCuenta;
            return base.Update(departamento);
        }

    }
}
