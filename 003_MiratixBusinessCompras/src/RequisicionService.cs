/*
 * Loads and saves requisitions through the generic DocumentService, configured with schema
 * Purchasing, table Requisiciones, document type PURCHASING_REQ and key column IdRequisicion.
 * GetDetail lets the base load the header into DocInfo and then copies the requisition's own
 * fields. Update adds those fields to SPUpdate before the base save. CreateDetail returns a blank
 * RequisicionDetail only to satisfy the base's generic type.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;

namespace Miratix.Business.Compras
{
    /// <summary>
    /// Servicio de los documentos de requisición. La requisición lleva su artículo o servicio, la
    /// cantidad y las referencias en el encabezado, por eso no tiene tabla de detalle; la carga, el
    /// guardado y el flujo de actividades son los de la base DocumentService.
    /// </summary>
    public class RequisicionService : DocumentService<RequisicionInfo, RequisicionDetail>
    {
        /// <summary>
        /// The connection and transaction are stored for every command. The shorter constructors
        /// pass null for what they lack.
        /// </summary>
        public RequisicionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Purchasing", "Requisiciones", "", "PURCHASING_REQ", "IdRequisicion", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public RequisicionService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        public RequisicionService(Guid sessionID)
            : this(sessionID, null)
        { }

        internal RequisicionService()
            : this(Guid.Empty)
        { }

        public override RequisicionInfo Create()
        {
            return new RequisicionInfo();
        }

        public override RequisicionInfo GetDetail(string documentId)
        {
            RequisicionInfo requisicion = base.GetDetail(documentId);

            // IdGrupoRequisiciones, IdPresupuesto and IdOrden are read with ToString, so a DBNull
            // becomes an empty string. The int and decimal fields are cast directly and throw
            // InvalidCastException on DBNull.
            requisicion.IdGrupoRequisiciones = DocInfo["IdGrupoRequisiciones"].ToString();
            requisicion.IdTipoRequisicion = (int)DocInfo["IdTipoRequisicion"];
            requisicion.IdCentral = (int)DocInfo["IdCentral"];
            requisicion.IdDepartamento = (int)DocInfo["IdDepartamento"];
            requisicion.IdCentroRecepcion = (int)DocInfo["IdCentroRecepcion"];
            requisicion.IdCentroCosto = (int)DocInfo["IdCentroCosto"];
            requisicion.IdPresupuesto = DocInfo["IdPresupuesto"].ToString();
            requisicion.IdCategoriaPresupuestal = (int)DocInfo["IdCategoriaPresupuestal"];
            requisicion.IdArticulo = (int)DocInfo["IdArticulo"];
            requisicion.IdServicio = (int)DocInfo["IdServicio"];
            requisicion.Cantidad = (decimal)DocInfo["Cantidad"];
            // Update does not send Recibido, Entregado, IdOrden or FechaOrden, so these values are
            // only read here.
            requisicion.Recibido = (decimal)DocInfo["Recibido"];
            requisicion.Entregado = (decimal)DocInfo["Entregado"];
            requisicion.IdUnidadMedida = (int)DocInfo["IdUnidadMedida"];
            requisicion.IdOrden = DocInfo["IdOrden"].ToString();
            // FechaOrden is the only field checked for DBNull. When it is null, the value
            // RequisicionInfo starts with is kept.
            if (DocInfo["FechaOrden"] != DBNull.Value)
                requisicion.FechaOrden = (DateTime)DocInfo["FechaOrden"];
            requisicion.Observaciones = DocInfo["Observaciones"].ToString();

            return requisicion;
        }

        public override RequisicionInfo Update(RequisicionInfo requisicion)
        {
            // The parameters are added before base.Update is called, and their names must match
            // the ones the base's update procedure expects.
            this.SPUpdate.Parameters.Add("@IdGrupoRequisiciones", DbType.String).Value = requisicion.IdGrupoRequisiciones;
            this.SPUpdate.Parameters.Add("@IdTipoRequisicion", DbType.Int32).Value = requisicion.IdTipoRequisicion;
            this.SPUpdate.Parameters.Add("@IdCentral", DbType.Int32).Value = requisicion.IdCentral;
            this.SPUpdate.Parameters.Add("@IdDepartamento", DbType.Int32).Value = requisicion.IdDepartamento;
            this.SPUpdate.Parameters.Add("@IdCentroRecepcion", DbType.Int32).Value = requisicion.IdCentroRecepcion;
            this.SPUpdate.Parameters.Add("@IdCentroCosto", DbType.Int32).Value = requisicion.IdCentroCosto;
            this.SPUpdate.Parameters.Add("@IdPresupuesto", DbType.String).Value = requisicion.IdPresupuesto;
            this.SPUpdate.Parameters.Add("@IdCategoriaPresupuestal", DbType.Int32).Value = requisicion.IdCategoriaPresupuestal;
            this.SPUpdate.Parameters.Add("@IdArticulo", DbType.Int32).Value = requisicion.IdArticulo;
            this.SPUpdate.Parameters.Add("@IdServicio", DbType.Int32).Value = requisicion.IdServicio;
            this.SPUpdate.Parameters.Add("@Cantidad", DbType.Decimal).Value = requisicion.Cantidad;
            this.SPUpdate.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = requisicion.IdUnidadMedida;
            this.SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = requisicion.Observaciones;

            return base.Update(requisicion);
        }

        public override RequisicionDetail CreateDetail()
        {
            return new RequisicionDetail();
        }

        /// <summary>
        /// La requisición guarda sus datos en el encabezado: no hay renglones de detalle que escribir.
        /// </summary>
        protected override void UpdateDetail(RequisicionInfo document, RequisicionDetail docDetail)
        {
        }
    }
}
