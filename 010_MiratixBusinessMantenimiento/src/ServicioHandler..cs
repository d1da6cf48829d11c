/*
 * Handles maintenance service definitions under "Servicios": it lists the services tied to one
 * order and reads or writes a single service's fields. LoadList queries fxServiciosEquipos with
 * the order id as a string. GetDetail copies seven columns from ItemInfo after the base load, and
 * Update puts the same seven values on SPUpdate before calling the base save. All queries use the
 * Connection and Transaction given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class ServicioService : CatalogService<ServicioInfo>
    {
        #region Miembros de IRequestHandler<X, List<T>>

        /// <summary>
        /// idOrden is sent as a string parameter, unlike the int ids used elsewhere here. The list
        /// starts as null but is returned only after ToList succeeds; on any failure a
        /// BusinessException wrapping the cause is thrown instead.
        /// </summary>
        public List<ServicioItem> LoadList(string idOrden)
        {
            List<ServicioItem> list = null;
            try
            {
                FunctionSQL func = new FunctionSQL("Maintenance", "fxServiciosEquipos", Connection, Transaction);
                func.Parameters.Add("@IdOrden", DbType.String).Value = idOrden;
                DataTable table = new DataTable();
                func.Fill(table);
                list = table.ToList<ServicioItem>();
            }
            catch (Exception exception)
            {
                throw new BusinessException("Error al obtener los servicios.", exception);
            }
            return list;
        }

        #endregion

        #region Constructores

        public ServicioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Servicios", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public ServicioService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public ServicioService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal ServicioService()
            : this(Guid.Empty)
        {
        }

        #endregion

        #region Miembros de IRequestHandler<X, Servicio>

        public override void GetDetail(int idServicio, ServicioInfo servicio, bool checkStatus)
        {
            base.GetDetail(idServicio, servicio, checkStatus);
            servicio.Nombre = ItemInfo["Nombre"].ToString();
            servicio.Descripcion = ItemInfo["Descripcion"].ToString();
            // TiempoEstimado must come back as a decimal. The unboxing cast throws for a double, a
            // float or DBNull, even though those would convert numerically.
            servicio.TiempoEstimado = (decimal)ItemInfo["TiempoEstimado"];
            // The remaining four columns are unboxed as int the same way, so none of them may be
            // DBNull.
            servicio.RecursoNecesario = (int)ItemInfo["RecursoNecesario"];
            servicio.IdServicioTipo = (int)ItemInfo["IdServicioTipo"];
            servicio.IdTipoOrden = (int)ItemInfo["IdTipoOrden"];
            servicio.Frecuencia = (int)ItemInfo["Frecuencia"];
        }

        #endregion

        #region Miembros de IRequestHandler<Servicio, Servicio>

        /// <summary>
        /// Every field that GetDetail reads beyond the base ones is written back here, one
        /// parameter per column. Adding a column therefore means changing both methods.
        /// </summary>
        public override ServicioInfo Update(ServicioInfo servicio)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = servicio.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = servicio.Descripcion;
            // DbType.Decimal matches the decimal read in GetDetail, so the value keeps the same
            // type across a save and reload.
            SPUpdate.Parameters.Add("@TiempoEstimado", DbType.Decimal).Value = servicio.TiempoEstimado;
            SPUpdate.Parameters.Add("@RecursoNecesario", DbType.Int32).Value = servicio.RecursoNecesario;
            SPUpdate.Parameters.Add("@IdServicioTipo", DbType.Int32).Value = servicio.IdServicioTipo;
            SPUpdate.Parameters.Add("@IdTipoOrden", DbType.Int32).Value = servicio.IdTipoOrden;
            SPUpdate.Parameters.Add("@Frecuencia", DbType.Int32).Value = servicio.Frecuencia;

            return base.Update(servicio);
        }

        protected override bool ValidateInfo(ServicioInfo servicio)
        {
            return base.ValidateInfo(servicio);
        }

        #endregion

        #region Miembros de IRequestHandler<Guid, Servicio>

        public override ServicioInfo Create()
        {
            return new ServicioInfo();
        }

        #endregion
    }
}
