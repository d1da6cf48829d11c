/*
 * Reads and saves tire positions kept in the LlantasPosiciones table of the Maintenance schema, on
 * top of the generic catalog service. LoadList runs the fxLlantasPosicionesCBO function for one
 * branch, fills a DataTable and maps its rows to LlantaPosicionItem. GetDetail and Update extend
 * the base read and save with the Nombre and IdCuenta columns. Every constructor ends at the
 * three-argument one, which stores the Connection and Transaction that later queries are given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class LlantaPosicionService : CatalogService<LlantaPosicionInfo>
    {
        #region Funciones de Negocio
        /// <summary>
        /// Obtiene la lista de posiciones de llantas
        /// </summary>
        public List<LlantaPosicionItem> LoadList(int idSucursal)
        {
            // Starts empty but is replaced by the mapped rows on success; on any failure the
            // method throws, so this initial list is never what the caller receives.
            var listLLantaPosicion = new List<LlantaPosicionItem>();
            try
            {
                var dtLlantaPosicion = new DataTable();

                var fLlantaPosicion = new FunctionSQL("Maintenance", "fxLlantasPosicionesCBO", Connection, Transaction);
                fLlantaPosicion.Parameters.Add("@idSucursal", DbType.Int32).Value = idSucursal;
                fLlantaPosicion.Fill(dtLlantaPosicion);

                listLLantaPosicion = dtLlantaPosicion.ToList<LlantaPosicionItem>();
            }
            catch (Exception ex)
            {
                // Catches anything thrown while building the function, filling the table or
                // mapping rows, and rethrows it as a BusinessException that keeps the original as
                // its inner exception.
                throw new BusinessException("Error al obtener la lista de posiciones de llanta.", ex);
            }

            return listLLantaPosicion;
        }
        #endregion Funciones de Negocio

        #region Constructores
        /// <summary>
        /// The shorter constructors chain here, e.g. LlantaPosicionService(id) becomes (id, null)
        /// and then (id, null, null), so Connection and Transaction stay null unless the caller
        /// passes them.
        /// </summary>
        public LlantaPosicionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "LlantasPosiciones", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public LlantaPosicionService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null){}

        public LlantaPosicionService(Guid sessionID) : this(sessionID, null){}

        internal LlantaPosicionService() : this(Guid.Empty){}
        #endregion Constructores
        
        #region Métodos y Funciones

        public override void GetDetail(int idLlantaPosicion, LlantaPosicionInfo llantaPosicion, bool checkStatus)
        {
            base.GetDetail(idLlantaPosicion, llantaPosicion, checkStatus);

            // Read after base.GetDetail; the (int) cast throws InvalidCastException if IdCuenta
            // comes back as DBNull or as another numeric type.
            llantaPosicion.Nombre = ItemInfo["Nombre"].ToString();
            llantaPosicion.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override LlantaPosicionInfo Update(LlantaPosicionInfo llantaPosicion)
        {
            // Both columns are added to SPUpdate before base.Update is called, so they are in
            // place when the base save runs.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = llantaPosicion.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = llantaPosicion.IdCuenta;

            return base.Update(llantaPosicion);
        }

        protected override bool ValidateInfo(LlantaPosicionInfo llantaPosicion)
        {
            return base.ValidateInfo(llantaPosicion);
        }

        public override LlantaPosicionInfo Create()
        {
            return new LlantaPosicionInfo();
        }

        #endregion Métodos y Funciones
    }
}
