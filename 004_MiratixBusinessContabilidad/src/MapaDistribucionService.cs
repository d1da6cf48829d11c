/*
 * Loads and saves distribution maps through the catalog base, and fills each map with its detail
 * lines. GetDetail reads the header columns from ItemInfo after the base load, then calls
 * LoadMapaDistribucionDet, which runs one database function and attaches a cached schema to every
 * line. GetByPerfil lists the maps of a policy profile by looking each one up through the cache of
 * a fresh service. All helper services share this instance's connection and transaction, so their
 * reads run inside the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Miratix.Kernel.Business;
using System.Data;
using System.Data.OleDb;
using Miratix.Data;
using Miratix.Kernel.Common;


namespace Miratix.Business.Contabilidad
{
    public class MapaDistribucionService : CatalogService<MapaDistribucionInfo>
    {
		/// <summary>
		/// Returns one detail object per row of the function's result, so an empty result gives an
		/// empty list. Each line's Esquema is taken from the schema cache by its IdEsquema. Any
		/// failure, including one from the schema lookup, is rethrown wrapped in a
		/// BusinessException.
		/// </summary>
		public List<MapaDistribucionDetail> LoadMapaDistribucionDet(int idMapaDistribucion)
		{
            try
            {
                FunctionSQL sp = new FunctionSQL(base.ModuleName, "fxMapasDistribucionesDetLST", base.Connection, base.Transaction);
                sp.Parameters.Add("@IdMapaDistribucuion", DbType.Int32).Value = idMapaDistribucion;

                DataTable t = sp.GetTable();

                List<MapaDistribucionDetail> Details = t.ToList<MapaDistribucionDetail>();

                foreach (var det in Details)
                {
                    // A new schema service is built for each line, with the same session,
                    // connection and transaction.
                    EsquemaService es = new EsquemaService(this.Session.SessionID, this.Connection, this.Transaction);
                    EsquemaInfo ei = es.GetDetailFromCache(det.IdEsquema);
                    det.Esquema = ei;
                }



                return Details;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los detalles del mapa de distribución", ex);
            } 
		}

        /// <summary>
        /// Keeps the row order of the function result; for example, rows with ids 7 and 3 give map
        /// 7 then map 3. A BusinessException from a lookup passes through unchanged, and other
        /// errors are wrapped.
        /// </summary>
        public List<MapaDistribucionInfo> GetByPerfil(int idPerfilPoliza)
        {
            try
            {
                List<MapaDistribucionInfo> infoList = new List<MapaDistribucionInfo>();
                FunctionSQL f = new FunctionSQL(base.ModuleName, "fxMapasDistribucionesByPerfil", base.Connection, base.Transaction);
                f.Parameters.Add("@IdPolizaPerfil", DbType.Int32).Value = idPerfilPoliza;

                DataTable t = f.GetTable();

                foreach (DataRow r in t.Rows)
                {
                    // The unboxing cast throws if the column holds DBNull.
                    int id = (int)r["IdMapaDistribucion"];
                    MapaDistribucionService mf = new MapaDistribucionService(this.Session.SessionID, this.Connection, this.Transaction);
                    MapaDistribucionInfo mapa = mf.GetDetailFromCache(id);
                    infoList.Add(mapa);
                }

                return infoList;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información", ex);
            }
        }

        public MapaDistribucionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "MapasDistribuciones", sessionID)
		{
			base.Connection = connection;
			base.Transaction = transaction;
		}

		public MapaDistribucionService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null) { }

		public MapaDistribucionService(Guid sessionID)
			: this(sessionID, null) { }

		internal MapaDistribucionService()
			: this(Guid.Empty) { }

		public override void GetDetail(int idMapaDistribucion, MapaDistribucionInfo mapaDistribucion, bool checkStatus)
		{
			// ItemInfo is read only after this call, so it must come first.
			base.GetDetail(idMapaDistribucion, mapaDistribucion, checkStatus);

			mapaDistribucion.Nombre = this.ItemInfo["Nombre"].ToString();
			mapaDistribucion.IdPolizaPerfil = (int)this.ItemInfo["IdPolizaPerfil"];
			mapaDistribucion.Concepto = this.ItemInfo["Concepto"].ToString();
			mapaDistribucion.CodeConcepto = this.ItemInfo["CodeConcepto"].ToString();
            mapaDistribucion.IdEsquema = (int)this.ItemInfo["IdEsquema"];

			// Details is replaced on every load with the lines currently in the database.
			mapaDistribucion.Details = LoadMapaDistribucionDet(idMapaDistribucion);
		}

		public override MapaDistribucionInfo Update(MapaDistribucionInfo mapaDistribucion)
		{
			// Parameters go on SPUpdate before base.Update runs; the details list is not sent by
			// this method.
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = mapaDistribucion.Nombre;
			this.SPUpdate.Parameters.Add("@IdPolizaPerfil", DbType.Int32).Value = mapaDistribucion.IdPolizaPerfil;
			this.SPUpdate.Parameters.Add("@Concepto", DbType.String).Value = mapaDistribucion.Concepto;
			this.SPUpdate.Parameters.Add("@CodeConcepto", DbType.String).Value = mapaDistribucion.CodeConcepto;
			this.SPUpdate.Parameters.Add("@IdEsquema", DbType.Int32).Value = mapaDistribucion.IdEsquema;

			return base.Update(mapaDistribucion);
		}

		protected override bool ValidateInfo(MapaDistribucionInfo mapaDistribucion)
		{
			return base.ValidateInfo(mapaDistribucion);
		}

		public override MapaDistribucionInfo Create()
		{
			return new MapaDistribucionInfo();
		}
    }
}
