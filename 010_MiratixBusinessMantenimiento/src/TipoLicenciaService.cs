/*
 * Catalog service for the "TiposLicencias" table of the "Maintenance" schema, built on
 * CatalogService. LoadList returns the combo items for the given idSucursal. Unlike the list reads
 * that pass only the connection, it runs on both Connection and Transaction, so it can take part
 * in a caller's open transaction. GetDetail reads four fields from ItemInfo after the base call,
 * and Update adds the same four to SPUpdate before the base call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;


namespace Miratix.Business.Mantenimiento
{
    public class TipoLicenciaService : CatalogService<TipoLicenciaInfo>
    {
        public List<TipoLicenciaItem> LoadList(int idSucursal)
        {
            List<TipoLicenciaItem> list = new List<TipoLicenciaItem>();
            try
            {
                DataTable dataTable = new DataTable();
                FunctionSQL fn = new FunctionSQL("Maintenance", "fxTiposLicenciasCBO", this.Connection, this.Transaction);
                fn.Parameters.Add("@idSucursal", DbType.Int32).Value = idSucursal;
                fn.Fill(dataTable);
                list = dataTable.ToList<TipoLicenciaItem>();
                
            }
            catch (Exception ex)
            {
                // The message is fixed, and the original exception stays reachable as the inner
                // exception.
                throw new BusinessException("Error al obtener la lista tipos de licencias.", ex);
            }
            return list;
        }
        public TipoLicenciaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "TiposLicencias", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public TipoLicenciaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }
        public TipoLicenciaService(Guid sessionID)
            : this(sessionID, null)
        {
            
        }

        /// <summary>
        /// Parameterless service with Guid.Empty as session id and no connection or transaction.
        /// </summary>
        internal TipoLicenciaService() 
            : this(Guid.Empty)
        { }

        public override void GetDetail(int idTipoLicencia, TipoLicenciaInfo tipoLicencia, bool checkStatus)
        {
            base.GetDetail(idTipoLicencia, tipoLicencia, checkStatus);

            // Nombre, Descripcion and TipoDestino go through ToString, so a DBNull column becomes
            // an empty string. The (bool) unboxing of Temporal, by contrast, throws on DBNull.
            tipoLicencia.Nombre = ItemInfo["Nombre"].ToString();
            tipoLicencia.Descripcion = ItemInfo["Descripcion"].ToString();
            tipoLicencia.TipoDestino = ItemInfo["TipoDestino"].ToString();
            tipoLicencia.Temporal = (bool)ItemInfo["Temporal"];
        }

        public override TipoLicenciaInfo Update(TipoLicenciaInfo tipoLicencia)
        {
            // The four parameters are added before base.Update is called, and their names mirror
            // the columns read in GetDetail.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoLicencia.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = tipoLicencia.Descripcion;
            SPUpdate.Parameters.Add("@TipoDestino", DbType.String).Value = tipoLicencia.TipoDestino;
            SPUpdate.Parameters.Add("@Temporal", DbType.Boolean).Value = tipoLicencia.Temporal;

            return base.Update(tipoLicencia);
        }

        protected override bool ValidateInfo(TipoLicenciaInfo tipoLicencia)
        {
            return base.ValidateInfo(tipoLicencia);
        }

        public override TipoLicenciaInfo Create()
        {
            return new TipoLicenciaInfo();
        }
    }
}
