/*
 * Handles ficha documents through the generic DocumentService. GetDetail copies IdTipoFicha,
 * TipoAfectacion, FechaAfectacion, IdCuentaAfectacion, Importe and Observaciones out of DocInfo
 * after the base load. Update adds the same six values as SPUpdate parameters before calling the
 * base save. The constructors chain down to one that stores the connection and transaction used by
 * every SQL object the class creates.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Kernel.Printing;
using Miratix.Kernel.Security;
using Miratix.Data;


namespace Miratix.Business.Contabilidad
{
    public class FichaService : DocumentService<FichaInfo, FichaDetail>
    {
        #region Service Members

        

        #endregion

        #region Add & Update

       
        #endregion

        #region DocumentService Overrides

        /// <summary>
        /// Shorter overloads chain down to this one, passing null for the missing transaction and
        /// then the missing connection. The internal overload also uses an empty session ID.
        /// </summary>
        public FichaService(Guid sessionID, IDbConnection connection,IDbTransaction transaction)
            : base("Accounting", "Fichas", "", "ACCOUNTING_FICHA", "IdFicha", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public FichaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public FichaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal FichaService()
            : this(Guid.Empty)
        {
        }

        public override FichaInfo Create()
        {
 	        return new FichaInfo();
        }

        public override FichaInfo GetDetail(string documentId) 
        {
            // The int and decimal casts expect IdTipoFicha, IdCuentaAfectacion and Importe to be
            // non-null, because a database null would fail the cast. TipoAfectacion and
            // Observaciones turn null into empty text through ToString.
            FichaInfo document = base.GetDetail(documentId);

            document.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            document.IdTipoFicha = (int)DocInfo["IdTipoFicha"];
            document.TipoAfectacion = DocInfo["TipoAfectacion"].ToString();
            document.IdCuentaAfectacion = (int)DocInfo["IdCuentaAfectacion"];
            document.Importe = (decimal)DocInfo["Importe"];
            document.Observaciones = DocInfo["Observaciones"].ToString();
            
            return document;

        }

        /// <summary>
        /// The six parameters have to be on SPUpdate before base.Update runs the save.
        /// </summary>
        public override FichaInfo Update(FichaInfo ficha)
        {

            SPUpdate.Parameters.Add("@IdTipoFicha", DbType.Int32).Value = ficha.IdTipoFicha;
            SPUpdate.Parameters.Add("@TipoAfectacion", DbType.String).Value = ficha.TipoAfectacion;
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = ficha.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdCuentaAfectacion", DbType.Int32).Value = ficha.IdCuentaAfectacion;
            SPUpdate.Parameters.Add("@Importe", DbType.Decimal).Value = ficha.Importe;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = ficha.Observaciones;
            return base.Update(ficha);
        }

        public override FichaDetail CreateDetail()
        {
            return new FichaDetail();
        }

        protected override void UpdateDetail(FichaInfo document, FichaDetail docDetail)
        {
            StoredProcedure spUpdDetail = new StoredProcedure("Accounting", "UPD", Connection, Transaction);

            spUpdDetail.Execute();
        }

        protected override void ApplyActivity(FichaInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "ACTION_TAG")
            {

            }

        }

        protected override void CancelActivity(FichaInfo document, DocumentTypeInfo docType, Activity activity)
        {
            //INFO: Aquí se ejecutan los procesos correspondientes en el proceso del Cancel del documento

            if (activity.Tag == "ACTION_TAG")
            {

            }

        }

        #endregion

    }
}
