/*
 * Reads and saves pieces kept in the Piezas table, each linked to one Equipo and one Refaccion.
 * GetDetail reads the piece's columns and then fills pieza.Equipo and pieza.Refaccion through
 * EquipoService and RefaccionService on the same session, connection and transaction. Update saves
 * a linked object only when its id is 0, takes the returned Identity, then binds the piece columns
 * and calls the base save. ValidateInfo throws for a piece whose Equipo or Refaccion has
 * ServicioTipo.Desconocido, which is why LlantaService sets both to Automotriz before saving a
 * tire's piece.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
    public class PiezaService : CatalogService<PiezaInfo>
    {
        #region Constructores
        /// <summary>
        /// The shorter constructors chain here, e.g. PiezaService(id) becomes (id, null, null); the
        /// base is given schema Maintenance and table Piezas.
        /// </summary>
        public PiezaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Maintenance", "Piezas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public PiezaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null){}

        public PiezaService(Guid sessionID) : this(sessionID, null){}

        internal PiezaService() : this(Guid.Empty){}
        #endregion Constructores
        
        #region Métodos y Funciones

        public override void GetDetail(int idPieza, PiezaInfo pieza, bool checkStatus)
        {
            base.GetDetail(idPieza, pieza, checkStatus);

            pieza.IdEquipo = (int)ItemInfo["IdEquipo"];
            pieza.IdRefaccion = (int)ItemInfo["IdRefaccion"];
            pieza.IdArticuloStock = (int)ItemInfo["IdArticuloStock"];
            // The DateTime casts throw InvalidCastException on DBNull, so every date column here,
            // FechaBaja included, must hold a value for GetDetail to finish.
            pieza.FechaCompra = (DateTime)ItemInfo["FechaCompra"];
            pieza.FechaColocacion = (DateTime)ItemInfo["FechaColocacion"];
            pieza.IdEquipoOrigen = (int)ItemInfo["IdEquipoOrigen"];
            pieza.Instalada = (bool)ItemInfo["Instalada"];
            pieza.FechaUltimaRevision = (DateTime)ItemInfo["FechaUltimaRevision"];
            pieza.Baja = (bool)ItemInfo["Baja"];
            pieza.FechaBaja = (DateTime)ItemInfo["FechaBaja"];
            pieza.IdCausaBaja = (int)ItemInfo["IdCausaBaja"];

            // Equipo and Refaccion are filled in place with checkStatus false, so a PiezaInfo must
            // already hold both objects.
            var equipo = new EquipoService(SessionID, Connection, Transaction);
            equipo.GetDetail(pieza.IdEquipo, pieza.Equipo, false);

            var refaccion = new RefaccionService(SessionID, Connection, Transaction);
            refaccion.GetDetail(pieza.IdRefaccion, pieza.Refaccion, false);
        }

        public override PiezaInfo Update(PiezaInfo pieza)
        {
            // A non-zero IdEquipo is kept as it is and pieza.Equipo is not saved; only when it is
            // 0 is the Equipo saved and its Identity taken, e.g. 0 becomes 57 and @IdEquipo is
            // bound as 57.
            if (pieza.IdEquipo == 0)
            {
                var equipo = new EquipoService(SessionID, Connection, Transaction);
                pieza.IdEquipo = equipo.Update(pieza.Equipo).Identity;
            }

            // The same rule applies to the Refaccion: it is saved only when IdRefaccion is 0.
            if (pieza.IdRefaccion == 0)
            {
                var refaccion = new RefaccionService(SessionID, Connection, Transaction);
                pieza.IdRefaccion = refaccion.Update(pieza.Refaccion).Identity;
            }

            // Both link ids are final at this point, so the bound values are either the existing
            // ids or the ones just saved.
            SPUpdate.Parameters.Add("@IdEquipo", DbType.Int32).Value = pieza.IdEquipo;
            SPUpdate.Parameters.Add("@IdRefaccion", DbType.Int32).Value = pieza.IdRefaccion;
            SPUpdate.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = pieza.IdArticuloStock;
            SPUpdate.Parameters.Add("@FechaCompra", DbType.DateTime).Value = pieza.FechaCompra;
            SPUpdate.Parameters.Add("@FechaColocacion", DbType.DateTime).Value = pieza.FechaColocacion;
            SPUpdate.Parameters.Add("@IdEquipoOrigen", DbType.Int32).Value = pieza.IdEquipoOrigen;
            SPUpdate.Parameters.Add("@Instalada", DbType.Boolean).Value = pieza.Instalada;
            SPUpdate.Parameters.Add("@FechaUltimaRevision", DbType.DateTime).Value = pieza.FechaUltimaRevision;
            SPUpdate.Parameters.Add("@Baja", DbType.Boolean).Value = pieza.Baja;
            SPUpdate.Parameters.Add("@FechaBaja", DbType.DateTime).Value = pieza.FechaBaja;
            SPUpdate.Parameters.Add("@IdCausaBaja", DbType.Int32).Value = pieza.IdCausaBaja;

            return base.Update(pieza);
        }

        protected override bool ValidateInfo(PiezaInfo pieza)
        {
            // Both checks run before base.ValidateInfo and throw instead of returning false; they
            // dereference pieza.Equipo and pieza.Refaccion, so neither may be null.
            if (pieza.Equipo.IdServicioTipo == ServicioTipo.Desconocido)
                throw new BusinessException("El tipo de servicio es requerido en el equipo.");
            if (pieza.Refaccion.IdServicioTipo == ServicioTipo.Desconocido)
                throw new BusinessException("El tipo de servicio es requerido en la refacción.");
            return base.ValidateInfo(pieza);
        }

        public override PiezaInfo Create()
        {
            return new PiezaInfo();
        }

        #endregion Métodos y Funciones
    }
}
