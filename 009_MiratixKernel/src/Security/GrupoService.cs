/*
 * Manages user groups: the group record itself, which users belong to it, and which processes and
 * policies the group may use. Membership and access changes call insert or delete stored
 * procedures, one pair of ids at a time. Reads call SQL table functions and map the rows to item
 * objects. LoadProcesos builds an access tree in which each process carries its policies, and
 * SaveProcesos walks that same tree back, writing only entries marked MODIFIED. All calls use the
 * service's Connection and Transaction, and every failure comes back as a BusinessException
 * wrapping the original error.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Kernel.Security
{
    public class GrupoService : CatalogService<GrupoInfo>
    {
        /// <summary>
        /// Adds one user to one group through UsuarioGrupoINS; no audit values are sent.
        /// </summary>
        public void AddUser(int idGrupo, int idUsuario)
        {
            try
            {
                Data.StoredProcedure spExecute = new Data.StoredProcedure("dbo", "UsuarioGrupoINS", this.Connection, this.Transaction);
                spExecute.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                spExecute.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spExecute.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar.", ex);
            }
        }
        /// <summary>
        /// Removes one user from one group through UsuarioGrupoDEL.
        /// </summary>
        public void RemoveUser(int idGrupo, int idUsuario)
        {
            try
            {
                Data.StoredProcedure spExecute = new Data.StoredProcedure("dbo", "UsuarioGrupoDEL", this.Connection, this.Transaction);
                spExecute.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                spExecute.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                spExecute.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar.", ex);
            }
        }
        /// <summary>
        /// Returns the group's members mapped to UsuarioItem; the error message carries the group
        /// id so a failure can be traced to that group.
        /// </summary>
        public List<UsuarioItem> LoadUsers(int idGrupo)
        {
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxGrupoUsuarios", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                DataTable table = fn.GetTable();
                return Common.DataTableUtils.ToList<UsuarioItem>(table);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de usuarios del grupo: " + idGrupo.ToString(), ex);
            }
        }
        /// <summary>
        /// Runs two queries: first the group's processes, then all of its policies in a single
        /// call. Each process then gets the policies whose IdProceso equals its ID. Example:
        /// processes 3 and 5 with policies for processes 3, 3 and 7 leave process 3 with two
        /// policies, process 5 with an empty list, and the policy for 7 attached to no process.
        /// </summary>
        public List<ProcesoAcceso> LoadProcesos(int idGrupo)
        {
            List<ProcesoAcceso> accesos = null;
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxGrupoProcesos", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                DataTable table = fn.GetTable();
                accesos = Common.DataTableUtils.ToList<ProcesoAcceso>(table);
                List<PolicyAccess> Politicas = LoadPoliticas(idGrupo);
                accesos.ForEach(proc =>
                {
                    proc.Politicas = Politicas.FindAll(pol => pol.IdProceso == proc.ID);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los procesos del grupo.", ex);
            }
            return accesos;
        }
        /// <summary>
        /// Writes back the tree returned by LoadProcesos. A process marked MODIFIED is granted when
        /// Selected and revoked otherwise. Its policies are checked on their own State, so policy
        /// changes are saved even when the process itself is unchanged. Unmarked entries cause no
        /// call. The first failing call stops the loop, and calls already made are not undone by
        /// this method. Politicas must be non-null on every process passed in.
        /// </summary>
        public void SaveProcesos(int idGrupo, List<ProcesoAcceso> procesos)
        {
            try
            {
                procesos.ForEach(proc =>
                {
                    if (proc.State == "MODIFIED")
                    {
                        if (proc.Selected)
                            AddProceso(idGrupo, proc.ID);
                        else
                            RemoveProceso(idGrupo, proc.ID);
                    }
                    proc.Politicas.FindAll(pol => pol.State == "MODIFIED").ForEach(pol =>
                    {
                        if (pol.Selected)
                            AddPolitica(idGrupo, pol.ID);
                        else
                            RemovePolitica(idGrupo, pol.ID);
                    });
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los accesos del grupo.", ex);
            }
        }
        /// <summary>
        /// Grants the process and records the workstation and user identity from the current
        /// Session, so Session and its User must be available here.
        /// </summary>
        private void AddProceso(int idGrupo, int idProceso)
        {
            try
            {
                Data.StoredProcedure spExecute = new Data.StoredProcedure("dbo", "GrupoProcesoINS", this.Connection, this.Transaction);
                spExecute.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                spExecute.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                spExecute.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
                spExecute.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                spExecute.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al agregar el proceso al grupo.", ex);
            }
        }
        /// <summary>
        /// Revokes the process; unlike the grant, no audit values are passed.
        /// </summary>
        private void RemoveProceso(int idGrupo, int idProceso)
        {
            try
            {
                Data.StoredProcedure spExecute = new Data.StoredProcedure("dbo", "GrupoProcesoDEL", this.Connection, this.Transaction);
                spExecute.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                spExecute.Parameters.Add("@IdProceso", DbType.Int32).Value = idProceso;
                spExecute.Execute();
            }
            catch (Exception ex) { throw new BusinessException("Error al remover el proceso del grupo", ex); }
        }
        private List<PolicyAccess> LoadPoliticas(int idGrupo)
        {
            List<PolicyAccess> politicas = null;
            try
            {
                Data.FunctionSQL fn = new Data.FunctionSQL("dbo", "fxGrupoPoliticas", this.Connection, this.Transaction);
                fn.Parameters.Add("@Id", DbType.Int32).Value = idGrupo;
                DataTable table = fn.GetTable();
                politicas = Common.DataTableUtils.ToList<PolicyAccess>(table);
            }
            catch (Exception ex) { throw new BusinessException("Error al cargar las políticas del grupo", ex); }
            return politicas;
        }
        /// <summary>
        /// Assigns a policy, sending the same Session audit values as AddProceso.
        /// </summary>
        private void AddPolitica(int idGrupo, int idPolitica)
        {
            try
            {
                Data.StoredProcedure spExecute = new Data.StoredProcedure("dbo", "GrupoPoliticaINS", this.Connection, this.Transaction);
                spExecute.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                spExecute.Parameters.Add("@IdPolitica", DbType.Int32).Value = idPolitica;
                spExecute.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                spExecute.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
                spExecute.Execute();
            }
            catch (Exception ex) { throw new BusinessException("Error al asignar la política.", ex); }
        }
        /// <summary>
        /// Removes a policy assignment, sending no audit values.
        /// </summary>
        private void RemovePolitica(int idGrupo, int idPolitica)
        {
            try
            {
                Data.StoredProcedure spExecute = new Data.StoredProcedure("dbo", "GrupoPoliticaDEL", this.Connection, this.Transaction);
                spExecute.Parameters.Add("@IdGrupo", DbType.Int32).Value = idGrupo;
                spExecute.Parameters.Add("@IdPolitica", DbType.Int32).Value = idPolitica;
                spExecute.Execute();
            }
            catch (Exception ex) { throw new BusinessException("Error al quitar la política del grupo.", ex); }
        }

        /// <summary>
        /// Constructor chain ending with the base bound to dbo.Grupos; connection and transaction
        /// may stay null.
        /// </summary>
        internal GrupoService() : this(Guid.Empty) { }
        public GrupoService(Guid sessionID) : this(sessionID, null) { }
        public GrupoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public GrupoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "Grupos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public override void GetDetail(int idGrupo, GrupoInfo grupo, bool checkStatus)
        {
            // The base call loads the row first; only Nombre is copied on top of it.
            base.GetDetail(idGrupo, grupo, checkStatus);
            grupo.Nombre = base.ItemInfo["Nombre"].ToString();
        }
        public override GrupoInfo Update(GrupoInfo grupo)
        {
            // Nombre is the only group-specific parameter, added before the generic update runs.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = grupo.Nombre;
            GrupoInfo result = base.Update(grupo);
            return result;
        }
        protected override bool ValidateInfo(GrupoInfo info)
        {
            // Nombre is trimmed before the check, so a name made only of spaces is rejected too.
            if (info.Nombre.Trim() == string.Empty)
                throw new BusinessException("El nombre del grupo es un campo requerido.");
            return base.ValidateInfo(info);
        }
        public override GrupoInfo Create()
        {
            return new GrupoInfo();
        }
    }
}
