using System;
using System.Collections.Generic;
using System.Data;

using Miratix.Business.Contabilidad;
using Miratix.Business.Tesoreria;
using Miratix.Business.Inventario;

using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

using Miratix.Data;

namespace Miratix.Business.Compras
{
    /// <summary>
    /// Service for requisition group documents. Header fields are read and written here; the shared
    /// load, save and activity flow lives in the DocumentService base.
    /// </summary>
    public class GrupoRequisicionesService : DocumentService<GrupoRequisicionesInfo, GrupoRequisicionesDetail>
    {
		/// <summary>
		/// When a connection and transaction are passed, every nested service created here joins
		/// that same transaction.
		/// </summary>
		public GrupoRequisicionesService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Purchasing", "GrupoRequisiciones", "", "PURCHASING_REQ_GROUP", "IdGrupoRequisiciones", sessionID)
		{
			this.Connection = connection;
			this.Transaction = transaction;
		}

		public GrupoRequisicionesService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null)
		{ }

		public GrupoRequisicionesService(Guid sessionID)
			: this(sessionID, null)
		{ }

		internal GrupoRequisicionesService()
			: this(Guid.Empty)
		{ }

        public override GrupoRequisicionesInfo Create()
        {
            return new GrupoRequisicionesInfo();
        }

        public override GrupoRequisicionesInfo GetDetail(string documentId)
        {
			// The base call fills DocInfo. The typed reads below depend on it, so they must come
			// after this line.
			GrupoRequisicionesInfo grupoRequisiciones = base.GetDetail(documentId);

			// These casts throw if a column is DBNull, so the stored row must hold a value in each
			// of these columns.
			grupoRequisiciones.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
			grupoRequisiciones.IdDepartamento = (int)DocInfo["IdDepartamento"];
			grupoRequisiciones.IdPresupuesto = DocInfo["IdPresupuesto"].ToString();
			grupoRequisiciones.FechaPresupuesto = (DateTime)DocInfo["FechaPresupuesto"];
			grupoRequisiciones.Descripcion = DocInfo["Descripcion"].ToString();
            grupoRequisiciones.Notas = DocInfo["Notas"].ToString();

            // An empty budget id means no budget is linked. Presupuesto then stays unset and
            // callers must allow for that.
            if (grupoRequisiciones.IdPresupuesto != string.Empty)
            {
                PresupuestosService presupuesto = new PresupuestosService(this.SessionID, this.Connection, this.Transaction);

                grupoRequisiciones.Presupuesto = presupuesto.GetDetail(grupoRequisiciones.IdPresupuesto);
            }

            return grupoRequisiciones;
        }

        public override GrupoRequisicionesInfo Update(GrupoRequisicionesInfo grupoRequisiciones)
        {
			// Parameters are added before base.Update runs the procedure. Adding them after that
			// call would leave them unsent.
			this.SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = grupoRequisiciones.FechaAfectacion;
			this.SPUpdate.Parameters.Add("@IdDepartamento", DbType.Int32).Value = grupoRequisiciones.IdDepartamento;
			this.SPUpdate.Parameters.Add("@IdPresupuesto", DbType.String).Value = grupoRequisiciones.IdPresupuesto;
			this.SPUpdate.Parameters.Add("@FechaPresupuesto", DbType.DateTime).Value = grupoRequisiciones.FechaPresupuesto;
			this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = grupoRequisiciones.Descripcion;
			this.SPUpdate.Parameters.Add("@Notas", DbType.String).Value = grupoRequisiciones.Notas;

			return base.Update(grupoRequisiciones);
        }

        public override GrupoRequisicionesDetail CreateDetail()
        {
            return new GrupoRequisicionesDetail();
        }

        /// <summary>
        /// Only the requisition id and date are sent for each line. The group's own identity is not
        /// passed here.
        /// </summary>
        protected override void UpdateDetail(GrupoRequisicionesInfo document, GrupoRequisicionesDetail docDetail)
        {
            StoredProcedure sp = new StoredProcedure("Purchasing", "GruposRequisicionesDetUPD", this.Connection, this.Transaction);

            sp.Parameters.Add("@IdRequisicion", DbType.String).Value = docDetail.IdRequisicion;
            sp.Parameters.Add("@FechaRequisicion", DbType.DateTime).Value = docDetail.FechaRequisicion;
            sp.Parameters.Add("@IdGrupoRequisiciones", DbType.String).Value = document.Identity;

            sp.Execute();
        }

        protected override void ApplyActivity(GrupoRequisicionesInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            // No work is tied to this tag yet, so applying any activity leaves the data unchanged.
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }

        protected override void CancelActivity(GrupoRequisicionesInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            {
            }
        }
    }
}
