/*
 * Crew-type catalog service for the Distribution schema's TripulantesTipos table, extending the
 * generic catalog base with Nombre, TipoTripulacion and IdPuesto.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Security = Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion {
    public class TripulanteTipoService : CatalogService<TripulanteTipoInfo> {

        /// <summary>
        /// The two- and one-argument overloads chain here with a null transaction and then also a
        /// null connection. The internal parameterless one further passes Guid.Empty as the
        /// session.
        /// </summary>
        public TripulanteTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Distribution", "TripulantesTipos", sessionID) {
            Connection = connection;
            Transaction = transaction;
        }

        public TripulanteTipoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public TripulanteTipoService(Guid sessionID) : this(sessionID, null) { }

        internal TripulanteTipoService() : this(Guid.Empty) { }

        /// <summary>
        /// IdPuesto is unboxed with a direct int cast, so a DBNull or non-int column throws,
        /// whereas Nombre and TipoTripulacion fall back to empty strings.
        /// </summary>
        public override void GetDetail(int idTripulanteTipo, TripulanteTipoInfo tripulanteTipo, bool checkStatus) {
             base.GetDetail(idTripulanteTipo, tripulanteTipo, checkStatus);
			tripulanteTipo.Nombre = ItemInfo["Nombre"].ToString();
			tripulanteTipo.TipoTripulacion = ItemInfo["TipoTripulacion"].ToString();
			tripulanteTipo.IdPuesto = (int)ItemInfo["IdPuesto"];

		}

        /// <summary>
        /// Parameters are staged on SPUpdate before delegating, covering the same three columns
        /// GetDetail reads.
        /// </summary>
        public override TripulanteTipoInfo Update(TripulanteTipoInfo tripulanteTipo) {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tripulanteTipo.Nombre;
            SPUpdate.Parameters.Add("@TipoTripulacion", DbType.String).Value = tripulanteTipo.TipoTripulacion;
            SPUpdate.Parameters.Add("@IdPuesto", DbType.Int32).Value = tripulanteTipo.IdPuesto;
            return base.Update(tripulanteTipo);
        }

        protected override bool ValidateInfo(TripulanteTipoInfo tripulanteTipo) {
            return base.ValidateInfo(tripulanteTipo);
		}

		public override TripulanteTipoInfo Create() {
			return new TripulanteTipoInfo();
		}
	}
}
