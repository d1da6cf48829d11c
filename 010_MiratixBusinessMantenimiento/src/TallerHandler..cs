/*
 * Reads and saves workshop records under "Talleres", each linked to up to three warehouses loaded
 * through AlmacenService. LoadList returns the workshops that match a service type and branch,
 * taken from fxTalleresCBO. GetDetail copies the workshop columns from ItemInfo and then loads
 * each warehouse whose id is not zero into its matching nested object. Update writes only the
 * warehouse ids, never the nested warehouse objects. Nested services share this service's session,
 * connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Inventario;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class TallerService : CatalogService<TallerInfo>
    {
        #region Miembros de IRequestHandler<X, List<T>>

        /// <summary>
        /// Both filters go to fxTalleresCBO as Int32 parameters. Query and mapping failures are
        /// wrapped in a BusinessException that keeps the cause as its inner exception.
        /// </summary>
        public List<TallerItem> LoadList(int idTipoServicio, int idSucursal)
        {
            List<TallerItem> list = null;

            try
            {
                FunctionSQL func = new FunctionSQL("Maintenance", "fxTalleresCBO", Connection, Transaction);
                func.Parameters.Add("@IdTipoServicio", DbType.Int32).Value = idTipoServicio;
                func.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                DataTable table = new DataTable();
                func.Fill(table);
                list = table.ToList<TallerItem>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al buscar al recurso.", exception);
            }

            return list;
        }

        #endregion

        #region Constructores

        public TallerService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Talleres", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public TallerService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public TallerService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal TallerService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Miembros de IRequestHandler<X, Taller>

        public override void GetDetail(int idTaller, TallerInfo taller, bool checkStatus)
        {
            base.GetDetail(idTaller, taller, checkStatus);
            taller.Nombre = ItemInfo["Nombre"].ToString();
            // All five ids are unboxed as int, so none of these columns may be DBNull.
            taller.IdLocalizacion = (int)ItemInfo["IdLocalizacion"];
            taller.IdAlmacen = (int)ItemInfo["IdAlmacen"];
            taller.IdAlmacenRefaccion = (int)ItemInfo["IdAlmacenRefaccion"];
            taller.IdAlmacenRefaccionUsada = (int)ItemInfo["IdAlmacenRefaccionUsada"];
            taller.IdTipoServicio = (int)ItemInfo["IdTipoServicio"];

            // Zero means no warehouse of that kind is linked, so the nested object keeps whatever
            // it held; any other id, negatives included, triggers a lookup. Example: IdAlmacen 5,
            // IdAlmacenRefaccion 0 and IdAlmacenRefaccionUsada 7 load Almacen and
            // AlmacenRefaccionUsada but leave AlmacenRefaccion untouched.
            if (taller.IdAlmacen != 0)
            {
                // A separate AlmacenService is built for each lookup, and each one reads with
                // checkStatus false.
                AlmacenService almacenService = new AlmacenService(SessionID, Connection, Transaction);
                almacenService.GetDetail(taller.IdAlmacen, taller.Almacen, false);
            }

            if (taller.IdAlmacenRefaccion != 0)
            {
                AlmacenService almacenService = new AlmacenService(SessionID, Connection, Transaction);
                almacenService.GetDetail(taller.IdAlmacenRefaccion, taller.AlmacenRefaccion, false);
            }

            if (taller.IdAlmacenRefaccionUsada != 0)
            {
                AlmacenService almacenService = new AlmacenService(SessionID, Connection, Transaction);
                almacenService.GetDetail(taller.IdAlmacenRefaccionUsada, taller.AlmacenRefaccionUsada, false);
            }
        }

        #endregion

        #region Miembros de IRequestHandler<Taller, Taller>

        public override TallerInfo Update(TallerInfo taller)
        {
            // Only the name and the identifiers are written. Changes to the nested Almacen objects
            // loaded in GetDetail are not saved by this method, so a changed warehouse needs its
            // own AlmacenService save.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = taller.Nombre;
            SPUpdate.Parameters.Add("@IdLocalizacion", DbType.Int32).Value = taller.IdLocalizacion;
            SPUpdate.Parameters.Add("@IdAlmacen", DbType.Int32).Value = taller.IdAlmacen;
            SPUpdate.Parameters.Add("@IdAlmacenRefaccion", DbType.Int32).Value = taller.IdAlmacenRefaccion;
            SPUpdate.Parameters.Add("@IdAlmacenRefaccionUsada", DbType.Int32).Value = taller.IdAlmacenRefaccionUsada;
            SPUpdate.Parameters.Add("@IdTipoServicio", DbType.Int32).Value = taller.IdTipoServicio;

            return base.Update(taller);
        }

        protected override bool ValidateInfo(TallerInfo taller)
        {
            return base.ValidateInfo(taller);
        }

        #endregion

        #region Miembros de IRequestHandler<Guid, Taller>

        public override TallerInfo Create()
        {
            return new TallerInfo();
        }

        #endregion
    }
}
