/*
 * Maintains the ClasesNominas catalog in the RH schema, plus two kinds of child rows: key/value
 * parameters and vacation ranges. CatalogService loads and saves the main row, and the overrides
 * here read or add the extra columns. Child rows are synced by their State string: ADDED and
 * MODIFIED rows are upserted through procedures that write the assigned ID back into the item, and
 * DELETED rows are removed by ID. Save methods rethrow a BusinessException unchanged and wrap any
 * other exception in one with a Spanish message.
 */
using System.Data.SqlClient;
using Miratix.Kernel.Business;
using System;
using Miratix.Data;
using System.Data;
using System.Collections.Generic;
using Miratix.Kernel.Common;
using System.Linq;

namespace Miratix.Business.RH
{
    public class ClaseNominaService : CatalogService<ClaseNominaInfo>
    {

        /// <summary>
        /// Reads parameter rows from a table function and maps each column onto a ParametroItem
        /// through DataTableUtils.ToList.
        /// </summary>
        public List<ParametroItem> GetParametros(int idCompania)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxClasesNominasParametros", Connection, Transaction);
                fn.Parameters.Add("@IdCompania", DbType.Int32).Value = idCompania;
                DataTable dt = fn.GetTable();
                return DataTableUtils.ToList<ParametroItem>(dt);
            }
            catch (BusinessException ex)
            {
                // Rethrows a BusinessException as is, so only lower-level exceptions get the
                // wrapper below.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los parámetros de la compania", ex);
            }
        }

        public void UpdateParameter(int idCompania, ParametroItem item)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("RH", "ClasesNominasParametrosUPD", Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;
                sp.Parameters.Add("@IdClaseNomina", DbType.Int32).Value = idCompania;
                sp.Parameters.Add("@Path", DbType.String).Value = item.Path;
                sp.Parameters.Add("@Key", DbType.String).Value = item.Key;
                sp.Parameters.Add("@Value", DbType.String).Value = item.Value;
                sp.Execute();
                item.ID = (int)sp.Parameters["@ID"].Value;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el parametro", ex);
            }
        }

        /// <summary>
        /// Deletes one parameter row by its own ID, not by the owning record.
        /// </summary>
        public void DeleteParameter(int idCompaniaParametro)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("RH", "ClasesNominasParametrosDEL", Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.Int32).Value = idCompaniaParametro;
                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el parametro", ex);
            }
        }

        public List<RangoVacacionalItem> GetRangosVacacionales (int IdClaseNomina)
        {
            try
            {
                FunctionSQL fn = new FunctionSQL("RH", "fxRangosVacacionalesSEL", Connection, Transaction);
                // The ID is sent as Int16, so values above 32767 cannot be passed through this
                // call.
                fn.Parameters.Add("@IdClaseNomina", DbType.Int16).Value = IdClaseNomina;
                return DataTableUtils.ToList<RangoVacacionalItem>(fn.GetTable());
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los rangos vacacionales.", ex);
            }
        }

        /// <summary>
        /// Deletions run first, then every row whose State is neither UNCHANGED nor DELETED is
        /// upserted. For example, states [DELETED id 5, ADDED id 0, UNCHANGED id 7] delete 5,
        /// insert the new row and skip 7. A row with any other State string is also upserted.
        /// </summary>
        public void SaveRangosVacacionales(List<RangoVacacionalItem> RangosVacacionales, bool reprocesar = false)
        {
            try
            {
                RangosVacacionales.Where(t => t.State == "DELETED")?.ToList().ForEach(t =>
                {
                    DeleteRangoVacacional(t.ID);
                });
                RangosVacacionales.Where(t => t.State != "UNCHANGED" && t.State != "DELETED")?.ToList().ForEach(t =>
                {
                    UpdateRangoVacacional(t);
                });
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al procesar las transacciones del empleado", ex);
            }
        }

        public void UpdateRangoVacacional(RangoVacacionalItem RangoVacacional)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("RH", "RangosVacacionalesUPD", Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = RangoVacacional.ID;
                sp.Parameters.Add("@IdClaseNomina", DbType.Int32).Value = RangoVacacional.IdClaseNomina;
                sp.Parameters.Add("@Anios", DbType.Int32).Value = RangoVacacional.Anios;
                sp.Parameters.Add("@Dias", DbType.Int32).Value = RangoVacacional.Dias;
                // The day-count fields are bound as Int16, so each must fit in a short.
                sp.Parameters.Add("@DiasAcumulado", DbType.Int16).Value = RangoVacacional.DiasAcumulado;
                sp.Parameters.Add("@DiasVacaciones", DbType.Int16).Value = RangoVacacional.DiasVacaciones;
                sp.Parameters.Add("@DiasDisfrute", DbType.Int16).Value = RangoVacacional.DiasDisfrute;
                sp.Parameters.Add("@DiasVacacionesSin", DbType.Int16).Value = RangoVacacional.DiasVacacionesSin;
                sp.Parameters.Add("@DiasDisfruteSin", DbType.Int16).Value = RangoVacacional.DiasDisfruteSin;
                sp.Execute();
                RangoVacacional.ID =  (int)sp.Parameters["@ID"].Value;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar el rango vacacional", ex);
            }
        }

        public void DeleteRangoVacacional(int IdRangoVacacional)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("RH", "RangosVacacionalesDEL", Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.Int32).Value = IdRangoVacacional;
                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el rango vacacional", ex);
            }
        }

        /// <summary>
        /// Catalog identity is schema "RH", table "ClasesNominas". The shorter constructors chain
        /// here with a null transaction, then a null connection, then Guid.Empty as the session.
        /// </summary>
        public ClaseNominaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "ClasesNominas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public ClaseNominaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {

        }

        public ClaseNominaService(Guid sessionID) : this(sessionID, null)
        {

        }

        internal ClaseNominaService() : this(Guid.Empty)
        {
        }

        public override void GetDetail(int idClaseNomina, ClaseNominaInfo claseNomina, bool checkStatus)
        {
            // The base call loads the row into ItemInfo, and the columns below are read from it,
            // so it must run first.
            base.GetDetail(idClaseNomina, claseNomina, checkStatus);
            claseNomina.Nombre = ItemInfo["Nombre"].ToString();
            claseNomina.Descripcion = ItemInfo["Descripcion"].ToString();
            claseNomina.IdCompania = (int)ItemInfo["IdCompania"];
            claseNomina.IdStatus = (int)ItemInfo["IdStatus"];
            // Parameters are looked up by the record's Identity.
            claseNomina.Parametros = GetParametros(claseNomina.Identity);
        }

        public override ClaseNominaInfo Update(ClaseNominaInfo claseNomina)
        {
            // The extra columns are added to SPUpdate before base.Update, which runs that
            // procedure.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = claseNomina.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = claseNomina.Descripcion;
            SPUpdate.Parameters.Add("@IdCompania", DbType.Int32).Value = claseNomina.IdCompania;
            SPUpdate.Parameters.Add("@IdStatus", DbType.Int32).Value = claseNomina.IdStatus;
            ClaseNominaInfo retVal = base.Update(claseNomina);
            // Child parameters are saved under retVal.Identity, the key after the main save. Rows
            // in states other than ADDED, MODIFIED or DELETED are left alone.
            claseNomina.Parametros.ForEach(item => {
                if (item.State == "ADDED" || item.State == "MODIFIED")
                {
                    UpdateParameter(retVal.Identity, item);
                }
                else if (item.State == "DELETED")
                {
                    DeleteParameter(item.ID);
                }
            });
            // Reloads the parameters from the database, so the returned object has the new IDs and
            // no deleted rows.
            retVal.Parametros = GetParametros(retVal.Identity);
            // Clears this record's cache entry so later reads don't return the version from before
            // the save.
            ClearCache(retVal.Identity);
            return retVal;
        }

        protected override bool ValidateInfo(ClaseNominaInfo claseNomina)
        {
            return base.ValidateInfo(claseNomina);
        }

        public override ClaseNominaInfo Create()
        {
            return new ClaseNominaInfo();
        }
    }
}
