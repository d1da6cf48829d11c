/*
 * Handles concepts in the Credit schema's Conceptos catalog and their tax links. LoadImpuestos and
 * GetConceptos read tables. SaveImpuestos and DeleteImpuesto call stored procedures on the
 * Connection and Transaction given at construction. GetDetail and Update map ConceptoInfo's four
 * extra fields onto the catalog base. Every method wraps failures in a BusinessException carrying
 * the original error and leaves commit or rollback to the caller.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Manejo de la entidad Concepto
    /// </summary>
    public class ConceptoService : CatalogService<ConceptoInfo>
    {
        public DataTable LoadImpuestos(int idConcepto)
        {
            DataTable dt = new DataTable();
            try
            {
                FunctionSQL qryList = new FunctionSQL(
                    "Credit"
                    , "fxConceptosImpuestosLST"
                    , Connection);
                // The function is built with the connection only, not the transaction. It receives
                // the concept id and the session user's identity.
                qryList.Parameters.Add("@IdConcepto", DbType.Int32).Value = idConcepto;
                qryList.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
                dt = qryList.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los impuestos del concepto ", ex);
            }
            return dt;
        }

        public void SaveImpuestos(DataTable impuestos)
        {
            try
            {
                // Each row is sent as its own ConceptosImpuestosUPD call in the caller's
                // transaction. An empty table makes no calls. The first failing row stops the
                // loop, and the earlier rows are left for the caller to roll back.
                foreach (DataRow dr in impuestos.Rows)
                {
                    StoredProcedure qryUpdate = new StoredProcedure(
                    "Credit"
                    , "ConceptosImpuestosUPD"
                    , Connection, Transaction);
                    // Each row must have IdConcepto, IdImpuesto, OrdenCalculo and TipoCalculo
                    // columns. A missing one makes the DataRow indexer throw, and that error is
                    // wrapped below.
                    qryUpdate.Parameters.Add("@IdConcepto", DbType.Int32).Value = dr["IdConcepto"];
                    qryUpdate.Parameters.Add("@IdImpuesto", DbType.Int32).Value = dr["IdImpuesto"];
                    qryUpdate.Parameters.Add("@OrdenCalculo", DbType.Int32).Value = dr["OrdenCalculo"];
                    qryUpdate.Parameters.Add("@TipoCalculo", DbType.String).Value = dr["TipoCalculo"];
                    qryUpdate.Execute();
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar el impuesto del concepto ", ex);
            }
        }

        public void DeleteImpuesto(int idConceptoImpuesto)
        {
            try
            {
                StoredProcedure qryDelete = new StoredProcedure(
                    "Credit"
                    , "ConceptosImpuestosDEL"
                    , Connection, Transaction);
                qryDelete.Parameters.Add("@IdConceptoImpuesto", DbType.Int32).Value = idConceptoImpuesto;
                qryDelete.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el immpuesto del concepto", ex);
            }
        }

        public DataTable GetConceptos()
        {
            DataTable dt = new DataTable();
            try
            {
                // Reads every concept with no filter and only five columns, renaming IdConcepto to
                // Id for callers. Unlike LoadImpuestos, it also passes the transaction.
                SentenceSQL qryList = new SentenceSQL(
                    "SELECT IdConcepto AS Id, Codigo, Nombre, Activo, Afectador FROM Credit.Conceptos"
                    , Connection, Transaction);
                dt = qryList.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los conceptos ", ex);
            }
            return dt;
        }

        /// <summary>
        /// Inicializa una instancia de la clase <see cref="ConceptoService"/>
        /// </summary>
        /// <param name="sessionID">Id de la session</param>
        public ConceptoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "Conceptos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public ConceptoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public ConceptoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Parameterless form for the facade base: it leaves the session id empty and the
        /// connection and transaction null.
        /// </summary>
        internal ConceptoService()
            : this(Guid.Empty)
        {
        }

        public override void GetDetail(int idConcepto, ConceptoInfo concepto, bool checkStatus)
        {
            base.GetDetail(idConcepto, concepto, checkStatus);
            // Runs after the base call. Nombre and Afectador become empty strings if DBNull, while
            // the Desglozado and IdRacTit casts throw on DBNull or a mismatched type.
            concepto.Nombre = this.ItemInfo["Nombre"].ToString();
            concepto.Afectador = this.ItemInfo["Afectador"].ToString();
            concepto.Desglozado = (bool)this.ItemInfo["Desglozado"];
            concepto.IdRacTit = (int)this.ItemInfo["IdRacTit"];
        }

        public override ConceptoInfo Update(ConceptoInfo concepto)
        {
            // The four extra parameters go into SPUpdate before base.Update runs; base.Update gets
            // the same object, and its result is returned.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = concepto.Nombre;
            this.SPUpdate.Parameters.Add("@Afectador", DbType.String).Value = concepto.Afectador;
            this.SPUpdate.Parameters.Add("@Desglozado", DbType.Boolean).Value = concepto.Desglozado;
            this.SPUpdate.Parameters.Add("@IdRacTit", DbType.Int32).Value = concepto.IdRacTit;
            return base.Update(concepto);
        }

        /// <summary>
        /// Adds no checks beyond the base.
        /// </summary>
        protected override bool ValidateInfo(ConceptoInfo concepto)
        {
            return base.ValidateInfo(concepto);
        }

        public override ConceptoInfo Create()
        {
            return new ConceptoInfo();
        }
    }
}
