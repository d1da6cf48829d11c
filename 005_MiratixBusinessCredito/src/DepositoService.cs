/*
 * Loads, searches and saves deposit documents in the "Credit" schema on top of a generic document
 * service. SearchDepositos runs a SQL function filtered by branch and keyword and maps the result
 * rows to DepositoItem objects. GetDetail copies deposit columns from DocInfo after the base load.
 * Update adds the deposit fields to SPUpdate before the base update runs.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Business.Credito
{

    public class DepositoService : DocumentService<DepositoInfo, DepositoDetail>
    {

        #region Methods

        /// <summary>
        /// Any failure in building the call, filling the table or mapping rows is rethrown as a
        /// BusinessException that keeps the original as its inner exception. So callers never
        /// receive the initial null from the catch path.
        /// </summary>
        public List<DepositoItem> SearchDepositos(int idBranch, string keyword)
        {
            List<DepositoItem> list = null;

            try
            {
                var sqlDB = new FunctionSQL("Credit", "fxDepositosSearch", Connection, Transaction);
                sqlDB.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                sqlDB.Parameters.Add("@Keyword", DbType.String).Value = keyword;

                var dt = new DataTable();
                sqlDB.Fill(dt);

                list = DataTableUtils.ToList<DepositoItem>(dt);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar los depositos.", ex);
            }

            return list;
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Every shorter constructor chains here. For example, DepositoService(id) becomes (id,
        /// null, null), so connection and transaction are both null until set. The base receives
        /// the schema, table name, type code and key column that tie this service to deposit rows.
        /// </summary>
        public DepositoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "Depositos", "", "CREDIT_DEPOSIT", "IdDeposito", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public DepositoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public DepositoService(Guid sessionID) : this(sessionID, null) { }

        /// <summary>
        /// Uses Guid.Empty as the session, giving an instance with no session, connection or
        /// transaction.
        /// </summary>
        internal DepositoService() : this(Guid.Empty) { }

        #endregion



        public override DepositoInfo Create()
        {
            return new DepositoInfo();
        }

        public override DepositoInfo GetDetail(string documentId)
        {
            // The deposit fields below are read from DocInfo only after base.GetDetail has run, so
            // they depend on the row that call leaves there.
            var doc = base.GetDetail(documentId);

            // These direct casts throw if the column holds a database null or a different type.
            // Only Observaciones goes through ToString.
            doc.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            doc.IdDepositoTipo = (int)DocInfo["IdDepositoTipo"];
            doc.IdDeudor = (int)DocInfo["IdDeudor"];
            doc.IdGrupoDeudor = (int)DocInfo["IdGrupoDeudor"];
            doc.IdCuentaBancaria = (int)DocInfo["IdCuentaBancaria"];
            doc.Monto = (decimal)DocInfo["Monto"];
            doc.Observaciones = DocInfo["Observaciones"].ToString();

            return doc;
        }

        public override DepositoInfo Update(DepositoInfo deposito)
        {
            // The deposit parameters must be on SPUpdate before base.Update is called. They are
            // added again on every call to this method.
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = deposito.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdDepositoTipo", DbType.Int32).Value = deposito.IdDepositoTipo;
            SPUpdate.Parameters.Add("@IdDeudor", DbType.Int32).Value = deposito.IdDeudor;
            SPUpdate.Parameters.Add("@IdGrupoDeudor", DbType.Int32).Value = deposito.IdGrupoDeudor;
            SPUpdate.Parameters.Add("@IdCuentaBancaria", DbType.Int32).Value = deposito.IdCuentaBancaria;
            SPUpdate.Parameters.Add("@Monto", DbType.Decimal).Value = deposito.Monto;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = deposito.Observaciones;

            return base.Update(deposito);
        }

        #region Detail


        public override DepositoDetail CreateDetail()
        {
            return new DepositoDetail();
        }


        protected override void UpdateDetail(DepositoInfo document, DepositoDetail docDetail)
        {
            var spUpd = new StoredProcedure("Credit", "UPD", Connection, Transaction);
            
            spUpd.Execute();
        }

        #endregion


        protected override void ApplyActivity(DepositoInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "ACTION_TAG")
            {
                
            }
        }

        protected override void CancelActivity(DepositoInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {

            }
        }

    }
}
