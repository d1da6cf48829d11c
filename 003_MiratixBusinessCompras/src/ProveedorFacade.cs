/*
 * Session-checked entry points for the Proveedor catalog; each delegates one operation to a
 * ProveedorService built over a freshly opened connection. Every public method runs
 * ValidateSession, stores the result of DataServices.OpenConnection in the Connection field, makes
 * the service call and closes the connection in a finally block. Write methods also begin a
 * transaction, keep it in the Transaction field, and commit only after every service call has
 * returned. Most failures go to HandlException. Connection, Transaction and Service are instance
 * members, so each call overwrites whatever the previous call left in them.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using System;
using System.Collections.Generic;
using System.Data;
namespace Miratix.Business.Compras {
	public class ProveedorFacade : CatalogFacade<ProveedorInfo, ProveedorService>{
		public ProveedorFacade():base(new ProveedorService()){}
		/// <summary>
		/// ValidateSession is called outside the try, so anything it throws reaches the caller
		/// directly and no connection is opened. If HandlException returns instead of throwing,
		/// result is still null.
		/// </summary>
		public DataTable LoadList(Guid sessionID) {
			ValidateSession(sessionID);
			DataTable result = null;
			try {
				this.Connection = DataServices.OpenConnection();
				ProveedorService svc = new ProveedorService(sessionID, Connection);
				result = svc.LoadList();
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		/// <summary>
		/// The contact update runs in its own transaction. The inner catch rolls back and handles
		/// the error. The outer catch covers a failure in OpenConnection and anything the inner
		/// handler lets escape.
		/// </summary>
		public void UpdateContacto(Guid sessionID, int idProveedor, int idPersona, string nombre, string apellidoPat, string apellidoMat, string telOficina, string celular, string correo) {
			ValidateSession(sessionID);
			try {
				this.Connection = DataServices.OpenConnection();
				try {
					this.Transaction = this.Connection.BeginTransaction();
					// Unlike the read methods, this method keeps the service in the Service field,
					// so it is still reachable on this instance after the call.
					this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
                    this.Service.UpdateContacto(sessionID, idProveedor, idPersona, nombre, apellidoPat, apellidoMat, telOficina, celular, correo);
					this.Transaction.Commit();
				} catch(Exception ex) {
					this.Transaction.Rollback();
					this.HandlException(ex);
				}
			} catch(Exception ex) {
				this.HandlException(ex);
			} finally {
				DataServices.CloseConnection(this.Connection);
			}
		}
		public DataTable LoadListContacto(Guid sessionID, int idProveedor) {
			ValidateSession(sessionID);
			DataTable result = null;
			try {
				this.Connection = DataServices.OpenConnection();
				ProveedorService svc = new ProveedorService(sessionID, Connection);
				result = svc.LoadListContacto(idProveedor);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		/// <summary>
		/// The removal is committed only after the service call returns. If anything throws before
		/// that, the commit never runs and the error goes to HandlException.
		/// </summary>
		public void RemoverContacto(Guid sessionID, int idProveedor, int idPersona) {
			ValidateSession(sessionID);
			try {
				this.Connection = DataServices.OpenConnection();
				this.Transaction = this.Connection.BeginTransaction();
				ProveedorService svc = new ProveedorService(sessionID, this.Connection, this.Transaction);
				svc.RemoverContacto(sessionID, idProveedor, idPersona);
				this.Transaction.Commit();
			} catch(Exception ex) {
				this.HandlException(ex);
			} finally {
				DataServices.CloseConnection(this.Connection);
			}
		}
        /// <summary>
        /// A service call with no transaction; the facade adds only the session check and the
        /// connection's lifetime.
        /// </summary>
        public void EnviarMailRegistro(Guid sessionID, int idProveedor) {
            ValidateSession(sessionID);
            try{
                this.Connection = DataServices.OpenConnection();
                ProveedorService svc = new ProveedorService(sessionID, this.Connection);
                svc.EnviarMailRegistro(idProveedor);
            }catch(Exception ex){
                this.HandlException(ex);
            }finally{
                DataServices.CloseConnection(this.Connection);
            }
        }

        /// <summary>
        /// The inner catch rolls back and rethrows, so the error still reaches the outer catch and
        /// HandlException once the transaction has been undone.
        /// </summary>
        public void Registrar(Guid sessionID, int idProveedor, string password) {
            ValidateSession(sessionID);
            try {
                this.Connection = DataServices.OpenConnection();
                try {
                    // Here the transaction comes from DataServices.BeginTransaction, not from
                    // Connection.BeginTransaction as in UpdateContacto.
                    this.Transaction = DataServices.BeginTransaction(this.Connection);
                    ProveedorService svc = new ProveedorService(sessionID, this.Connection, this.Transaction);
                    svc.Registrar(idProveedor, password);
                    this.Transaction.Commit();
                } catch(Exception ex) {
                    this.Transaction.Rollback();
                    throw ex;
                }
            } catch(Exception ex) {
                this.HandlException(ex);
            } finally {
                DataServices.CloseConnection(this.Connection);
            }
        }

        /// <summary>
        /// Registrar and PreRegistroMarcar share one transaction, so both are committed together or
        /// both are rolled back.
        /// </summary>
        public void Registrar(Guid sessionID, int idProveedor, string password, int idPreRegistro, string correo) {
            ValidateSession(sessionID);
            try {
                this.Connection = DataServices.OpenConnection();
                try {
                    this.Transaction = DataServices.BeginTransaction(this.Connection);
                    ProveedorService svc = new ProveedorService(sessionID, this.Connection, this.Transaction);
                    // This overload passes correo to the service's three-argument Registrar;
                    // idPreRegistro is used only by the next call.
                    svc.Registrar(idProveedor, password, correo);
                    svc.PreRegistroMarcar(idPreRegistro, idProveedor);
                    this.Transaction.Commit();
                } catch(Exception ex) {
                    this.Transaction.Rollback();
                    throw ex;
                }
            } catch(Exception ex) {
                this.HandlException(ex);
            } finally {
                DataServices.CloseConnection(this.Connection);
            }
        }

        /// <summary>
        /// result starts at 0 and is returned as 0 if the service call fails and HandlException
        /// returns.
        /// </summary>
        public int Login(System.Guid sessionID, string correo, string password) {
			int result = 0;
			ValidateSession(sessionID);
			try {
				this.Connection = DataServices.OpenConnection();
				ProveedorService svcCuenta = new ProveedorService(sessionID, Connection);
				result =svcCuenta.Login(correo, password);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}

        /// <summary>
        /// idUsuario and idEmpresa are passed straight to the service; a failure handled by
        /// HandlException leaves result null.
        /// </summary>
        public ProveedorInfo GetDetailByUser(Guid sessionID, int idUsuario, int idEmpresa) {
            ProveedorInfo result = null;
            ValidateSession(sessionID);
            try {
                this.Connection = DataServices.OpenConnection();
                ProveedorService svc = new ProveedorService(sessionID, Connection);
                result = svc.GetDetailByUser(idUsuario, idEmpresa);
            }
            catch(Exception ex) {
                this.HandlException(ex);
            }
            finally {
                DataServices.CloseConnection(this.Connection);
            }
            return result;
        }
        /// <summary>
        /// Same read pattern as LoadList, keyed by idUsuario.
        /// </summary>
        public DataTable LoadEmpresas(Guid sessionID, int idUsuario) {
            DataTable result = null;
            ValidateSession(sessionID);
            try{
                this.Connection = DataServices.OpenConnection();
                ProveedorService svc = new ProveedorService(sessionID, this.Connection);
                result = svc.LoadEmpresas(idUsuario);
            }catch(Exception ex){
                this.HandlException(ex);
            }finally{
                DataServices.CloseConnection(this.Connection);
            }
            return result;
        }
        public ProveedorArticulo GetDetailProveedorArticulo(Guid sessionID, int idProveedorArticulo) {
			ValidateSession(sessionID);
			ProveedorArticulo result = null;
			try {
				this.Connection = DataServices.OpenConnection();
				// The service receives the Transaction field as it stands; this method begins no
				// transaction.
				this.Service = new ProveedorService(sessionID, this.Connection, Transaction);
				result = Service.GetDetailProveedorArticulo(idProveedorArticulo);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		/// <summary>
		/// If OpenConnection or BeginTransaction throws, Transaction is still null and the catch
		/// skips Rollback.
		/// </summary>
		public void UpdateProveedorArticulo(Guid sesionID, ProveedorArticulo proveedorArticulo) {
			ValidateSession(sesionID);
			// Clearing the field first matters: otherwise a Transaction left from an earlier call
			// on this instance would pass the null check below and be rolled back.
			this.Transaction = null;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Transaction = this.Connection.BeginTransaction();
				ProveedorService svc = new ProveedorService(sesionID, this.Connection, this.Transaction);
				svc.UpdateProveedorArticulo(proveedorArticulo);
				this.Transaction.Commit();
			}
			catch(Exception ex) {
				if(this.Transaction != null)
					this.Transaction.Rollback();
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
		}
		/// <summary>
		/// Only BusinessException is caught, and it is rethrown unchanged. Every exception reaches
		/// the caller without HandlException, while finally still closes the connection.
		/// </summary>
		public void DeleteProveedorArticulo(Guid sessionID, int idProveedorArticulo) {
			ValidateSession(sessionID);
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				Service.DeleteProveedorArticulo(idProveedorArticulo);
			}
			catch(BusinessException ex) {
				throw ex;
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
		}
		/// <summary>
		/// GetTotalRecords, GetNumberOfPages and Search take the same idArticulo, idBranch and
		/// conditions. A caller sizes a pager and fetches its pages by passing them all the same
		/// filters.
		/// </summary>
		public int GetTotalRecordsProveedorArticulo(Guid sessionID, int idArticulo,int idBranch, SearchConditionCollection conditions) {
			ValidateSession(sessionID);
			int result = 0;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.GetTotalRecordsProveedorArticulo(idArticulo, idBranch, conditions);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		public int GetNumberOfPagesProveedorArticulo(Guid sessionID, int idArticulo,int idBranch, SearchConditionCollection conditions) {
			ValidateSession(sessionID);
			int result = 0;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.GetNumberOfPagesProveedorArticulo(idArticulo, idBranch, conditions);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		/// <summary>
		/// page and pageSize go to the service unchanged; sortOrder is the only input beyond those
		/// the count methods take.
		/// </summary>
		public DataTable SearchProveedorArticulo(Guid sessionID, int idArticulo,int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize) {
			ValidateSession(sessionID);
			DataTable result = null;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.SearchProveedorArticulo(idArticulo, idBranch, conditions, sortOrder, page, pageSize);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		/// <summary>
		/// The ByZona variants take idZonaCompra in place of idArticulo and otherwise follow the
		/// same count, page-count and search pattern.
		/// </summary>
		public int GetTotalRecordsProveedorArticuloByZona(Guid sessionID, int idZonaCompra, int idBranch, SearchConditionCollection conditions) {
			ValidateSession(sessionID);
			int result = 0;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.GetTotalRecordsProveedorArticuloByZona(idZonaCompra, idBranch, conditions);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		/// <summary>
		/// Counts for SearchProveedorByZona, which takes the same idZonaCompra, idBranch and
		/// conditions.
		/// </summary>
		public int GetTotalRecordsProveedorByZona(Guid sessionID, int idZonaCompra, int idBranch, SearchConditionCollection conditions) {
			ValidateSession(sessionID);
			int result = 0;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.GetTotalRecordsProveedorByZona(idZonaCompra, idBranch, conditions);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		public int GetNumberOfPagesProveedorArticuloByZona(Guid sessionID, int idZonaCompra, int idBranch, SearchConditionCollection conditions) {
			ValidateSession(sessionID);
			int result = 0;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.GetNumberOfPagesProveedorArticuloByZona(idZonaCompra, idBranch, conditions);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		public DataTable SearchProveedorArticuloByZona(Guid sessionID, int idZonaCompra,int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize) {
			ValidateSession(sessionID);
			DataTable result = null;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.SearchProveedorArticuloByZona(idZonaCompra, idBranch, conditions, sortOrder, page, pageSize);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		public DataTable SearchProveedorByZona(Guid sessionID, int idZonaCompra, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize) {
			ValidateSession(sessionID);
			DataTable result = null;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.SearchProveedorByZona(idZonaCompra, idBranch, conditions, sortOrder, page, pageSize);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		/// <summary>
		/// The Servicio counterpart of GetDetailProveedorArticulo, with the same connection
		/// handling.
		/// </summary>
		public ProveedorServicio GetDetailProveedorServicio(Guid sessionID, int idProveedorServicio) {
			ValidateSession(sessionID);
			ProveedorServicio result = null;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, Transaction);
				result = Service.GetDetailProveedorServicio(idProveedorServicio);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		/// <summary>
		/// Mirrors UpdateProveedorArticulo: the field reset and the null check keep a failure in
		/// OpenConnection or BeginTransaction from rolling back a transaction this call never
		/// started.
		/// </summary>
		public void UpdateProveedorServicio(Guid sesionID, ProveedorServicio proveedorServicio) {
			ValidateSession(sesionID);
			this.Transaction = null;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Transaction = this.Connection.BeginTransaction();
				ProveedorService svc = new ProveedorService(sesionID, this.Connection, this.Transaction);
				svc.UpdateProveedorServicio(proveedorServicio);
				this.Transaction.Commit();
			}
			catch(Exception ex) {
				if(this.Transaction != null)
					this.Transaction.Rollback();
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
		}
		/// <summary>
		/// Same exception handling as DeleteProveedorArticulo: only BusinessException is caught and
		/// rethrown, and HandlException is never called.
		/// </summary>
		public void DeleteProveedorServicio(Guid sessionID, int idProveedorServicio) {
			ValidateSession(sessionID);
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				Service.DeleteProveedorServicio(idProveedorServicio);
			}
			catch(BusinessException ex) {
				throw ex;
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
		}
		/// <summary>
		/// The Servicio versions of the paging trio, keyed by idServicio. Keep the counts and the
		/// search consistent by passing all three the same idServicio, idBranch and conditions.
		/// </summary>
		public int GetTotalRecordsProveedorServicio(Guid sessionID, int idServicio,int idBranch, SearchConditionCollection conditions) {
			ValidateSession(sessionID);
			int result = 0;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.GetTotalRecordsProveedorServicio(idServicio, idBranch , conditions);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		public int GetNumberOfPagesProveedorServicio(Guid sessionID, int idServicio,int idBranch, SearchConditionCollection conditions) {
			ValidateSession(sessionID);
			int result = 0;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.GetNumberOfPagesProveedorServicio(idServicio, idBranch, conditions);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		public DataTable SearchProveedorServicio(Guid sessionID, int idServicio,int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize) {
			ValidateSession(sessionID);
			DataTable result = null;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.SearchProveedorServicio(idServicio, idBranch, conditions, sortOrder, page, pageSize);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		/// <summary>
		/// The ByZona Servicio variants take idZonaCompra in place of idServicio.
		/// </summary>
		public int GetTotalRecordsProveedorServicioByZona(Guid sessionID, int idZonaCompra,int idBranch, SearchConditionCollection conditions) {
			ValidateSession(sessionID);
			int result = 0;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.GetTotalRecordsProveedorServicioByZona(idZonaCompra, idBranch, conditions);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		public int GetNumberOfPagesProveedorServicioByZona(Guid sessionID, int idZonaCompra, int idBranch, SearchConditionCollection conditions) {
			ValidateSession(sessionID);
			int result = 0;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.GetNumberOfPagesProveedorServicioByZona(idZonaCompra, idBranch, conditions);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
		public DataTable SearchProveedorServicioByZona(Guid sessionID, int idZonaCompra,int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize) {
			ValidateSession(sessionID);
			DataTable result = null;
			try {
				this.Connection = DataServices.OpenConnection();
				this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
				result = Service.SearchProveedorServicioByZona(idZonaCompra, idBranch, conditions, sortOrder, page, pageSize);
			}
			catch(Exception ex) {
				this.HandlException(ex);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
			return result;
		}
        /// <summary>
        /// The existence check on preRegistro.Correo runs inside the same transaction as the
        /// insert, before it.
        /// </summary>
        public void PreRegistrar(Guid sessionID, ProveedorPreRegistro preRegistro){
            ValidateSession(sessionID);
            try{
                this.Connection = DataServices.OpenConnection();
                try{
                    this.Transaction = this.Connection.BeginTransaction();
                    this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
                    // A match raises a BusinessException naming the correo; the inner catch rolls
                    // back and rethrows it, and the outer catch passes it to HandlException. A
                    // null preRegistro would throw here too, after the transaction began, and take
                    // the same path.
                    if(Service.PreRegistroExist(preRegistro.Correo)){
                        throw new BusinessException("El correo "+preRegistro.Correo+" ya fué registrado por otro proveedor");
                    }
                    this.Service.PreRegistrar(preRegistro);
                    this.Transaction.Commit();
                }catch(Exception ex){
                    this.Transaction.Rollback();
                    throw ex;
                }
            }catch(Exception ex){
                this.HandlException(ex);
            }finally{
                DataServices.CloseConnection(this.Connection);
            }
        }
        /// <summary>
        /// Same transaction shape as PreRegistrar, without the existence check.
        /// </summary>
        public void PreRegistroEliminar(Guid sessionID, int idPreRegistro){
            ValidateSession(sessionID);
            try{
                this.Connection = DataServices.OpenConnection();
                try{
                    this.Transaction = this.Connection.BeginTransaction();
                    this.Service = new ProveedorService(sessionID, this.Connection, this.Transaction);
                    this.Service.PreRegistroEliminar(idPreRegistro);
                    this.Transaction.Commit();
                }catch(Exception ex){
                    this.Transaction.Rollback();
                    throw ex;
                }
            }catch(Exception ex){
                this.HandlException(ex);
            }finally{
                DataServices.CloseConnection(this.Connection);
            }
        }
        /// <summary>
        /// Reads without a transaction and leaves the service in the Service field; result stays
        /// null on a handled failure.
        /// </summary>
        public List<ProveedorPreRegistro> PreRegistros(Guid sessionID){
            List<ProveedorPreRegistro> result = null;
            ValidateSession(sessionID);
            try{
                this.Connection = DataServices.OpenConnection();
                this.Service = new ProveedorService(sessionID, this.Connection);
                result = this.Service.PreRegistros();
            }catch(Exception ex){
                this.HandlException(ex);
            }finally{
                DataServices.CloseConnection(this.Connection);
            }
            return result;
        }
        /// <summary>
        /// A read keyed by idEmpresa with a local service, following the LoadList pattern.
        /// </summary>
        public DataTable GetProveedoresCorreo(Guid sessionID, int idEmpresa) {
            ValidateSession(sessionID);
            DataTable result = null;
            try {
                this.Connection = DataServices.OpenConnection();
                ProveedorService svc = new ProveedorService(sessionID, this.Connection);
                result = svc.GetProveedoresCorreo(idEmpresa);
            } catch(Exception ex) {
                this.HandlException(ex);
            } finally {
                DataServices.CloseConnection(this.Connection);
            }
            return result;
        }
    }
}
