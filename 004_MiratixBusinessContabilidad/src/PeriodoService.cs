/*
 * Handles monthly accounting period documents through the generic DocumentService, and
 * EjercicioService uses this service to save the periods it generates. SearchPeriodos runs
 * Accounting.fxPeriodosSearch for an IdBranch and keyword and maps the rows to PeriodoItem.
 * GetDetail copies the period's columns from DocInfo after the base load. Update first asks
 * fxPeriodosColisionFechas whether the range collides and throws a BusinessException if so. Only
 * after that check passes are the SPUpdate parameters added and the base save run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Printing;
using Miratix.Kernel.Security;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    public class PeriodoService : DocumentService<PeriodoInfo, PeriodoDetail>
    {

        /// <summary>
        /// Rows are filled into a new DataTable on the service's connection and transaction. Any
        /// failure is rethrown as a BusinessException, so the initial null is never returned
        /// because of an error.
        /// </summary>
        public List<PeriodoItem> SearchPeriodos(int idBranch, string keyword)
        {
            List<PeriodoItem> lstPeriodos = null;

            try
            {
                FunctionSQL sqlFx = new FunctionSQL("Accounting", "fxPeriodosSearch", Connection,Transaction);

                sqlFx.Parameters.Add("@IdBranch", DbType.Int32).Value = idBranch;
                sqlFx.Parameters.Add("@Keyword", DbType.String).Value = keyword;

                DataTable dataTable = new DataTable();

                sqlFx.Fill(dataTable);
                lstPeriodos = dataTable.ToList<PeriodoItem>();

                
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al buscar los periodos.", ex);
            }

            return lstPeriodos;
        }
       

        #region DocumentService Overrides

        /// <summary>
        /// Stores the connection and transaction that every SQL object in this class uses,
        /// including the collision check in Update. Shorter overloads chain here with null
        /// transaction and connection.
        /// </summary>
        public PeriodoService(Guid sessionID, IDbConnection connection,IDbTransaction transaction)
            : base("ACCOUNTING", "Periodos", "", "ACCOUNTING_PERIODO", "IdPeriodo", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public PeriodoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public PeriodoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal PeriodoService()
            : this(Guid.Empty)
        {
        }

        public override PeriodoInfo Create()
        {
 	        return new PeriodoInfo();
        }

        public override PeriodoInfo GetDetail(string documentId) 
        {
            PeriodoInfo document = base.GetDetail(documentId);
            document.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            // IdEjercicio is read as text and FechaEjercicio as a plain DateTime, matching the
            // String and DateTime parameters Update sends. EjercicioService fills FechaEjercicio
            // from the year's FechaSys.
            document.IdEjercicio = DocInfo["IdEjercicio"].ToString();
            document.FechaEjercicio = (DateTime)DocInfo["FechaEjercicio"];
            document.IdMes = (int)DocInfo["IdMes"];
            document.FechaIni = (DateTimeOffset)DocInfo["FechaIni"];
            document.FechaFin = (DateTimeOffset)DocInfo["FechaFin"];
            // Null FechaApertura or FechaCierre render as empty text and are skipped, leaving
            // those properties at their defaults.
            if (DocInfo["FechaApertura"].ToString() != "")
                document.FechaApertura = (DateTimeOffset)DocInfo["FechaApertura"];
            if (DocInfo["FechaCierre"].ToString() != "")
                document.FechaCierre = (DateTimeOffset)DocInfo["FechaCierre"];
            document.Estatus = DocInfo["Estatus"].ToString();
            

            return document;

        }

        public override PeriodoInfo Update(PeriodoInfo periodo)
        {
            // The collision check runs before any SPUpdate parameter is added, so a rejected
            // period leaves SPUpdate untouched. The check receives the period's own Identity along
            // with its dates, IdSucursal and IdEjercicio.
            FunctionSQL fxPeriodos = new FunctionSQL("Accounting", "fxPeriodosColisionFechas", Connection, Transaction);

            fxPeriodos.Parameters.Add("@ID", DbType.String).Value = periodo.Identity;
            fxPeriodos.Parameters.Add("@FechaIni", DbType.DateTimeOffset).Value = periodo.FechaIni;
            fxPeriodos.Parameters.Add("@FechaFin", DbType.DateTimeOffset).Value = periodo.FechaFin;
            fxPeriodos.Parameters.Add("@IdSucursal", DbType.Int32).Value = periodo.IdSucursal;
            fxPeriodos.Parameters.Add("@IdEjercicio", DbType.String).Value = periodo.IdEjercicio;

            // The scalar is cast straight to bool, so fxPeriodosColisionFechas must return a bit
            // value.
            bool ExistePeriodo = (bool)fxPeriodos.GetScalar();

            if (ExistePeriodo)
                throw new BusinessException("El rango de fechas de los periodos no puede colisionar con otros del mismo tipo de ejercicio.");

            

            // The parameters are staged on SPUpdate for base.Update, which performs the save.
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = periodo.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdEjercicio", DbType.String).Value = periodo.IdEjercicio;
            SPUpdate.Parameters.Add("@FechaEjercicio", DbType.DateTime).Value = periodo.FechaEjercicio;
            SPUpdate.Parameters.Add("@IdMes", DbType.Int32).Value = periodo.IdMes;
            SPUpdate.Parameters.Add("@FechaIni", DbType.DateTimeOffset).Value = periodo.FechaIni;
            SPUpdate.Parameters.Add("@FechaFin", DbType.DateTimeOffset).Value = periodo.FechaFin;
            SPUpdate.Parameters.Add("@FechaApertura", DbType.DateTimeOffset).Value = periodo.FechaApertura;
            SPUpdate.Parameters.Add("@FechaCierre", DbType.DateTimeOffset).Value = periodo.FechaCierre;
            return base.Update(periodo);
        }

        public override PeriodoDetail CreateDetail()
        {
            return new PeriodoDetail();
        }

        protected override void UpdateDetail(PeriodoInfo document, PeriodoDetail docDetail)
        {

            StoredProcedure spUpdDetail = new StoredProcedure("ACCOUNTING", "UPD", Connection, Transaction);

            spUpdDetail.Execute();
        }

        protected override void ApplyActivity(PeriodoInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {

            //INFO: Aquí se ejecutan los procesos correspondientes a las actividades del documento.


            if (activity.Tag == "ACTION_TAG")
            {

            }

            

        }

        protected override void CancelActivity(PeriodoInfo document, DocumentTypeInfo docType, Activity activity)
        {
            //INFO: Aquí se ejecutan los procesos correspondientes en el proceso del Cancel del documento
            if (activity.Tag == "ACTION_TAG")
            {

            }

        }
        #endregion
    }
}
