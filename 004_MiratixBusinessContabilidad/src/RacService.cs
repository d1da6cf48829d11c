/*
 * Maintains Rac records of the Accounting RacTit catalog through the catalog base, and their
 * movement lines through separate detail commands. GetDetail loads the header through the base and
 * then appends lines read from fxRacTitDetail. Update saves the header first and then applies line
 * changes by tracking state, running every deletion before any addition or edit. CreateMovimiento
 * builds a line from JSON without touching the database. Every command uses the connection and
 * transaction given to the constructor, so line writes join the caller's transaction.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Data;
using Newtonsoft.Json;

namespace Miratix.Business.Contabilidad
{
    public class RacService : CatalogService<RacInfo>
    {

        #region Constructor
        public RacService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Accounting", "RacTit", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public RacService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public RacService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal RacService()
            : this(Guid.Empty)
        {
        }

        #endregion

        /// <summary>
        /// The base fills ItemInfo before the casts read from it. fillMovimientos appends to the
        /// list already on rac, so the lines are added after any that list holds.
        /// </summary>
        public override void GetDetail(int idRac, RacInfo rac, bool checkStatus)
        {
            base.GetDetail(idRac, rac, checkStatus);
            rac.Nombre = this.ItemInfo["Nombre"].ToString();
            rac.IdPolizaPerfil = (int)this.ItemInfo["IdPolizaPerfil"];
            fillMovimientos(idRac, rac);
        }

        /// <summary>
        /// The header parameters must be on SPUpdate before base.Update runs it.
        /// </summary>
        public override RacInfo Update(RacInfo rac)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = rac.Nombre;
            SPUpdate.Parameters.Add("@IdPolizaPerfil", DbType.Int32).Value = rac.IdPolizaPerfil;
            // Lines are written against the header returned here, so @IdRacTit carries that
            // header's Identity.
            RacInfo racInDB = base.Update(rac);

            try
            {
                foreach (MovimientoItem docDetail in rac.Movimientos)
                {
                    // Only lines with a positive ID are deleted. A line added and then deleted
                    // before saving still has ID 0 and has no row to remove, so it is skipped.
                    if (docDetail.State == "DELETED" && docDetail.ID > 0)
                    {
                        DeleteMovimiento(racInDB, docDetail);
                    }
                }

                // This second pass runs after every deletion. Lines in any other state are left
                // untouched.
                foreach (MovimientoItem detail in rac.Movimientos)
                {
                    if (detail.State == "ADDED" || detail.State == "MODIFIED")
                    {
                        UpdateMovimiento(racInDB, detail);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure on any line is wrapped here. The header update above has already run,
                // so whether it is kept depends on the caller's transaction.
                throw new BusinessException("Error al actualizar el detalle de los Movimientos", ex);
            }

            return racInDB;
        }

        protected override bool ValidateInfo(RacInfo rac)
        {
            return base.ValidateInfo(rac);
        }

        public override RacInfo Create()
        {
            return new RacInfo();
        }
        #region Private Methods
        /// <summary>
        /// Obtiene los detalles del Rac por medio de una función.
        /// </summary>
        /// <param name="idRac">ID del Rac actual.</param>
        /// <param name="info">Campo destino.</param>
        private void fillMovimientos(int idRac, RacInfo info)
        {
            // Runs on the service's own connection and transaction, so it works inside a caller's
            // open transaction.
            FunctionSQL fProducts = new FunctionSQL("Accounting", "fxRacTitDetail", this.Connection, this.Transaction);
            fProducts.Parameters.Add("@IdRacTit", DbType.Int32).Value = idRac;
            DataTable dataInfo = fProducts.GetTable();

            foreach (DataRow row in dataInfo.Rows)
            {
                MovimientoItem detail = new MovimientoItem(base.SessionID);

                // Direct casts: any NULL in these columns throws instead of falling back to a
                // default value.
                detail.ID = (int)row["ID"];
                detail.IdCuenta = (int)row["IdCuenta"];
                detail.IdEntidad = (int)row["IdEntidad"];
                detail.IdImporte = (int)row["IdImporte"];
                detail.Orden = (int)row["Orden"];
                detail.Afectador = (string)row["Afectador"];
                detail.TipoRenglon = (string)row["TipoRenglon"];
                detail.Rojo = (bool)row["Rojo"];

                info.Movimientos.Add(detail);
            }
        }

        /// <summary>
        /// stored procedure para eliminar un detalle de acuerdo con la información definida en InfoDocumento.
        /// </summary>
        /// <param name="rac">Rac principal</param>
        /// <param name="docDetail">Información del detalle del Movimiento a eliminar</param>
        private void DeleteMovimiento(RacInfo rac, MovimientoItem docDetail)
        {
            // Calls the procedure by its schema-qualified name, which is why CommandType is set to
            // StoredProcedure.
            DbCommand comm = new DbCommand("Accounting.RacDetDEL", this.Connection, this.Transaction);
            comm.CommandType = System.Data.CommandType.StoredProcedure;

            comm.Parameters.Add("@IdRacTit", DbType.Int32).Value = rac.Identity;
            comm.Parameters.Add("@ID", DbType.Int32).Value = docDetail.ID;
            comm.ExecuteNonQuery();
        }

        /// <summary>
        /// stored procedure para agregar/actualizar un detalle de acuerdo con la información definida en Movimiento.
        /// </summary>
        /// <param name="rac">Rac principal</param>
        /// <param name="detail">Información del detalle del Movimiento para guardar</param>
        private void UpdateMovimiento(RacInfo rac, MovimientoItem detail)
        {
            StoredProcedure spRacDetail = new StoredProcedure("Accounting", "RacDetUPD", this.Connection, this.Transaction);
            // @ID is sent as an input-output parameter carrying the line's current id, which is 0
            // for a line that has not been saved yet.
            spRacDetail.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = detail.ID;
            spRacDetail.Parameters.Add("@IdRacTit", DbType.Int32).Value = rac.Identity;
            spRacDetail.Parameters.Add("@IdCuenta", DbType.Int32).Value = detail.IdCuenta;
            spRacDetail.Parameters.Add("@IdEntidad", DbType.Int32).Value = detail.IdEntidad;
            spRacDetail.Parameters.Add("@IdImporte", DbType.Int32).Value = detail.IdImporte;
            spRacDetail.Parameters.Add("@Afectador", DbType.String).Value = detail.Afectador;
            spRacDetail.Parameters.Add("@TipoRenglon", DbType.String).Value = detail.TipoRenglon;
            spRacDetail.Parameters.Add("@Orden", DbType.Int32).Value = detail.Orden;
            spRacDetail.Parameters.Add("@Rojo", DbType.Boolean).Value = detail.Rojo;
            spRacDetail.Execute();
        }

        #endregion

        #region Public methods
        public MovimientoItem CreateMovimiento(string json) 
        {
            // Json.NET returns null for the JSON literal null, so callers may get a null item.
            MovimientoItem item = JsonConvert.DeserializeObject<MovimientoItem>(json);

            return item;
        }



        #endregion
    }
}
