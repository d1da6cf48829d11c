/*
 * Handles accounting-year documents on top of the generic DocumentService. GetDetail copies extra
 * columns from DocInfo after the base load, and Update adds them as SPUpdate parameters before the
 * base save. Workflow activities drive the year's state. Applying OPEN runs
 * Accounting.EjercicioAbrir and then GenerarPeriodos, which saves one PeriodoService document per
 * calendar month of the year's range on this service's connection and transaction. Applying CLOSE
 * refuses while fxPeriodosSinCerrar reports periods still open, then runs EjercicioCerrar.
 * Cancelling CLOSE reopens the year, and cancelling OPEN refuses while fxPeriodosActivos reports
 * active periods, then blanks the year's Estatus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Miratix.Kernel.Business;
using Miratix.Kernel.Printing;
using Miratix.Kernel.Security;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    public class EjercicioService : DocumentService<EjercicioInfo, EjercicioDetail>
    {
        #region Service Members
        
        

        #endregion

        #region Add & Update
              
        /// <summary>
        /// Builds and saves the monthly periods for the year. Each period starts on day 1 even when
        /// FechaIni falls mid-month. Example: FechaIni in July of one year and FechaFin in June of
        /// the next gives months 7–12 of the first year and 1–6 of the second, twelve periods in
        /// all. If FechaFin lies before FechaIni, no period is produced. Each save goes through
        /// PeriodoService.Update, whose date-collision check throws a BusinessException that is
        /// passed on by the catch below.
        /// </summary>
        public void GenerarPeriodos(EjercicioInfo document)
        {
            try
            {
                int añoIni = document.FechaIni.Year;
                int añoFin = document.FechaFin.Year;

                // The first year starts at the start month and the last year ends at the end month;
                // any other year covers all twelve months.
                for (int i = añoIni; i <= añoFin; i++)
                {
                    int mesIni = (i == añoIni) ? document.FechaIni.Month : 1;
                    int mesFin = (i == añoFin) ? document.FechaFin.Month : 12;

                    while (mesIni <= mesFin && mesIni <= 12)
                    {
                        PeriodoInfo periodo = new PeriodoInfo();
                        periodo.FechaIni = new DateTime(i, mesIni, 1);
                        // Adding one month and stepping back one day gives the real last day of
                        // the month, so February ends on the 28th or 29th and April on the 30th.
                        periodo.FechaFin = periodo.FechaIni.AddMonths(1).AddDays(-1);
                        periodo.IdMes = mesIni;
                        periodo.IdEjercicio = document.Identity;
                        periodo.FechaEjercicio = document.FechaSys;
                        periodo.IdSucursal = document.IdSucursal;

                        // A new PeriodoService is made for each month, sharing this service's
                        // Connection and Transaction, so when a transaction is present the periods
                        // are saved inside the same unit of work as the opening of the year.
                        PeriodoService summaryService = new PeriodoService(SessionID, this.Connection, this.Transaction);
                        periodo = summaryService.Update(periodo);
                        periodo = null;
                        mesIni++;
                    }
                }
            }
            catch (BusinessException ex)
            {
                // Business errors, such as a period collision, are rethrown with the same message
                // and the caught exception as inner exception.
                throw new BusinessException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Any other failure surfaces as a plain Exception with a fixed message.
                throw new Exception("Problemas al generar los periodos del ejercicios", ex.InnerException);
            }
        }

        #endregion

        #region DocumentService Overrides

        /// <summary>
        /// Every shorter overload ends here. The stored Connection and Transaction are handed to
        /// each SQL object and child service this class builds. The two-argument overload passes a
        /// null transaction, and the one-argument overload also passes a null connection.
        /// </summary>
        public EjercicioService(Guid sessionID, IDbConnection connection,IDbTransaction transaction)
            : base("Accounting", "Ejercicios", "", "ACCOUNTING_EXERCISE", "IdEjercicio", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public EjercicioService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public EjercicioService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal EjercicioService()
            : this(Guid.Empty)
        {
        }

        public override EjercicioInfo Create()
        {
 	        return new EjercicioInfo();
        }

        /// <summary>
        /// Extra columns are read from DocInfo only after base.GetDetail has run for the id. The
        /// direct casts expect those columns to be non-null.
        /// </summary>
        public override EjercicioInfo GetDetail(string documentId) 
        {
            EjercicioInfo document = base.GetDetail(documentId);

            document.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            document.Nombre = DocInfo["Nombre"].ToString();
            document.FechaIni = (DateTimeOffset)DocInfo["FechaIni"];
            document.FechaFin = (DateTimeOffset)DocInfo["FechaFin"];
            // A database null renders as an empty string through ToString, so null FechaApertura
            // or FechaCierre values are skipped instead of failing the cast.
            if (DocInfo["FechaApertura"].ToString() != "")
                document.FechaApertura = (DateTimeOffset)DocInfo["FechaApertura"];
            if (DocInfo["FechaCierre"].ToString() != "")
                document.FechaCierre = (DateTimeOffset)DocInfo["FechaCierre"];
            document.IdEjercicioTipo = (int)DocInfo["IdEjercicioTipo"];
            document.Estatus = DocInfo["Estatus"].ToString();

            return document;
        }

        /// <summary>
        /// The parameters must be on SPUpdate before base.Update runs the save. Estatus is not
        /// among them, and the cancel path below writes it directly.
        /// </summary>
        public override EjercicioInfo Update(EjercicioInfo ejercicio)
        {
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = ejercicio.FechaAfectacion;
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = ejercicio.Nombre;
            SPUpdate.Parameters.Add("@FechaIni", DbType.DateTimeOffset).Value = ejercicio.FechaIni;
            SPUpdate.Parameters.Add("@FechaFin", DbType.DateTimeOffset).Value = ejercicio.FechaFin;
            SPUpdate.Parameters.Add("@FechaApertura", DbType.DateTimeOffset).Value = ejercicio.FechaApertura;
            SPUpdate.Parameters.Add("@FechaCierre", DbType.DateTimeOffset).Value = ejercicio.FechaCierre;
            SPUpdate.Parameters.Add("@IdEjercicioTipo", DbType.Int32).Value = ejercicio.IdEjercicioTipo;
            SPUpdate.Parameters.Add("@IdEmpresa", DbType.Int32).Value = ejercicio.IdEmpresa;

            return base.Update(ejercicio);
        }

        public override EjercicioDetail CreateDetail()
        {
            return new EjercicioDetail();
        }

        protected override void UpdateDetail(EjercicioInfo document, EjercicioDetail docDetail)
        {
            StoredProcedure spUpdDetail = new StoredProcedure("Accounting", "UPD", Connection, Transaction);

            spUpdDetail.Execute();
        }

        protected override void ApplyActivity(EjercicioInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            //INFO: Aquí se ejecutan los procesos correspondientes a las actividades del documento.

            if (activity.Tag == "OPEN")
            {
                //INFO: Se abre el ejercicio y se generan los periodos mensuales correspondientes
                StoredProcedure spApply = new StoredProcedure("Accounting", "EjercicioAbrir", Connection, Transaction);
                spApply.Parameters.Add("@IdEjercicio", DbType.String).Value = document.Identity;
                // The opening procedure runs before GenerarPeriodos on the same transaction, so a
                // collision raised while generating periods comes after EjercicioAbrir has already
                // executed.
                spApply.Execute();

                //INFO: Generar los periodos mensuales del ejercicio
                GenerarPeriodos(document);
            }
            
            if (activity.Tag == "CLOSE")
            {
                // Se validan periodos sin cerrar
                FunctionSQL fxPeriodosSinCerrar = new FunctionSQL("Accounting", "fxPeriodosSinCerrar", Connection, Transaction);
                fxPeriodosSinCerrar.Parameters.Add("@ID", DbType.String).Value = document.Identity;
                // The scalar is cast straight to bool, so fxPeriodosSinCerrar must return a bit. A
                // true result throws before EjercicioCerrar runs, leaving the year as it was.
                bool PeriodosSinCerrar = (bool)fxPeriodosSinCerrar.GetScalar();

                if (PeriodosSinCerrar)
                {
                    throw new BusinessException("No se puede avanzar al siguiente paso del documento, existen periodos sin cerrar");
                }

                StoredProcedure spApply = new StoredProcedure("Accounting", "EjercicioCerrar", Connection, Transaction);
                spApply.Parameters.Add("@IdEjercicio", DbType.String).Value = document.Identity;
                spApply.Execute();
            }
        }

        protected override void CancelActivity(EjercicioInfo document, DocumentTypeInfo docType, Activity activity)
        {
            //INFO: Aquí se ejecutan los procesos correspondientes en el proceso del Cancel del documento.

            if (activity.Tag == "CLOSE")
            {
                //INFO: Se vuelve a abrir el ejercicio
                StoredProcedure spCancel = new StoredProcedure("Accounting", "EjercicioAbrir", Connection, Transaction);
                spCancel.Parameters.Add("@IdEjercicio", DbType.String).Value = document.Identity;
                spCancel.Execute();
            }
            
            if (activity.Tag == "OPEN")
            {
                // Se validan periodos activos
                FunctionSQL fxPeriodosActivos = new FunctionSQL("Accounting", "fxPeriodosActivos", Connection, Transaction);
                fxPeriodosActivos.Parameters.Add("@ID", DbType.String).Value = document.Identity;
                bool PeriodosActivos = (bool)fxPeriodosActivos.GetScalar();

                if (PeriodosActivos )
                {
                    throw new BusinessException("No se puede cancelar el documento, existen periodos activos");
                }

                // Only the row whose FechaSys equals Documents.fxDocumentDate for the same id is
                // blanked. Periods generated on opening are not removed here, and the
                // fxPeriodosActivos check above blocks the cancel while any of them are active.
                SentenceSQL spCancel = new SentenceSQL("UPDATE Accounting.Ejercicios SET Estatus = '' WHERE IdEjercicio = @ID " +
                    "AND FechaSys = Documents.fxDocumentDate(@ID)", Connection, Transaction);
                spCancel.Parameters.Add("@ID", DbType.String).Value = document.Identity;
                spCancel.Execute();
            }
        }
        #endregion
    }
}
