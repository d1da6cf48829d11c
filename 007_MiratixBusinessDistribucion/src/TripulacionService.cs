/*
 * Reads and writes crew documents through DocumentService, which is given the header table
 * Tripulaciones, the detail table TripulacionesDet and the column IdTripulacion. GetDetail and
 * Update extend the base header read and write with the crew fields, and UpdateDetail saves one
 * line through TripulacionesDetUPD. DetailNewDocument supplies the starting lines for a new
 * document by crew type and branch. Every call shares the Connection and Transaction given at
 * construction.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Business.Distribucion
{
    public class TripulacionService : DocumentService<TripulacionInfo, TripulacionDetail>
    {
        /// <summary>
        /// Returns the detail lines that fxTripulacionesDet_New proposes for a crew type and
        /// branch, mapped to TripulacionDetail. An empty result gives an empty list, and a failure
        /// becomes a BusinessException.
        /// </summary>
        public List<TripulacionDetail> DetailNewDocument(string tipoTripulacion, int idSucursal)
        {
            List<TripulacionDetail> valePendientes = new List<TripulacionDetail>();

            try
            {
                FunctionSQL func = new FunctionSQL("Distribution", "fxTripulacionesDet_New", Connection, Transaction);
                func.Parameters.Add("@TipoTripulacion", DbType.String).Value = tipoTripulacion;
                func.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;


                DataTable table = func.GetTable();

                valePendientes = DataTableUtils.ToList<TripulacionDetail>(table);


            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener tipos de tripulacion.", ex);
            }

            return valePendientes;
        }


        #region Constructors
        /// <summary>
        /// Stores the connection and transaction. The shorter constructors chain here with null,
        /// and the internal one passes Guid.Empty.
        /// </summary>
        public TripulacionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) :
            base("Distribution", "Tripulaciones", "TripulacionesDet", "DISTRIBUTION_TRIPULACIONES", "IdTripulacion", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public TripulacionService(Guid sessionID, IDbConnection connection) :
            this(sessionID, connection, null)
        {
        }

        public TripulacionService(Guid sessionID) :
            this(sessionID, null)
        {
        }

        internal TripulacionService() :
            this(Guid.Empty)
        {
        }
        #endregion

        public override TripulacionInfo Create()
        {
            return new TripulacionInfo();
        }

        /// <summary>
        /// The base read fills DocInfo first. FechaAfectacion, HoraSalida and HoraLlegada must be
        /// stored as DateTimeOffset, because a plain DateTime would fail the unboxing cast.
        /// </summary>
        public override TripulacionInfo GetDetail(string documentId)
        {
            TripulacionInfo doc = base.GetDetail(documentId);

            doc.FechaAfectacion = (DateTimeOffset)this.DocInfo["FechaAfectacion"];
            doc.IdRuta = (int)this.DocInfo["IdRuta"];
            doc.TipoTripulacion = this.DocInfo["TipoTripulacion"].ToString();
            doc.IdDispositivoCaptura = (int)this.DocInfo["IdDispositivoCaptura"];
            doc.IdVehiculo = (int)this.DocInfo["IdVehiculo"];
            doc.HoraSalida = (DateTimeOffset)(this.DocInfo["HoraSalida"]);
            doc.HoraLlegada = (DateTimeOffset)(this.DocInfo["HoraLlegada"]);

            return doc;
        }

        /// <summary>
        /// The crew fields are put on SPUpdate before base.Update is called, so they are on the
        /// command when the base class uses it.
        /// </summary>
        public override TripulacionInfo Update(TripulacionInfo tripulacion)
        {
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = tripulacion.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdRuta", DbType.Int32).Value = tripulacion.IdRuta;
            SPUpdate.Parameters.Add("@TipoTripulacion", DbType.String).Value = tripulacion.TipoTripulacion;
            SPUpdate.Parameters.Add("@IdDispositivoCaptura", DbType.Int32).Value = tripulacion.IdDispositivoCaptura;
            SPUpdate.Parameters.Add("@IdVehiculo", DbType.Int32).Value = tripulacion.IdVehiculo;
            SPUpdate.Parameters.Add("@HoraSalida", DbType.DateTimeOffset).Value = tripulacion.HoraSalida;
            SPUpdate.Parameters.Add("@HoraLlegada", DbType.DateTimeOffset).Value = tripulacion.HoraLlegada;

            return base.Update(tripulacion);
        }

        public override TripulacionDetail CreateDetail()
        {
            return new TripulacionDetail();
        }

        protected override void UpdateDetail(TripulacionInfo document, TripulacionDetail docDetail)
        {
            StoredProcedure sp = new StoredProcedure("Distribution", "TripulacionesDetUPD", Connection, Transaction);
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            sp.Parameters.Add("@IdTripulacion", DbType.String).Value = document.Identity;
            sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
            sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = docDetail.IdEmpleado;
            sp.Parameters.Add("@IdTripulanteTipo", DbType.Int32).Value = docDetail.IdTripulanteTipo;
            sp.Parameters.Add("@Base", DbType.Boolean).Value = docDetail.Base;
            sp.Execute();
        }

        protected override void ApplyActivity(TripulacionInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "ACTION_TAG")
            { }
        }

        protected override void CancelActivity(TripulacionInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACTION_TAG")
            { }
        }
    }
}
