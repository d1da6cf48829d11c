/*
 * Maintains the Credit note-type catalog and its links to note concepts. LoadList and
 * LoadConceptosList return combo tables filtered by the session user and a branch, the second also
 * by note type, while GetNotasTiposConceptos reads the stored links for one note type. GetDetail
 * fills the name and collection type from the base row, loads the linked concepts and takes the
 * collection type from CobroTipoService's cache. Update saves the base row first and then rewrites
 * the links with the identity it returns, all on the service's shared connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Credito
{
    public class NotaTipoService : CatalogService<NotaTipoInfo>
    {

        public DataTable LoadList(int idSucursal)
        {
            // Pre-created so a table object exists from the start; the try either replaces it with
            // the function's result or throws.
            DataTable table = new DataTable();
            try
            {
                // Built with the connection only, without the service's transaction, unlike
                // GetNotasTiposConceptos below.
                FunctionSQL fn = new FunctionSQL("Credit", "fxNotasTiposCBO", this.Connection);
                fn.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
                fn.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                table = fn.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de Tipo de Notas.", ex);
            }
            return table;
        }


        public DataTable LoadConceptosList(int idSucursal, int idNotaTipo)
        {
            DataTable table = new DataTable();
            try
            {
                // Same pattern as LoadList, with the note type added so the function can narrow
                // the concepts to it.
                FunctionSQL fn = new FunctionSQL("Credit", "fxNotasConceptosCBO", this.Connection);
                fn.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
                fn.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                fn.Parameters.Add("@IdNotaTipo", DbType.Int32).Value = idNotaTipo;
                table = fn.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de Conceptos.", ex);
            }
            return table;
        }


        public List<NotaTipoConcepto> GetNotasTiposConceptos(int idNotaTipo)
        {
            List<NotaTipoConcepto> info = null;
            try
            {
                FunctionSQL fn = new FunctionSQL("Credit", "fxNotasTiposConceptosSEL", this.Connection, this.Transaction);
                fn.Parameters.Add("@IdNotaTipo", DbType.Int32).Value = idNotaTipo;

                DataTable table = new DataTable();

                // Fill loads the rows into the table, which DataTableUtils.ToList then maps to
                // NotaTipoConcepto objects.
                fn.Fill(table);

                info = DataTableUtils.ToList<NotaTipoConcepto>(table);
            }
            catch (Exception ex)
            {

                throw new BusinessException("Error al cargar relacion con conceptos.", ex);
            }
            return info;
        }

        /// <summary>
        /// Replaces the links wholesale: one delete for the note type, then one insert per list
        /// item. An empty list just clears the links, and duplicate items are inserted as given. If
        /// an insert fails after the delete, the removed links come back only if the caller rolls
        /// back a transaction passed to this service.
        /// </summary>
        public void NotasTiposConceptosUpdate(Int32 idNotaTipo, List<NotaTipoConcepto> NotasTiposConceptos)
        {
            try
            {
                DataTable dt = new DataTable();
                dt = DataTableUtils.FromList<NotaTipoConcepto>(NotasTiposConceptos);

                // Deleting first ensures links dropped from the list do not survive the update.
                StoredProcedure spd = new StoredProcedure("Credit", "NotasTiposConceptosDEL", this.Connection, this.Transaction);

                spd.Parameters.Add("@IdNotaTipo", DbType.Int32).Value = idNotaTipo;

                spd.Execute();

                foreach (NotaTipoConcepto notaTipoConcepto in NotasTiposConceptos)
                {
                    // A new command per item, each on the same connection and transaction as the
                    // delete.
                    StoredProcedure sp = new StoredProcedure("Credit", "NotasTiposConceptosINS", this.Connection, this.Transaction);
                    sp.Parameters.Add("@IdNotaTipo", DbType.Int32).Value = idNotaTipo;
                    sp.Parameters.Add("@IdNotaConcepto", DbType.Int32).Value = notaTipoConcepto.IdNotaConcepto;
                    sp.Execute();
                }
            }
            catch (Exception ex)
            {

                // The wrapped message does not say which step failed; the inner exception does.
                throw new BusinessException("Error al guardar las relaciones con conceptos.", ex);
            }
        }

        #region Constructors

        public NotaTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "NotasTipos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public NotaTipoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public NotaTipoService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        internal NotaTipoService()
            : this(Guid.Empty)
        {
        }

        #endregion

        public override void GetDetail(int idNotaTipo, NotaTipoInfo notaTipo, bool checkStatus)
        {
            base.GetDetail(idNotaTipo, notaTipo, checkStatus);

            notaTipo.Nombre = ItemInfo["Nombre"].ToString();
            notaTipo.IdCobroTipo = (Int32)ItemInfo["IdCobroTipo"];
            // Concepts come from a separate query by the same ID, after the base row has been
            // read.
            notaTipo.NotaTipoConceptos = GetNotasTiposConceptos(idNotaTipo);

            CobroTipoService cMService = new CobroTipoService(this.SessionID, this.Connection, this.Transaction);
            // IdCobroTipo is assigned above because this cache lookup depends on it.
            notaTipo.CobroTipo = cMService.GetDetailFromCache(notaTipo.IdCobroTipo);


        }

        public override NotaTipoInfo Update(NotaTipoInfo notaTipo)
        {
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = notaTipo.Nombre;
            this.SPUpdate.Parameters.Add("@IdCobroTipo", DbType.Int32).Value = notaTipo.IdCobroTipo;


            NotaTipoInfo info = new NotaTipoInfo();

            // The base update must run first because the links are written under info.Identity,
            // the identity of the saved record.
            info = base.Update(notaTipo);

            // Null leaves the stored links untouched, while an empty list clears them all.
            if (notaTipo.NotaTipoConceptos != null)
                NotasTiposConceptosUpdate(info.Identity, notaTipo.NotaTipoConceptos);

            return info;
        }

        protected override bool ValidateInfo(NotaTipoInfo notaTipo)
        {

            return base.ValidateInfo(notaTipo);
        }

        public override NotaTipoInfo Create()
        {
            return new NotaTipoInfo();
        }
    }
}
