using System;
using System.Data;
using System.Linq;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Data;
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Inventario
{
    public partial class SalidaService : DocumentService<SalidaInfo, SalidaDetail>
    {
        #region Cancelar afectacion
        /// <summary>
        /// Cancelar afectacion de operación propiamente
        /// </summary>
        /// <param name="idSalida"></param>
        public void CancelarAfectacion(string idSalida)
        {
            // Dispatches on the inventory status the document holds now: "A" reverses a
            // reservation, "T" a transit move and "P" an applied issue. Any other status,
            // including empty, falls through and nothing is reversed.
            try
            {
                // leer el documento origen
                SalidaService cargaSrv = new SalidaService(SessionID, Connection, Transaction);
                // A separate service instance sharing this connection and transaction loads the
                // document, so the read sees uncommitted changes made earlier in the same
                // transaction.
                SalidaInfo salida = cargaSrv.GetDetail(idSalida);

                // segun el estatus del inventario anterior a la afectacion que se vaya a cancelar 
                if (salida.EstatusInventario == "A")
                {
                    ApartarCancelar(salida);
                }
                else if (salida.EstatusInventario == "T")
                {
                    TransitarCancelar(salida);
                }
                else if (salida.EstatusInventario == "P")
                {
                    AplicarCancelar(salida);
                }
            }
            catch (Exception err)
            {
                // Every failure, including permission and open-shift checks, is wrapped with the
                // document ID. The original cause stays available as the inner exception.
                throw new BusinessException("Error al cancelar la afectación en inventario del movimiento: " + idSalida, err);
            }
        }
        #endregion

        #region Afectar inventario
        /// <summary>
        /// Afectar operación propiamente 
        /// </summary>
        /// <param name="idSalida">El ID del documento de salida</param>
        public void Apartar(string idSalida)
        {
            // Reserves the stock. Lots are assigned and saved before validation, so the
            // lot assignment is already written when validation throws. It only stays permanent if
            // the caller commits the transaction.
            try
            {
                // leer el documento origen
                SalidaService cargaSrv = new SalidaService(SessionID, Connection, Transaction);
                // This instance reflects the document before lot assignment. The stored procedure
                // only receives the ID, so it reads the lots from the database.
                SalidaInfo salida = cargaSrv.GetDetail(idSalida);

                // Aplicar lotificacion si no lo tiene ya
                Lotificar(salida);

                // ValidarSalida either returns true or throws, so in practice this branch always
                // runs when it returns.
                if (ValidarSalida(salida))
                {
                    // Aplicar movimiento
                    StoredProcedure spExistencia = new StoredProcedure("Inventory", "SalidaApartar", Connection, Transaction);
                    spExistencia.Parameters.Add("@ID", DbType.String).Value = salida.Identity;

                    // Audit columns: the signed-in user and workstation are recorded with every
                    // stock movement.
                    spExistencia.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                    spExistencia.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;

                    spExistencia.Execute();
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al apartar la salida de almacén" , err);
            }
        }
        /// <summary>
        /// Afectar operación propiamente 
        /// </summary>
        /// <param name="idSalida">El ID del documento de salida</param>
        public void Transitar(string idSalida)
        {
            // Same sequence as Apartar, but it moves the stock to transit instead of reserving it.
            try
            {
                // leer el documento origen
                SalidaService cargaSrv = new SalidaService(SessionID, Connection, Transaction);
                SalidaInfo salida = cargaSrv.GetDetail(idSalida);

                // Aplicar lotificacion si no lo tiene ya
                Lotificar(salida);

                if (ValidarSalida(salida))
                {
                    // Aplicar movimiento
                    StoredProcedure spExistencia = new StoredProcedure("Inventory", "SalidaTransitar", Connection, Transaction);
                    spExistencia.Parameters.Add("@ID", DbType.String).Value = salida.Identity;

                    spExistencia.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                    spExistencia.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;

                    spExistencia.Execute();
                }
            }
            catch (Exception err)
            {
                // The message says "apartar" even though this is the transit path. Operators see
                // the same text for both failures.
                throw new BusinessException("Error al apartar la salida de almacén", err);
            }
        }
        /// <summary>
        /// Aplicar la operación propiamente.
        /// </summary>
        /// <param name="idSalida"></param>
        public void Aplicar(string idSalida)
        {
            // Applies the issue and then activates the document. Lot assignment runs here and runs
            // again inside Aplicar(salida, true).
            try
            {
                // leer el documento origen
                SalidaService cargaSrv = new SalidaService(SessionID, Connection, Transaction);
                SalidaInfo salida = cargaSrv.GetDetail(idSalida);

                // Aplicar lotificacion si no lo tiene ya
                Lotificar(salida);

                // Passing true makes the document's workflow activation run after the stock is
                // applied.
                Aplicar(salida, true);

            }
            catch (Exception err)
            {
                throw new BusinessException("Error al aplicar la salida de almacén", err);
            }
        }
        /// <summary>
        /// Checks that run before any stock change or cancellation. It throws BusinessException on
        /// the first failing rule and otherwise returns true.
        /// </summary>
        private bool ValidarSalida(SalidaInfo salida)
        {

            // The per-warehouse issue permission comes from the database function fxSalidaAllow.
            // It is separate from the access check done during lot assignment.
            if (!this.PermiteSalida(salida.Almacen.Identity, this.Session.User.Identity))
                throw new BusinessException("El usuario firmado no tiene permiso de hacer salidas al almacén " + salida.Almacen.Nombre);

            AreaService objAreaSrv = new AreaService(SessionID, Connection, Transaction);
            AreaInfo Area = new AreaInfo();
            objAreaSrv.GetDetail(salida.Almacen.IdArea, Area, false);
            // The warehouse's area must have a current shift. An empty Guid means no shift is
            // open, and the movement is rejected.
            if (Area.IdCorteActual == Guid.Empty)
                throw new BusinessException("No se puede aplicar la salida por que no hay un turno abierto para el almacén: " + salida.Almacen.Nombre);
            // Counts lines whose stock item is lot-controlled but still has lot 0, meaning no lot
            // was assigned.
            int contadorLotes = salida.Details.Where(d => d.IdLote == 0 & d.Stock.ManejaLotes == true).Count();
            // Missing lots are only rejected when IdTraspaso is non-blank. Both operands are
            // always evaluated because of the non-short-circuit &.
            if (salida.IdTraspaso.Trim() != "" & contadorLotes > 0)
                throw new BusinessException("La salida contiene artículos con control de lotes y no se especificó el lote.");

            return true;
        }
        /// <summary>
        /// activate is false when called from the workflow's APPLY activity, because the workflow
        /// engine is already advancing the document there. Public callers pass true.
        /// </summary>
        private void Aplicar(SalidaInfo salida, bool activate)
        {
            // Aplicar lotificacion si no lo tiene ya
            SalidaInfo cargaInfo = Lotificar(salida);

            // Validates the original instance. Its warehouse, area and lines match the reloaded
            // one, except for lot IDs filled in by Lotificar.
            if (ValidarSalida(salida))
            {
                // cambiar el estatus de inventario a aplicado
                StoredProcedure spActiviar = new StoredProcedure("Inventory", "SalidaAplicar", Connection, Transaction);
                spActiviar.Parameters.Add("@ID", DbType.String).Value = cargaInfo.Identity;

                spActiviar.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                spActiviar.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;

                spActiviar.Execute();
            }
            // Activation happens even when the stored procedure is not reached. That cannot occur
            // in practice, because ValidarSalida throws instead of returning false.
            if (activate == true) Activate(cargaInfo.Identity);
        }
        public void Aplicar(SalidaInfo salida)
        {
            Aplicar(salida, true);
        }
        #endregion

        #region Cancelar afectacion
        /// <summary>
        /// Cancelar apartado
        /// </summary>
        /// <param name="salida"></param>
        private void ApartarCancelar(SalidaInfo salida)
        {
            // cancelar la afectacion.
            if (ValidarSalida(salida))
            {
                // Cancellation runs the same permission, open-shift and lot checks as the forward
                // operation, so it also needs an open shift.
                try
                {
                    // sp para cancelar la salida apartada
                    StoredProcedure spExistencia = new StoredProcedure("Inventory", "SalidaApartarCNL", Connection, Transaction);
                    spExistencia.Parameters.Add("@ID", DbType.String).Value = salida.Identity;

                    spExistencia.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                    spExistencia.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;

                    // ejecutar sp cancelar almacen
                    spExistencia.Execute();
                }
                catch (Exception err)
                {
                    throw new BusinessException("Error al cancelar el apartado", err);
                }
            }
        }
        /// <summary>
        /// Cancelar tránsito
        /// </summary>
        /// <param name="salida"></param>
        private void TransitarCancelar(SalidaInfo salida)
        {
            // cancelar la afectacion.
            if (ValidarSalida(salida))
            {
                try
                {
                    // sp para cancelar la salida en tránsito
                    StoredProcedure spExistencia = new StoredProcedure("Inventory", "SalidaTransitarCNL", Connection, Transaction);
                    spExistencia.Parameters.Add("@ID", DbType.String).Value = salida.Identity;

                    spExistencia.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                    spExistencia.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
                    // ejecutar sp cancelar almacen
                    spExistencia.Execute();
                }
                catch (Exception err)
                {
                    throw new BusinessException("Error al cancelar el tránsito", err);
                }
            }
        }
        /// <summary>
        /// Cancelar aplicación
        /// </summary>
        /// <param name="salida"></param>
        private void AplicarCancelar(SalidaInfo salida)
        {
            // cancelar la afectacion.
            if (ValidarSalida(salida))
            {
                try
                {
                    // sp para cancelar la salida aplicada
                    StoredProcedure spExistencia = new StoredProcedure("Inventory", "SalidaAplicarCNL", Connection, Transaction);
                    spExistencia.Parameters.Add("@ID", DbType.String).Value = salida.Identity;

                    spExistencia.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                    spExistencia.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;

                    // ejecutar sp cancelar almacen
                    spExistencia.Execute();
                }
                catch (Exception err)
                {
                    throw new BusinessException("Error al cancelar la aplicación de la salida", err);
                }
            }
        }
        #endregion

        #region Comunes para Operaciones
        /// <summary>
        /// Assigns lots to lines that lack one, saves the lines, and returns a freshly loaded copy
        /// of the document. The argument's Details are modified in place by InventoryManager.
        /// </summary>
        private SalidaInfo Lotificar(SalidaInfo salida)
        {

            ConceptoService conceptoSrv = new ConceptoService(SessionID, Connection, Transaction);
            ConceptoInfo concepto = conceptoSrv.GetDetailFromCache(salida.IdConcepto);

            // Manually captured concepts also require warehouse access for the user. Automatic
            // concepts skip this check, for example when they are generated by other processes.
            if (concepto.Automatico == false && PermiteSalidas(salida.IdAlmacen) == false)
            {
                throw new BusinessException("Sin permiso de aplicar salida de almacén");
            }

            // Lotificar
            InventoryManager<SalidaDetail> lotMang = new InventoryManager<SalidaDetail>(SessionID, Connection, Transaction);
            // The factory lets the manager create extra SalidaDetail lines, for example when one
            // line is split across lots. ConsumirReserva comes from the concept and is passed on
            // to the lot manager.
            lotMang.Lotificar(salida.Details, salida.IdAlmacen, () => new SalidaDetail(), concepto.ConsumirReserva);
            
            // Persists the lines before reloading, so the returned copy carries the assigned lots
            // and their database IDs.
            UpdateDocumentDetail(salida);

            SalidaInfo res = GetDetail(salida.Identity);
            return res;
        }
        private bool PermiteSalidas(int idAlmacen)
        {
            AlmacenService aSrv = new AlmacenService(SessionID, Connection, Transaction);
            bool isAdmin = false;
            bool permiso = false;
            // Only the permission flag is used. isAdmin is filled in but ignored, so an admin
            // without the permission flag is still refused.
            aSrv.LoadAlmacenAccessUser(this.Session.User.Identity, idAlmacen, ref isAdmin, ref permiso);
            return permiso;
        }
        private bool PermiteSalida(int idAlmacen, int idUsuario)
        {
            bool permiso = false;
            try
            {
                FunctionSQL spTransaccion_lote = new FunctionSQL("Inventory", "fxSalidaAllow", Connection, Transaction);
                spTransaccion_lote.Parameters.Add("@IdAlmacen", DbType.Int32).Value = idAlmacen;
                spTransaccion_lote.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                // A NULL scalar converts to false, so a missing permission row means the issue is
                // not allowed.
                permiso = Convert.ToBoolean(spTransaccion_lote.GetScalar());

            }
            catch (Exception err)
            {
                throw new BusinessException("Error al leer permiso de salida del almacén.", err);
            }
            return permiso;
        }
        #endregion
    }
}
