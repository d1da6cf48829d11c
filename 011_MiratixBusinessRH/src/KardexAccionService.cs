/*
 * Reads, saves and deletes kardex action records and their attached retardo rows through RH
 * database functions and stored procedures. Every call runs on the connection and transaction
 * handed to the base Service. GetDetail loads one action and then fills its retardo list through
 * GetRetardo. Update saves the action, reads its ID back, and then saves each retardo under that
 * ID through UpdateRetardo. Delete removes the retardos before the action itself, and the date
 * lookups go through one scalar function whose positive result is an action ID.
 */
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Business.RH
{
    public class KardexAccionService : Service
    {
        #region Constructores
        public KardexAccionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction) { }
        public KardexAccionService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public KardexAccionService(Guid sessionID) : this(sessionID, null, null) { }
        #endregion

        /// <summary>
        /// Throws BusinessException when the function returns no row, and Single() throws if more
        /// than one row comes back. The retardo list is filled by a second query keyed on the
        /// loaded ID.
        /// </summary>
        public KardexAccionInfo GetDetail(int identity)
        {
            FunctionSQL function = new FunctionSQL("RH", "fxKardexAccionesSEL", this.Connection, this.Transaction);
            function.Parameters.Add("@ID", DbType.Int32).Value = identity;
            DataTable table = function.GetTable();
            if (table.Rows.Count == 0)
                throw new BusinessException("No se encontró el identificador " + identity);
            KardexAccionInfo result = table.ToList<KardexAccionInfo>().Single();

            result.Retardos = this.GetRetardo(result.ID);
            return result;
        }
        /// <summary>
        /// Fecha, FechaIni and FechaFin are cut to their date part, while FechaAccion is sent with
        /// its time.
        /// </summary>
        public KardexAccionInfo Update(KardexAccionInfo info)
        {
            StoredProcedure sp = new StoredProcedure("RH", "KardexAccionesUPD", this.Connection, this.Transaction);
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = info.ID;
            sp.Parameters.Add("@IdTurno", DbType.Int32).Value = info.IdTurno;
            sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = info.IdEmpleado;
            sp.Parameters.Add("@Fecha", DbType.DateTime).Value = info.Fecha.Date;
            sp.Parameters.Add("@FechaIni", DbType.DateTime).Value = info.FechaIni.Date;
            sp.Parameters.Add("@FechaFin", DbType.DateTime).Value = info.FechaFin.Date;
            sp.Parameters.Add("@PeriodoDias", DbType.Int32).Value = info.PeriodoDias;
            sp.Parameters.Add("@Accion", DbType.String).Value = info.Accion;
            sp.Parameters.Add("@DiasAccion", DbType.Int32).Value = info.DiasAccion;
            sp.Parameters.Add("@FechaAccion", DbType.DateTime).Value = info.FechaAccion;
            sp.Parameters.Add("@IdKardexGenerado", DbType.Int32).Value = info.IdKardexGenerado;
            
            sp.Execute();
            // The value the procedure returns in @ID replaces info.ID before the retardos are
            // saved, so every retardo is linked to the stored action.
            info.ID = (int)sp.Parameters["@ID"].Value;
            // Retardos must be a non-null list here, or this call throws after the action row is
            // already saved.
            info.Retardos.ForEach(retardo =>
            {
                retardo.IdKardexAccion = info.ID;
                this.UpdateRetardo(retardo);
            });
            return info;
        }
        public void Delete(int identity)
        {
            // Retardo rows for the action are removed first, then the action row, both on the same
            // transaction.
            StoredProcedure spr = new StoredProcedure("RH", "KardexAccionesRetardosDEL", this.Connection, this.Transaction);
            spr.Parameters.Add("@IdKardexAcccion", DbType.Int32).Value = identity;
            spr.Execute();
            StoredProcedure sp = new StoredProcedure("RH", "KardexAccionesDEL", this.Connection, this.Transaction);
            sp.Parameters.Add("@ID", DbType.Int32).Value = identity;
            sp.Execute();
        }
        /// <summary>
        /// Returns true when the function's scalar is above zero. The int cast throws if the scalar
        /// comes back null or DBNull.
        /// </summary>
        public Boolean IsAccionFecha(int idEmpleado, DateTime fecha)
        {
            FunctionSQL function = new FunctionSQL("RH", "fxKardexAccionesFecha", this.Connection, this.Transaction);
            function.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
            function.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;
            int n = (int)function.GetScalar();
            return n > 0;
        }
        /// <summary>
        /// Calls the same function as IsAccionFecha. A positive result is treated as an action ID
        /// and loaded through GetDetail, which can still throw if no record has that ID. Zero or
        /// less gives null.
        /// </summary>
        public KardexAccionInfo GetAccionFecha(int idEmpleado, DateTime fecha)
        {
            FunctionSQL function = new FunctionSQL("RH", "fxKardexAccionesFecha", this.Connection, this.Transaction);
            function.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
            function.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;
            int n = (int)function.GetScalar();
            if (n > 0)
            {
                return this.GetDetail(n);
            }
            return null;
        }

        /// <summary>
        /// Returns the function's scalar as it is, with no check for a missing match. The cast
        /// throws on null or DBNull.
        /// </summary>
        public int GetAccionByKardex(int idKardexAsistencia)
        {
            FunctionSQL function = new FunctionSQL("RH", "fxKardexAccionesByGenerado", this.Connection, this.Transaction);
            function.Parameters.Add("@IdKardexGenereado", DbType.Int32).Value = idKardexAsistencia;
            int result = (int)function.GetScalar();
            return result;
        }

        /// <summary>
        /// Runs one query per call, and GetDetail calls it once for each action it loads.
        /// </summary>
        public List<KardexAccionRetardoInfo> GetRetardo(int idKardexAccion)
        {
            FunctionSQL function = new FunctionSQL("RH", "fxKardexAccionesRetardos", this.Connection, this.Transaction);
            function.Parameters.Add("@IdKardexAccion", DbType.Int32).Value = idKardexAccion;
            DataTable table = function.GetTable();
            return table.ToList<KardexAccionRetardoInfo>();
        }
        public void UpdateRetardo(KardexAccionRetardoInfo retardo)
        {
            StoredProcedure sp = new StoredProcedure("RH", "KardexAccionesRetardosINS", this.Connection, this.Transaction);
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = retardo.ID;
            sp.Parameters.Add("@IdKardexAccion", DbType.Int32).Value = retardo.IdKardexAccion;
            sp.Parameters.Add("@FechaRetardo", DbType.DateTime).Value = retardo.FechaRetardo;
            sp.Execute();
            retardo.ID = (int)sp.Parameters["@ID"].Value;
        }

        /// <summary>
        /// Uses the same procedure as Delete to remove all retardos of the action, leaving the
        /// action row in place.
        /// </summary>
        public void DeleteRetardo(int idKardexAccion)
        {
            StoredProcedure sp = new StoredProcedure("RH", "KardexAccionesRetardosDEL", this.Connection, this.Transaction);
            sp.Parameters.Add("@IdKardexAcccion", DbType.Int32).Value = idKardexAccion;
            sp.Execute();
        }
    }
}
