/*
 * Data access for inventory areas. Most methods call a stored procedure or a table-valued function
 * named under "Inventory" on the connection given to the constructor, and wrap any failure in a
 * BusinessException. Writes and LoadTurnos also pass the constructor's transaction. Reads fill a
 * new DataTable or map rows to TurnoItem and CorteInfo objects, while writes send one call per
 * item or per table row. The catalog overrides tie an area to its turnos: GetDetail loads them,
 * and Update rewrites them after the base update. Nothing here opens, commits or closes the
 * connection, so the caller owns its lifetime and the transaction's.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;
using System.Collections.Generic;


namespace Miratix.Business.Inventario
{
    /// <summary>
    /// A catalog service for AreaInfo, bound to the "Inventory"/"Areas" catalog by the base
    /// constructor call further down.
    /// </summary>
    public class AreaService : CatalogService<AreaInfo>
    {
        /// <summary>
        /// Inserts a user-area link. It passes Transaction, so the insert commits or rolls back
        /// with the caller's transaction.
        /// </summary>
        public void AddUser(int idArea, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "AreaUsuarioINS", Connection, Transaction);
                sp.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al agregar el usuario al Area.", err);
            }
        }

        public void RemoveUser(int idArea, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "AreaUsuarioDEL", Connection, Transaction);
                sp.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al eliminar el usuario del Area.", err);
            }
        }

        public DataTable LoadAreaAccess(int IdArea)
        {
            DataTable dtData = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxAreaUsuarios", Connection);
                function.Parameters.Add("@IdArea", DbType.Int32).Value = IdArea;
                function.Fill(dtData);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al obtener datos de AreaUsuarios.", err);
            }
            return dtData;
        }


        /// <summary>
        /// The two LoadAlmacenes overloads query different functions: this one sends both the area
        /// and the user, while the next one sends only the area.
        /// </summary>
        public DataTable LoadAlmacenes(int idArea, int idUsuario)
        {
            DataTable dtAreas = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxAlmacenesByUsuario", Connection);
                function.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                function.Fill(dtAreas);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de almacenes.", err);
            }
            return dtAreas;
        }

        public DataTable LoadAlmacenes(int idArea)
        {
            DataTable dtAreas = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxAlmacenesAreaLST", Connection);
                function.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
                function.Fill(dtAreas);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de almacenes.", err);
            }
            return dtAreas;
        }

        /// <summary>
        /// Obtiene una lista de almacenes para iniciar un nuevo Inventario, el almacen no debe tener ningún insumo con inventario diferente de cero.
        /// </summary>
        /// <param name="idArea">Id del Area</param>
        /// <returns>DataTable que contiene la lista de almacenes.</returns>
        public DataTable LoadAlmacenesReqInventario(int idArea)
        {
            DataTable dtAreas = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxAlmacenesReqInventarioLST", Connection);
                function.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
                function.Fill(dtAreas);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de almacenes.", err);
            }
            return dtAreas;
        }

        public DataTable LoadList(int idSucursal, int idUsuario)
        {
            DataTable dtAreas = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxAreasByUsuario", Connection);
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                function.Fill(dtAreas);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de áreas.", err);
            }
            return dtAreas;
        }

        public DataTable LoadList(int idSucursal)
        {
            DataTable dtAreas = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxAreasCBO", Connection);
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = 0;
                function.Fill(dtAreas);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de áreas.", err);
            }
            return dtAreas;
        }

        /// <summary>
        /// Unlike the other reads, this one passes Transaction, so it runs inside the caller's
        /// transaction when GetDetail or Update use it.
        /// </summary>
        public List<TurnoItem> LoadTurnos(int idArea)
        {
            // This null is either replaced by the list that DataTableUtils.ToList maps from the
            // rows, or an exception is thrown, so the method never returns it.
            List<TurnoItem> turnos = null;
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxTurnosAreasLST", Connection, Transaction);
                function.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
                DataTable dt = function.GetTable();
                turnos = DataTableUtils.ToList<TurnoItem>(dt);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar los turnos de área.", err);
            }
            return turnos;

        }

        public DataTable LoadTurnosCorte(int idArea)
        {
            DataTable dtData = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxTurnosAreasCBO", Connection);
                function.Parameters.Add("@idArea", DbType.Int32).Value = idArea;
                function.Fill(dtData);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar los turnos de área.", err);
            }
            return dtData;
        }

        /// <summary>
        /// Replaces the area's turno set. TurnosAreasDEL runs first, then TurnosAreasUPD runs once
        /// for each item with Selected true. For example, three turnos with two selected produce
        /// one delete and two update calls, and none selected means only the delete runs. A null
        /// list makes FindAll throw after the delete has run, and the error is wrapped like any
        /// other.
        /// </summary>
        public void UpdateTurnos(int idArea, List<TurnoItem> turnos)
        {
            try
            {
                StoredProcedure spd = new StoredProcedure("Inventory", "TurnosAreasDEL", Connection, Transaction);
                spd.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
                spd.Execute();
                turnos.FindAll(delegate(TurnoItem t){ return t.Selected;}).ForEach(delegate(TurnoItem t)
                {
                    StoredProcedure sp = new StoredProcedure("Inventory", "TurnosAreasUPD", Connection, Transaction);
                    sp.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
                    sp.Parameters.Add("@IdTurno", DbType.Int32).Value = t.IdTurno;
                    // Sent as 1 for every selected turno, whatever its position in the list.
                    sp.Parameters.Add("@Secuencia", DbType.Int32).Value = 1;
                    sp.Execute();               
                });
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al actualizar turnos.", err);
            }

        }

        /// <summary>
        /// Copies columns of the fetched rows into CorteInfo's internal fields. Each row overwrites
        /// the previous one, so with several rows the last one wins, and with none the CorteInfo
        /// keeps its defaults. Each cast needs the column to hold exactly that type; a DBNull makes
        /// the cast throw, and the caller wraps it in a BusinessException.
        /// </summary>
        private void FillCorte(DataTable dtCorte, CorteInfo Corte)
        {
            foreach (DataRow row in dtCorte.Rows)
            {
                Corte._FechaApertura = (DateTimeOffset)row["FechaApertura"];
                Corte._FechaCierre = (DateTimeOffset)row["FechaCierre"];
                Corte._IdArea = (Int32)row["IdArea"];
                Corte._IdCorte = (Guid)row["IdCorte"];
                Corte._IdTurno = (Int32)row["IdTurno"];
                Corte._IdUsuarioApertura = (Int32)row["IdUsuarioApertura"];
                Corte._IdUsuarioCierre = (Int32)row["IdUsuarioCierre"];
                Corte._Turno = (String)row["Turno"];
            }
        }
    

        /// <summary>
        /// Loads one corte by id. It shares FillCorte with LoadCorteActual, so both return a
        /// default CorteInfo when the function yields no row.
        /// </summary>
        public CorteInfo LoadCorte(Guid idCorte)
        {
            CorteInfo corteInfo = new CorteInfo();
            DataTable dtCorte = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxCorteSEL", Connection);
                function.Parameters.Add("@IdCorte", DbType.Guid).Value = idCorte;
                function.Fill(dtCorte);
                FillCorte(dtCorte, corteInfo);

               
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al obtener datos del corte actual.", err);
            }
            return corteInfo;
        }

        /// <summary>
        /// Same as LoadCorte, but the corte is looked up by area through fxCorteAreaSEL.
        /// </summary>
        public CorteInfo LoadCorteActual(int idArea)
        {
            CorteInfo corteInfo = new CorteInfo();
            DataTable dtCorte = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxCorteAreaSEL", Connection);
                function.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
                function.Fill(dtCorte);
                FillCorte(dtCorte, corteInfo);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al obtener datos del corte actual.", err);
            }
            return corteInfo;
        }

        public void AbrirCorte(int idArea, int idTurno, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "CortesINS", Connection, Transaction);
                sp.Parameters.Add("@IdArea", DbType.Int32).Value = idArea;
                sp.Parameters.Add("@IdTurno", DbType.Int32).Value = idTurno;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = idUsuario;
                sp.Execute();
                // Runs only after Execute succeeds, since an exception from the procedure skips
                // it.
                ClearCache(idArea);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al intentar abrir el corte.", err);
            }
        }

        /// <summary>
        /// Closes the corte with ajustarInventario sent through a Byte-typed parameter, inside the
        /// caller's transaction.
        /// </summary>
        public void CerrarCorte(Guid idCorte, bool ajustarInventario, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Inventory", "CerrarCorte", Connection, Transaction);
                sp.Parameters.Add("@IdCorte", DbType.Guid).Value = idCorte;
                sp.Parameters.Add("@AjustarInventario", DbType.Byte).Value = ajustarInventario;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al intentar cerrar el corte.", err);
            }
        }
 
        public DataTable CargarInventarioFisico(int idAlmacen)
        {
            DataTable dtData = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxInventarioFisicoLST", Connection);
                function.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                function.Fill(dtData);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar el inventario", err);
            }
            return dtData;
        }

        public void GuardarInventarioFisico(Guid idCorte, int idAlmacen, DataTable inventarioFisico)
        {
            try
            {
                foreach (DataRow info in inventarioFisico.Rows)
                {
                    StoredProcedure sp = new StoredProcedure("Inventory", "InventarioFisicoUPD", Connection, Transaction);
                    sp.Parameters.Add("@IdCorte", DbType.Guid).Value = idCorte;
                    sp.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                    sp.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = info["IdArticuloStock"];
                    sp.Parameters.Add("@Teorico", DbType.Decimal).Value = info["CantidadT"];
                    sp.Parameters.Add("@Fisico", DbType.Decimal).Value = info["CantidadF"];

                    sp.Execute();
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al guardad el inventario fisíco.", err);
            }
        }





        public DataTable LoadAdminAccessByUser(int idSucursal, int idUsuario)
        {
            DataTable dtAreas = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("Inventory", "fxAreaAdminAccessByUser", Connection);
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                function.Fill(dtAreas);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de áreas.", err);
            }
            return dtAreas;
        }

        /// <summary>
        /// Pushes accesosTable through a DataAdapter whose UpdateCommand calls AreaAdminAccessUPD.
        /// The command sends the fixed user id, plus IdArea and Acceso, which are named as source
        /// columns of each row. The method either returns true or throws.
        /// </summary>
        public bool SaveAdminAccess(int idUsuario, DataTable accesosTable)
        {
            try
            {
                Miratix.Data.DbCommand command = new Miratix.Data.DbCommand("Inventory.AreaAdminAccessUPD", Connection, Transaction);
                command.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = idUsuario;
                command.Parameters.Add("@IdArea", System.Data.DbType.Int32, "IdArea");
                command.Parameters.Add("@Acceso", System.Data.DbType.Boolean, "Acceso");

                // Needed because the command text is a procedure name, not a SQL statement.
                command.CommandType = CommandType.StoredProcedure;
                Miratix.Data.DataAdapter adapter = new Miratix.Data.DataAdapter();
                adapter.UpdateCommand = command;
                adapter.Update(accesosTable);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al guardar los accesos a las áreas.", err);
            }
            return true;
        }
        

        /// <summary>
        /// Keeps the given connection and transaction for every method. The shorter constructors
        /// chain here with null for what they omit, and the internal one also passes Guid.Empty as
        /// the session.
        /// </summary>
        public AreaService(Guid sessionID,IDbConnection connection,IDbTransaction transaction): base("Inventory", "Areas", sessionID)
        {
			Connection = connection;
			Transaction = transaction;
        }

		public AreaService(Guid sessionID,IDbConnection connection): this(sessionID, connection, null){ }

		public AreaService(Guid sessionID) : this(sessionID, null) { }

        /// <summary>
        /// Called by AreaFacade's constructor to give the base facade a service without a session
        /// or connection.
        /// </summary>
        internal AreaService() : this (Guid.Empty) { }

		/// <summary>
		/// After the base call, reads IdCorteActual and Nombre from ItemInfo, then loads the turnos
		/// on the same connection and transaction. Guid.Parse needs the IdCorteActual text to be a
		/// valid GUID, otherwise it throws FormatException, and no BusinessException wrapping
		/// happens here.
		/// </summary>
		public override void GetDetail(int IdArea, AreaInfo area, bool checkStatus)
		{           
			base.GetDetail (IdArea, area, checkStatus);
			area._IdCorteActual = Guid.Parse(ItemInfo["IdCorteActual"].ToString());
			area.Nombre = ItemInfo["Nombre"].ToString();
            area.Turnos = LoadTurnos(IdArea);
		}

		/// <summary>
		/// Adds Nombre and IdCuenta to SPUpdate before base.Update, then rewrites the turnos using
		/// the Identity of the returned AreaInfo. The returned object gets the caller's Turnos list
		/// itself, the same reference, not a copy.
		/// </summary>
		public override AreaInfo Update (AreaInfo area)
		{
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = area.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = area.IdCuenta;
            AreaInfo areaUpd = base.Update(area);
            UpdateTurnos(areaUpd.Identity, area.Turnos);
            areaUpd.Turnos = area.Turnos;
			return areaUpd;
		}

		/// <summary>
		/// Only an exactly empty Nombre is rejected here. A new AreaInfo starts with an empty name,
		/// so it fails until Nombre is set, and the remaining checks come from the base
		/// ValidateInfo.
		/// </summary>
		protected override bool ValidateInfo(AreaInfo info)
		{
			if (info.Nombre == string.Empty)
                throw new BusinessException("El nombre del Area es un campo requerido.");
			return base.ValidateInfo (info);
		}

		/// <summary>
		/// Gives the base class a fresh AreaInfo with an empty name, IdCuenta 0 and an empty turno
		/// list.
		/// </summary>
		public override AreaInfo Create ()
		{
			return new AreaInfo ();
		}
	}
}
