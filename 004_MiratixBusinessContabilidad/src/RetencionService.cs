/*
 * Data access for withholding records in the Accounting.Retenciones catalog. GetDetail copies
 * fields from ItemInfo after the base GetDetail call, Update adds the catalog's own parameters
 * before the base update, and LoadTipos lists types through a database function. Every operation
 * uses the Connection and Transaction handed to the constructor, so a caller sharing a transaction
 * gets these reads and writes inside it.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Catálogo de retenciones (Accounting.Retenciones).
    /// </summary>
    public class RetencionService : CatalogService<RetencionInfo>
    {
        /// <summary>
        /// Lista los tipos de retención de una empresa.
        /// </summary>
        public DataTable LoadTipos(int idEmpresa)
        {
            // Any failure is wrapped in BusinessException, with the original exception kept as the
            // inner one.
            try
            {
                FunctionSQL fx = new FunctionSQL("Accounting", "fxRetencionesTipoList", Connection, Transaction);
                fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                return fx.GetTable();
            }
            catch (Exception ex)
            { throw new BusinessException("Ocurrió un problema al consultar los tipos de retenciones", ex); }
        }

        #region Constructors

        /// <summary>
        /// Schema and table names go to the base; a null transaction is allowed and comes from the
        /// shorter overloads.
        /// </summary>
        public RetencionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Accounting", "Retenciones", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public RetencionService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// With no connection given, Connection and Transaction stay null; the internal constructor
        /// also uses Guid.Empty as the session id.
        /// </summary>
        public RetencionService(Guid sessionID) : this(sessionID, null) { }

        internal RetencionService() : this(Guid.Empty) { }

        #endregion

        #region Overriden Methods

        public override void GetDetail(int idRetencion, RetencionInfo retencion, bool checkStatus)
        {
            // The base call must come first because the lines below read ItemInfo. The (decimal),
            // (int) and (bool) casts are unboxing casts, so each column must hold exactly that
            // type and not DBNull, or the cast throws.
            base.GetDetail(idRetencion, retencion, checkStatus);
            retencion.Nombre = ItemInfo["Nombre"].ToString();
            retencion.Abreviatura = ItemInfo["Abreviatura"].ToString();
            retencion.Porcentaje = (decimal)ItemInfo["Porcentaje"];
            retencion.TipoRetencion = (int)ItemInfo["TipoRetencion"];
            retencion.Variable = (bool)ItemInfo["Variable"];
            retencion.Local = (bool)ItemInfo["Local"];
        }

        public override RetencionInfo Update(RetencionInfo retencion)
        {
            // These are added to SPUpdate before base.Update is called, so they are in place when
            // the base update runs.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = retencion.Nombre;
            SPUpdate.Parameters.Add("@Abreviatura", DbType.String).Value = retencion.Abreviatura;
            SPUpdate.Parameters.Add("@Porcentaje", DbType.Decimal).Value = retencion.Porcentaje;
            SPUpdate.Parameters.Add("@TipoRetencion", DbType.Int32).Value = retencion.TipoRetencion;
            SPUpdate.Parameters.Add("@Variable", DbType.Boolean).Value = retencion.Variable;
            SPUpdate.Parameters.Add("@Local", DbType.Boolean).Value = retencion.Local;
            return base.Update(retencion);
        }

        /// <summary>
        /// Returns a new RetencionInfo with every field at its default.
        /// </summary>
        public override RetencionInfo Create()
        {
            return new RetencionInfo();
        }

        #endregion
    }
}
