/*
 * Keeps the records of biometric devices (checadores) and moves data between the database and the
 * physical devices. The base catalog service loads and saves the device record, and this class
 * adds the device's user directory, fingerprint templates, punch transactions, schedules, events,
 * access lists and admin search. Work with a device always follows the same order: load the
 * checador, pick a driver from FirmwareService using its IdFirmware, build an IP DeviceConnection,
 * then call the driver. Every query and every nested service receives this instance's Connection
 * and Transaction, so writes join the caller's transaction, except for the few queries built with
 * the connection only. Item lists use State strings ("DELETED", "MODIFIED", "UNCHANGED") to decide
 * what gets written.
 */
using Miratix.Business.RH;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using System;
using System.Data;
using System.Linq;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Business.Tesoreria;
using System.Collections.Generic;

namespace Miratix.Business.RH {

	#region ChecadorService
	
	/// <summary>
	/// Bound to module "RH" and catalog "Checadores" through the base constructor. ItemInfo,
	/// SPUpdate, GetDetailFromCache and base Update come from CatalogService and are used
	/// throughout this class.
	/// </summary>
	public class ChecadorService : CatalogService<ChecadorInfo>{

		#region Constructors 

		/// <summary>
		/// Contructor
		/// </summary>
		internal ChecadorService() : this(Guid.Empty) { }

		/// <summary>
		/// Contructor
		/// </summary>
		/// <param name="sessionID"></param>
		public ChecadorService(Guid sessionID) : this(sessionID, null, null) { }

		/// <summary>
		/// Contructor
		/// </summary>
		/// <param name="sessionID"></param>
		/// <param name="connection"></param>
		public ChecadorService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

		/// <summary>
		/// Contructor
		/// </summary>
		/// <param name="sessionID"></param>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		public ChecadorService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "Checadores", sessionID) {
			// Connection and Transaction are stored once here and passed to every FunctionSQL,
			// StoredProcedure and nested service. With an open transaction, all writes made
			// through this instance become part of it.
			this.Connection = connection;
			this.Transaction = transaction;
		}

		#endregion
		/// <summary>
		/// Returns the raw table from fxChecadoresCBO for one branch id. Any failure is wrapped in
		/// a BusinessException with a fixed message.
		/// </summary>
		public DataTable LoadList(int idSucursal){
	
			try{
				
				FunctionSQL fn = new FunctionSQL("RH", "fxChecadoresCBO", this.Connection, this.Transaction);
				fn.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
				
				DataTable result = fn.GetTable();


				return result;
			}
			catch(Exception ex){
				throw new BusinessException("Error al cargar la lista de Checadores.",ex);
			}
		
		}
	
		/// <summary>
		/// Obtenemsos la información del checador
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="checkStatus"></param>
		public override void GetDetail(int idChecador, ChecadorInfo checador, bool checkStatus) {
			
			//Obtenemos la información de la cabecera del checador
			base.GetDetail(idChecador, checador, checkStatus);

			//Información del checador
			checador.Nombre = this.ItemInfo["Nombre"].ToString();
			// base.GetDetail has already loaded the stored row into ItemInfo. The direct (int) and
			// (bool) casts need each column to hold exactly that type, so a null or differently
			// typed value throws. The string columns go through ToString.
			checador.TipoConexion = this.ItemInfo["TipoConexion"].ToString();
			checador.DireccionIp = this.ItemInfo["DireccionIP"].ToString();
			checador.Puerto = (int)this.ItemInfo["Puerto"];
			checador.ComPort = (int)this.ItemInfo["ComPort"];
			checador.BaudRate = (int)this.ItemInfo["BaudRate"];
			checador.Password = this.ItemInfo["Password"].ToString();
			checador.OrdenDescarga = (int)this.ItemInfo["OrdenDescarga"];
			checador.SincronizarReloj = (bool)this.ItemInfo["SincronizarReloj"];
			checador.Licencia = this.ItemInfo["Licencia"].ToString();
			checador.IdFirmware = (int)this.ItemInfo["IdFirmware"];

			// The remote-link fields are copied along with the rest and later end up on the
			// DeviceConnection built by GetDeviceConnection.
			checador.EnlaceRemoto = (bool)this.ItemInfo["EnlaceRemoto"];
			checador.DireccionEnlace = this.ItemInfo["DireccionEnlace"].ToString();
			checador.PuertoEnlace = (int)this.ItemInfo["PuertoEnlace"];

			//Información de los empleados del checador
			checador.Usuarios = this.GetChecadorUsuario(checador.Identity);

		}

		/// <summary>
		/// Guardamos la informacion del Checador
		/// </summary>
		/// <param name="checador"></param>
		/// <returns></returns>
		public override ChecadorInfo Update(ChecadorInfo checador){		
			
			#region Parametros 

			// These columns are added to the base class's SPUpdate command before base.Update
			// runs. They must all be present before that call, because base.Update executes the
			// command.
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = checador.Nombre;
			this.SPUpdate.Parameters.Add("@TipoConexion", DbType.String).Value = checador.TipoConexion;
			this.SPUpdate.Parameters.Add("@DireccionIP", DbType.String).Value = checador.DireccionIp;
			this.SPUpdate.Parameters.Add("@Puerto", DbType.Int32).Value = checador.Puerto;
			this.SPUpdate.Parameters.Add("@ComPort", DbType.Int32).Value = checador.ComPort;
			this.SPUpdate.Parameters.Add("@BaudRate", DbType.Int32).Value = checador.BaudRate;
			this.SPUpdate.Parameters.Add("@Password", DbType.String).Value = checador.Password;
			this.SPUpdate.Parameters.Add("@OrdenDescarga", DbType.Int32).Value = checador.OrdenDescarga;
			this.SPUpdate.Parameters.Add("@SincronizarReloj", DbType.Boolean).Value = checador.SincronizarReloj;
			this.SPUpdate.Parameters.Add("@Licencia", DbType.String).Value = checador.Licencia;
			this.SPUpdate.Parameters.Add("@IdFirmware", DbType.Int32).Value = checador.IdFirmware;

			this.SPUpdate.Parameters.Add("@EnlaceRemoto", DbType.Boolean).Value = checador.EnlaceRemoto;
			this.SPUpdate.Parameters.Add("@DireccionEnlace", DbType.String).Value = checador.DireccionEnlace ;
			this.SPUpdate.Parameters.Add("@PuertoEnlace", DbType.Int32).Value = checador.PuertoEnlace;

			#endregion
			
			//Creamos o Actualizamos los datos del checador
			ChecadorInfo info = base.Update(checador);

			//Actualizamos los usuarios del checador.
			checador.Usuarios.ForEach(item =>{
				
				//Si el elemento ha sido elmiinado.
				if(item.State == "DELETED" ){
					// Only DELETED and MODIFIED users are written. Items in any other state are
					// left alone here. Deletion uses the row's own ID.
					this.DeleteChecadorUsuario(item.ID);
				}
				//Actualizamos los datos del usuario del checador
				else if(item.State == "MODIFIED"){
					// Uses info.Identity, the id returned by base.Update, so users of a newly
					// created checador are linked to its new id.
					this.UpdateChecadorUsuario( info.Identity, item);
				}

			}); 

			//Recargamos la lista de usuarios resultantes.
			info.Usuarios = this.GetChecadorUsuario(info.Identity);

			// The returned info carries the user list re-read from the database, so IDs assigned
			// during the loop are reflected.
			return info;
		}
		
		/// <summary>
		/// Returns a new ChecadorInfo with no values filled in. Any defaults come from ChecadorInfo
		/// itself.
		/// </summary>
		public override ChecadorInfo Create() {
			
			ChecadorInfo checador = new ChecadorInfo();
			return checador;
		}

		#region Usuarios del Checador

				/// <summary>
				/// Loads the checador from the cache and delegates to the ChecadorInfo overload. A
				/// BusinessException passes through as it is. Anything else is wrapped with a
				/// generic communication message.
				/// </summary>
				public bool TestConnection( int idChecador){
			try{
				//Cargamos el checador
				ChecadorInfo checador = GetDetailFromCache(idChecador);
				return TestConnection( checador);
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al establecer una comunicación con el dispositivo", ex);
			}
		
		}

		/// <summary>
		/// Returns true only when the driver's TestConnection completes without throwing. It never
		/// returns false, so every failure shows up as a BusinessException.
		/// </summary>
		public bool TestConnection(ChecadorInfo checador){

			IDevice device = null;

			try{
				//Se realiza una prueba a través de la ip y puertos asignados al checador.
				if(checador.IdFirmware>0){


					//Cargamos el driver correspondiente del firmware
					FirmwareService FrimwareSvc = new FirmwareService(this.SessionID, this.Connection, this.Transaction);
					// The firmware record decides which IDevice driver GetDriver returns. A
					// checador with IdFirmware of 0 or less never reaches this point.
					FirmwareInfo Firmware = FrimwareSvc.GetDetailFromCache(checador.IdFirmware);
					device = FrimwareSvc.GetDriver(Firmware);

					//Cargamos la conexión
					DeviceConnection connection = this.GetDeviceConnection(checador);

					// The connection is always IP-based. It is built from DireccionIp, Puerto and
					// the remote-link settings by GetDeviceConnection.
					device.TestConnection(connection);
				}
				else{
					// Thrown inside the try block, so the BusinessException catch below rethrows
					// it unchanged to the caller.
					throw new BusinessException("No se ha establecido un firmware para el dispositivo");
				}

				
				return true;
			}
			catch(BusinessException ex ){
				throw ex;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al establecer la conexión con el dispositivo", ex);
			}
			finally{
				// Runs on success and on failure alike. It disconnects only when a driver was
				// actually obtained, passing null as the argument.
				if(device!=null)
					device.Disconnect(null);
			}
		}


		/// <summary>
		/// Importa los usaurios del dispositivo
		/// </summary>
		/// <param name="idChecador"></param>
		public List<ChecadorUsuarioItem> ImportUser(int idChecador){

			// Same pattern as the other id-based wrappers: load from cache, delegate, pass
			// BusinessException through, and wrap anything else.
			try{
				//Cargamos el checador
				ChecadorInfo checador = GetDetailFromCache(idChecador);
				return this.ImportUser(checador);
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al importar los usuarios", ex);
			}
		}

		/// <summary>
		/// Merges the users read from the device with the stored directory and returns the result
		/// in memory; nothing is saved here. Example: stored codes {1,2} and device codes {2,3}
		/// give 1 unchanged, 2 refreshed from the device, and 3 appended with Nuevo = true.
		/// </summary>
		public List<ChecadorUsuarioItem> ImportUser(ChecadorInfo checador){

			IDevice device = null;

			FirmwareService firmwares = new FirmwareService(this.SessionID,this.Connection, this.Transaction);
			FirmwareInfo firmware = firmwares.GetDetailFromCache(checador.IdFirmware);
			// This overload has no try block and no firmware check, so driver or device errors
			// reach the caller unwrapped unless the id-based wrapper called it.
			device = firmwares.GetDriver(firmware);
			DeviceConnection connection = this.GetDeviceConnection(checador);
			//Importamos todos los usuarios del dispositivo.
			List<UserDeviceInfo> users = device.ImportUsers(connection);

			//Obtenemos del diccionario todos los usuarios del checador.
			List<ChecadorUsuarioItem> checadorUsuarios = this.GetChecadorUsuario(checador.Identity);

			//Actualizamos los datos existentes 
			checadorUsuarios.ForEach(item=>{

				// Users are matched by Codigo. SingleOrDefault throws if the device reports the
				// same code more than once.
				UserDeviceInfo user = users.SingleOrDefault(r=>r.CodigoChecador == item.Codigo);
				if(user!=null){
					item.Codigo = user.CodigoChecador;
					item.Nombre =user.NombreCorto;
					item.Passwd = user.Password;
					item.Activo = user.Habilitado;
					// The device's Tipo is converted to int because the directory item stores the
					// type numerically.
					item.Tipo = (int)user.Tipo;
				}
			});

			//Agregamos a la lista los usuarios que no estan en nuestro directorio.
			users.ForEach(user =>{
				// Same code match in the other direction. A duplicate Codigo in the stored
				// directory makes SingleOrDefault throw.
				ChecadorUsuarioItem usuario = checadorUsuarios.SingleOrDefault(r=>r.Codigo == user.CodigoChecador);
				if(usuario==null){
					usuario = new ChecadorUsuarioItem();
					usuario.Codigo = user.CodigoChecador ;
					usuario.Nombre =user.NombreCorto;
					usuario.Passwd = user.Password;
					usuario.Activo = user.Habilitado;
					usuario.Tipo = (int)user.Tipo;
					// Nuevo marks users that exist on the device but not in the directory. The
					// batch ImportUser overload uses this flag to import only new users.
					usuario.Nuevo = true;
					checadorUsuarios.Add(usuario);
				}
			});

			return checadorUsuarios;
		}

		/// <summary>
		/// Iteramos la lista de usuario para validar si se importan o no.
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="items"></param>
		/// <param name="nuevo"></param>
		public List<ChecadorUsuarioItem> ImportUser(int idChecador, List<ChecadorUsuarioItem> items, bool nuevo){
			// Because && binds tighter than ||, the condition means: when nuevo is false, import
			// every item; when nuevo is true, import only items with Nuevo set. An exception stops
			// the loop, but items already saved stay written unless the caller's transaction is
			// rolled back.
			try{
				items.ForEach(item=>{
					//Si se desea importar únicmaente los nuevos entonces filtramos solo esos.
					if(nuevo && item.Nuevo ||!nuevo){ 
						// Each call opens its own driver and connection and saves the item. Item
						// IDs are updated inside the same objects that are returned.
						this.ImportUser(idChecador, item);
					}
				});
				// Returns the same list instance that was passed in, now holding the IDs assigned
				// by UpdateChecadorUsuario.
				return items;
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al importar los usuarios", ex);
			}
		}

		/// <summary>
		/// Importamos y guardamos los datos del la lista de usuarios.
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="item"></param>
		/// <returns></returns>
		public ChecadorUsuarioItem ImportUser(int idChecador, ChecadorUsuarioItem item){
			// The user is saved before the device is contacted, so item.ID is set even if reading
			// the templates fails afterwards.
			try{
				//guardamos los atributos del usuario.
				this.UpdateChecadorUsuario(idChecador, item);

				//Cargamos el checador
				ChecadorInfo checador = GetDetailFromCache(idChecador);

				IDevice device = null;

				//Cargamos el driver y la conexión del dispositivo
				FirmwareService firmwares = new FirmwareService(this.SessionID,this.Connection, this.Transaction);
				FirmwareInfo firmware = firmwares.GetDetailFromCache(checador.IdFirmware);
				device = firmwares.GetDriver(firmware);
				// Driver and connection are rebuilt from the cached checador in the same way as in
				// ExportUsers and TestConnection.
				DeviceConnection connection = this.GetDeviceConnection(checador);

				//Importamos las huellas por usuario
				List<UserFingerInfo> fingers = device.ReadTemplates(item.Codigo, connection);



				// The device's fingerprint version is read once. Every template saved below is
				// tagged with it, so later exports can find templates by version.
				int version = device.GetZKFingerVersion(connection);
				
				fingers.ForEach(finger => {
					//Actualizamos la información de las huellas de acuerdo a la versión.
					this.UpdateHuella(idChecador, version, finger);
				});

				// Returns the same item that was passed in, with its ID filled in by the save at
				// the top.
				return item;
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al importar el usuario", ex);
			}
		}




		/// <summary>
		/// Este método exporta los empleados del checador
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="checadorUsuarios"></param>
		/// <returns></returns>
		public List<ChecadorUsuarioItem> ExportUsers(int idChecador,bool sincronizarChecador, List<ChecadorUsuarioItem> checadorUsuarios){
			// Maps the items to device users, optionally pushes them and their fingerprints to the
			// device, then saves the directory and returns the list re-read from the device. With
			// sincronizarChecador false, result stays true: the device is not written, but the
			// directory is still saved and re-read.
			try{
				//Cargamos el checador
				ChecadorInfo checador = GetDetailFromCache(idChecador);

				IDevice device = null;

				FirmwareService firmwares = new FirmwareService(this.SessionID,this.Connection, this.Transaction);
				FirmwareInfo firmware = firmwares.GetDetailFromCache(checador.IdFirmware);
				device = firmwares.GetDriver(firmware);
				DeviceConnection connection = this.GetDeviceConnection(checador);
				
				//Cargamos los datos en la lista de usuarios del dispositivo.
				List<UserDeviceInfo> users = new List<UserDeviceInfo>();
				// Tipo is copied into IdTipo here, the reverse of the mapping ImportUser uses when
				// reading from the device.
				checadorUsuarios.ForEach(item =>{
					UserDeviceInfo usuario = new UserDeviceInfo();
					usuario.CodigoChecador = item.Codigo;
					usuario.NombreCorto = item.Nombre;
					usuario.Password = item.Passwd;
					usuario.Habilitado = item.Activo;
					usuario.IdTipo = item.Tipo;
					users.Add(usuario);
				});

				bool result = true;

				if(sincronizarChecador){
					// The device reports success as a bool. A false here skips the fingerprint
					// step and leads to the BusinessException further down.
					result = device.ExportUserInfo(users, connection);
					
					//Si se aplicó la transacción de exportación, sincronizamos las huellas correspondientes.
					if(result ){
						int version = device.GetZKFingerVersion(connection);
						checadorUsuarios.ForEach(usuario=>{
							// Users with an empty Codigo are skipped for fingerprints but are
							// still saved to the directory below.
							if(!string.IsNullOrEmpty(usuario.Codigo)){
								//Obtenemos las huellas del checador
								List<HuellaItem> huellas = this.GetHuellaFirst( usuario.Codigo);
								List<UserFingerInfo> fingers;
								// Only users linked to an employee (IdEmpleado > 0) fall back to
								// searching by device version. Users with no stored templates and
								// no employee get an empty list from the else branch.
								if(huellas.Count ==0 && usuario.IdEmpleado>0)
									fingers	= this.GetFingerByVersion(usuario.Codigo ,version);
								else{
									fingers =  this.TranslateHuellaToFinger(huellas);

								}

								if(fingers.Count >0){
									device.SaveTemplates(fingers, connection);
									// Templates pushed to the device are also saved under this
									// checador with the device's version, so the next export finds
									// them locally.
									this.UpdateHuella(idChecador, version, fingers);
								}
								else{
									// A missing template is fatal only when exactly one user is
									// being exported. Example: exporting a single user "15" with
									// no templates throws this message, while the same user inside
									// a list of two is skipped silently.
									if(checadorUsuarios.Count ==1 )
										throw new BusinessException("El empleado [" + usuario.Codigo + "] no tiene registrada huellas con su version de dispositivo["+checador.Nombre+"]");
								}	
							}
						});
					}
				}
				// The directory is written only after a successful device write, or when no device
				// write was requested.
				if(result){

					//Guardamos en el diccionario la informacion del checador.
					checadorUsuarios.ForEach(item =>{
						//Guardamos la información del usuario en el directorio de usuarios por checador.
						this.UpdateChecadorUsuario(idChecador, item);
					});


					//Actualizamos los usuarios para desplegarlos en pantalla
					return this.ImportUser(idChecador);
				}
				else{
					// Reached only when ExportUserInfo returned false.
					throw new BusinessException("Ocurrió un problema al sincronizar la información con el dispositivo");
				}
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al exportar los empleados al dispositivo", ex);
			}
		}
		
		/// <summary>
		/// Sends one user and that user's fingerprints to the device. Unlike ExportUsers, stored
		/// templates are looked up only under this checador through GetHuella. If ExportUserInfo
		/// returns false, nothing more happens and no error is raised.
		/// </summary>
		public void ExportFinger(int idChecador, ChecadorUsuarioItem usuario){
			try{
				//Cargamos el checador
				ChecadorInfo checador = GetDetailFromCache(idChecador);

				// GetDevice and GetDeviceConnection hold the same driver and connection steps that
				// other methods write out inline.
				IDevice device = GetDevice(checador);
				DeviceConnection connection = GetDeviceConnection(checador);

				//Cargamos los datos en la lista de usuarios del dispositivo.
				UserDeviceInfo user = new UserDeviceInfo();
				user.CodigoChecador = usuario.Codigo;
				user.NombreCorto = usuario.Nombre;
				user.Password = usuario.Passwd;
				user.Habilitado = usuario.Activo;
				user.IdTipo = usuario.Tipo;

				List<UserDeviceInfo> users = new List<UserDeviceInfo>();
				users.Add(user);

				bool result = device.ExportUserInfo(users, connection);
				
				//Actualizamos las huellas del usario
				if(result){
					int version = device.GetZKFingerVersion(connection);
						// An empty Codigo skips the fingerprint step, leaving only the user
						// information exported.
						if(!string.IsNullOrEmpty(usuario.Codigo)){
							//Obtenemos las huellas del checador
							List<HuellaItem> huellas = GetHuella(idChecador, usuario.Codigo);

							List<UserFingerInfo> fingers;
							// Same fallback as in ExportUsers: a user with no templates on this
							// checador but linked to an employee gets the templates matching the
							// device version.
							if(huellas.Count ==0 && usuario.IdEmpleado>0)
								fingers	= GetFingerByVersion(usuario.Codigo ,version);
							else{
								fingers	= TranslateHuellaToFinger(huellas);
							}

							// SaveTemplates is called even when the list is empty. There is no
							// single-user error here as there is in ExportUsers.
							device.SaveTemplates(fingers, connection);
							UpdateHuella(idChecador, version, fingers);
						}
				}

			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al exportar las huellas al dispositivo", ex);
			}

		}

		/// <summary>
		/// Eliminamos el usario del dispositivo
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="usuario"></param>
		public void DeleteUser(int idChecador, ChecadorUsuarioItem usuario){
			// The device is updated first. If the driver call throws, the directory row is not
			// deleted and the two stay as they were.
			try{
				//Cargamos el checador
				ChecadorInfo checador = GetDetailFromCache(idChecador);

				IDevice device = GetDevice(checador);
				DeviceConnection connection = GetDeviceConnection(checador);

				//Eliminamos del dispositivo el usuario
				device.DeleteUser(usuario.Codigo ,12 ,connection);
			
				//Eliminamos de la tabla de checadores el usuario.
				this.DeleteChecadorUsuario(usuario.ID);
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Errror al eliminar el usuario del dispositivo", ex);
			}
		}
		#endregion

		#region Método sobre el dispositivo

		/// <summary>
		/// Retornamos la instanca del dispositivo correspondiente al checador
		/// </summary>
		/// <param name="idChecador"></param>
		/// <returns></returns>
		private IDevice GetDevice(int idChecador){
			// A separate ChecadorService sharing the same connection and transaction is used only
			// to read the checador from the cache.
			ChecadorService ChecadorSvc = new ChecadorService(this.SessionID, this.Connection, this.Transaction);

			ChecadorInfo checador = ChecadorSvc.GetDetailFromCache(idChecador);

			return GetDevice(checador);
		}

		/// <summary>
		/// Retornamos la instanca del dispositivo correspondiente al checador
		/// </summary>
		/// <param name="checador"></param>
		/// <returns></returns>
		private IDevice GetDevice(ChecadorInfo checador){
			//Cargamos el driver del dispositivo
			FirmwareService FirmwareSvc = new FirmwareService(this.SessionID, this.Connection, this.Transaction);
			// The firmware record chosen by IdFirmware decides which driver implementation is
			// returned.
			FirmwareInfo firmware = FirmwareSvc.GetDetailFromCache(checador.IdFirmware);
			IDevice device =  FirmwareSvc.GetDriver(firmware);
			return device;
		}

		/// <summary>
		/// Retornamos la información de conexión del dispotivo
		/// </summary>
		/// <param name="idChecador"></param>
		/// <returns></returns>
		private DeviceConnection GetDeviceConnection(int idChecador){
			//Cargamos el checador
			ChecadorService ChecadorSvc = new ChecadorService(this.SessionID, this.Connection, this.Transaction);

			ChecadorInfo checador = ChecadorSvc.GetDetailFromCache(idChecador);

			//Cargamos la conexión
			return GetDeviceConnection(checador);
		}

		/// <summary>
		/// Propiedades de conexión con el dispositivo.
		/// </summary>
		/// <param name="checador"></param>
		/// <returns></returns>
		private DeviceConnection GetDeviceConnection(ChecadorInfo checador){
			// MachineNumber is taken from the checador's own id. The connection type is always IP.
			// TipoConexion, ComPort, BaudRate and Password are not carried into the connection.
			DeviceConnection connection = new DeviceConnection();
			connection.MachineNumber = (checador.Identity);
			connection.TypeConnection = DeviceTypeConnection.IP;
			connection.IP = checador.DireccionIp;
			connection.Port = Convert.ToInt32(checador.Puerto);
			connection.EnlaceRemoto = checador.EnlaceRemoto;
			connection.DireccionEnlace = checador.DireccionEnlace;
			// The remote-link values are passed through unchanged. How they are used is up to the
			// driver.
			connection.PuertoEnlace = checador.PuertoEnlace;

			return connection;
		}

		#endregion
		
		#region Metodos de Checador Usuario
		/// <summary>
		/// Actualizamos el estado de los usuarios del checador en base a la informacion recabada del dispositivo
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="usuarios"></param>
		public void UpdateUsuarioChecador(int idChecador, List<UserDeviceInfo> usuarios){
			// Applies the single-user overload to each item in order. A failure stops the loop,
			// and earlier users stay saved.
			usuarios.ForEach(item=>{
				this.UpdateUsuarioChecador(idChecador, item);
			});
		}

		public void UpdateUsuarioChecador(int idChecador,  UserDeviceInfo usuario){

			// Finds the directory entry by device code, or starts a new one when none exists. The
			// save below then creates or updates the row.
			try{
				//Creamos o Cargamos el usuario de la lista
				ChecadorUsuarioItem checadorUsuario = this.GetChecadorUsuario(idChecador, usuario.CodigoChecador)?? new ChecadorUsuarioItem();

				//Pasamos los datos del checador al usuario
				checadorUsuario.Codigo = usuario.CodigoChecador;
				checadorUsuario.Nombre = usuario.NombreCorto;
				checadorUsuario.Passwd = usuario.Password;
				// Activo is not copied here. The enabled flag is applied separately through
				// StatusChecadorUsuario after the save.
				checadorUsuario.Tipo = usuario.IdTipo;

				//Actualizamos o creamos  el usuario en la base de datos
				this.UpdateChecadorUsuario( idChecador , checadorUsuario);


				//Se sincroniza el estado del usuario.
				this.StatusChecadorUsuario(checadorUsuario.ID, usuario.Habilitado);
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Erro al actualizar el usaurio del checador", ex);
			}
		}

		/// <summary>
		/// Actualizamos la información de los usuarios del checador
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="item"></param>
		public void UpdateChecadorUsuario(int idChecador,  ChecadorUsuarioItem item) {

			// Create-or-update through ChecadorUsuariosUPD. @ID is input/output, and the value the
			// procedure returns is written back into item.ID, so callers see the id of a new row.
			// The audit fields come from the current session.
			try{
				StoredProcedure SP = new StoredProcedure("RH", "ChecadoresUsuariosUPD", this.Connection, this.Transaction);
				SP.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;
				SP.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador;
				SP.Parameters.Add("@Codigo", DbType.String).Value = item.Codigo;
				SP.Parameters.Add("@Nombre", DbType.String).Value = item.Nombre;
				SP.Parameters.Add("@Passwd", DbType.String).Value = item.Passwd;
				SP.Parameters.Add("@Tipo", DbType.Int32).Value = item.Tipo;
				SP.Parameters.Add("@AfectaIncidencia", DbType.Boolean).Value = item.AfectaIncidencia;
				SP.Parameters.Add("@IdEmpleado", DbType.Int32).Value = item.IdEmpleado;

				SP.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
				SP.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;

				SP.Execute();

				// The (int) cast needs the procedure to return a non-null integer in @ID.
				item.ID =  (int)SP.Parameters["@ID"].Value;
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al actualizar el usaurio del checador", ex);
			}
		}
		
		/// <summary>
		/// Removes one directory row by its id. The device is not touched here.
		/// </summary>
		public void DeleteChecadorUsuario(int idChecadorUsuario) {
			try{

				StoredProcedure SP = new StoredProcedure("RH", "ChecadoresUsuariosDEL", this.Connection, this.Transaction);
				SP.Parameters.Add("@ID", DbType.Int32).Value = idChecadorUsuario;

				SP.Execute();
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al elminiar el usuario del checador", ex);
			}
		}
		
		/// <summary>
		/// Sets the active flag of a directory row and records the session user as the one who made
		/// the change.
		/// </summary>
		public void StatusChecadorUsuario(int idChecadorUsuario,  bool activo) {
			try{

				StoredProcedure SP = new StoredProcedure("RH", "ChecadoresUsuariosStatus", this.Connection, this.Transaction);
				SP.Parameters.Add("@ID", DbType.Int32).Value = idChecadorUsuario;
				SP.Parameters.Add("@Activo", DbType.Boolean).Value = activo;
				SP.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;

				SP.Execute();
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al elminiar el usuario del checador", ex);
			}
		}
		


		/// <summary>
		/// Obtenemos los usuarios de un checador
		/// </summary>
		/// <returns></returns>
		public List<ChecadorUsuarioItem> GetChecadorUsuario( int idChecador){
			// Maps each row of fxChecadoresUsauriosByChecador onto ChecadorUsuarioItem, then fills
			// in employee details for rows linked to an employee. No rows gives an empty list.
			try{
				FunctionSQL fn = new FunctionSQL("RH", "fxChecadoresUsauriosByChecador", this.Connection, this.Transaction);
				fn.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador;

				DataTable dtResult = fn.GetTable();

				List<ChecadorUsuarioItem> lista = DataTableUtils.ToList<ChecadorUsuarioItem>(dtResult);

				//Cargamos la informacion del empleado
				this.LoadInfoEmpleadoItem(lista);
				return lista;
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al consular los usuarios del checador", ex);
			}
		}
		
		/// <summary>
		/// Looks up one directory entry by checador and code. It returns null when nothing matches,
		/// and SingleOrDefault throws when more than one row matches.
		/// </summary>
		public ChecadorUsuarioItem GetChecadorUsuario(int idChecador, string codigo){
			try{
				FunctionSQL fn = new FunctionSQL("RH", "fxChecadoresUsauriosByCodigo", this.Connection, this.Transaction);
				fn.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador;
				fn.Parameters.Add("@Codigo", DbType.String).Value = codigo;

				DataTable dtResult = fn.GetTable();
				ChecadorUsuarioItem item = DataTableUtils.ToList<ChecadorUsuarioItem>(dtResult).SingleOrDefault();
				// Only a found item is enriched with employee details. The null result goes back
				// to the caller as it is.
				if(item != null)
					this.LoadInfoEmpleadoItem(item);

				return item;
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al consular los usuarios del checador", ex);
			}
		}
		
		/// <summary>
		/// Same as the code lookup, but keyed by employee id through
		/// fxChecadoresUsauriosByEmpleado.
		/// </summary>
		public ChecadorUsuarioItem GetChecadorUsuario(int idChecador, int idEmpleado){
			try{
				FunctionSQL fn = new FunctionSQL("RH", "fxChecadoresUsauriosByEmpleado", this.Connection, this.Transaction);
				fn.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador;
				fn.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;

				DataTable dtResult = fn.GetTable();
				ChecadorUsuarioItem item = DataTableUtils.ToList<ChecadorUsuarioItem>(dtResult).SingleOrDefault();
				if(item != null)
					this.LoadInfoEmpleadoItem(item);

				return item;
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al consular los usuarios del checador", ex);
			}
		}

		public List<ChecadorUsuarioItem> GetChecadoresByEmpleado( int IdEmpleado){
			try{
				FunctionSQL fn = new FunctionSQL("RH", "fxChecadoresUsauriosByEmpleado", this.Connection, this.Transaction);
				fn.Parameters.Add("@IdChecador", DbType.Int32).Value = 0;
				fn.Parameters.Add("@IdEmpleado", DbType.Int32).Value = IdEmpleado;
				
				DataTable dtResult = fn.GetTable();
				List<ChecadorUsuarioItem> result = DataTableUtils.ToList<ChecadorUsuarioItem>(dtResult);
				return result;
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al consular los usuarios del checador", ex);
			}
		}
		
		/// <summary>
		/// Cargamos la información del empleado correspondiente a la lista de usuarios del checador
		/// </summary>
		/// <param name="usuarios"></param>
		private List<ChecadorUsuarioItem> LoadInfoEmpleadoItem( List<ChecadorUsuarioItem> usuarios){

			// Only entries linked to an employee (IdEmpleado > 0) are enriched. The list is
			// changed in place and returned.
			usuarios.ForEach(item => {
				if(item.IdEmpleado> 0){
					this.LoadInfoEmpleadoItem(item);
				}
			});

			return usuarios;
		}

		/// <summary>
		/// Cargamos la información del empleado correspondiente al usuario
		/// </summary>
		/// <param name="usuario"></param>
		private void LoadInfoEmpleadoItem(ChecadorUsuarioItem usuario){
			//Cargamos la informacion del empleado asociado.
			EmpleadoService EmpleadoSvc = new EmpleadoService(this.SessionID, this.Connection, this.Transaction);
			// Reads the employee from the EmpleadoService cache, sharing this instance's
			// connection and transaction.
			EmpleadoInfo empleado = EmpleadoSvc.GetDetailFromCache(usuario.IdEmpleado);

			usuario.Empleado.ID = empleado.Identity;
			usuario.Empleado.Codigo = empleado.Code;
			// The full name joins the three parts with single spaces. Example: "A", "B" and an
			// empty third part give "A B " with a trailing space. The Empleado object on the item
			// must already exist.
			usuario.Empleado.Nombre = empleado.Persona.Nombre + " "+ empleado.Persona.ApellidoPaterno +" "+ empleado.Persona.ApellidoMaterno;

		}
		#endregion

		#region Metodos de Huellas
		/// <summary>
		/// Actualizamos las huellas del usuario en la lista
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="fingers"></param>
		public void UpdateHuella( int idChecador, int version,  List<UserFingerInfo> fingers){
			// Saves each template in order with the same version. A failure stops the loop.
			fingers.ForEach(finger=>{
				this.UpdateHuella(idChecador, version, finger);
			});
		}
		/// <summary>
		/// Actualizamos la huella por usuario 
		/// Si la huella no se encuentra registrado en el usuario se crea
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="version"></param>
		/// <param name="finger"></param>
		public void UpdateHuella(int idChecador, int version, UserFingerInfo finger){
			// Create-or-update keyed by checador, user code and finger id. An existing template
			// keeps its ID and gets the new data and version.
			try{
				//Se crea o carga la huella dependiendo de si existe o no en el directorio
				HuellaItem huella = this.GetHuella(idChecador, finger.CodigoUsuario ,finger.IdDedo) ?? new HuellaItem();

				//Pasamos los datos de la conexión a la huella
				huella.Codigo = finger.CodigoUsuario;
				huella.Identificador = finger.IdDedo;
				huella.Huella = finger.Huella;
				huella.Version =version;

				//Salvamos la información de la huella en la base de datos
				this.UpdateHuella(idChecador, huella);

				//Actualizamos la huella del dispositivo.
				this.StatusHuella(huella.ID, true);
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al actualizar la huella", ex);
			}
		}
		
		/// <summary>
		/// Actualizamos la información de la huella 
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="huella"></param>
		public void UpdateHuella(int idChecador, HuellaItem huella) {

			// Create-or-update through HuellasUPD. A null template is sent as an empty string, and
			// the id the procedure returns is written back into huella.ID.
			try{
				StoredProcedure SP = new StoredProcedure("RH", "HuellasUPD", this.Connection, this.Transaction);
				SP.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = huella.ID;
				SP.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador;
				SP.Parameters.Add("@Codigo", DbType.String).Value = huella.Codigo;
				SP.Parameters.Add("@Identificador", DbType.Int32).Value = huella.Identificador;
				SP.Parameters.Add("@Huella", DbType.String).Value = huella.Huella ?? string.Empty;
				SP.Parameters.Add("@Version", DbType.Int32).Value = huella.Version;

				SP.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
				SP.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;

				SP.Execute();

				huella.ID =  (int)SP.Parameters["@ID"].Value;
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al actaulizar la huella", ex);
			}
		}
		
		/// <summary>
		/// Removes one template row by its id. The device is not touched.
		/// </summary>
		public void DeleteHuella(int idHuella) {
			try{

				StoredProcedure SP = new StoredProcedure("RH", "HuellasDEL", this.Connection, this.Transaction);
				SP.Parameters.Add("@ID", DbType.Int32).Value = idHuella;

				SP.Execute();
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al elminiar la huella", ex);
			}
		}


		/// <summary>
		/// Sets the active flag of a template and records the session user.
		/// </summary>
		public void StatusHuella(int idHuella,  bool activo) {
			try{

				StoredProcedure SP = new StoredProcedure("RH", "HuellasStatus", this.Connection, this.Transaction);
				SP.Parameters.Add("@ID", DbType.Int32).Value = idHuella;
				SP.Parameters.Add("@Activo", DbType.Boolean).Value = activo;
				SP.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;

				SP.Execute();
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al actualizar la huella", ex);
			}
		}
		
		/// <summary>
		/// Obtenemos las huellas de un usuario del checador
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="codigo"></param>
		/// <returns></returns>
		public List<HuellaItem> GetHuella( int idChecador, string codigo){
			// Returns all stored templates of one user code on one checador, or an empty list.
			try{
				FunctionSQL fn = new FunctionSQL("RH", "fxHuellasByCodigo", this.Connection, this.Transaction);
				fn.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador;
				fn.Parameters.Add("@Codigo", DbType.String).Value = codigo;

				DataTable dtResult = fn.GetTable();
				return  DataTableUtils.ToList<HuellaItem>(dtResult);
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al consular las huellas del usuario", ex);
			}
		}

		/// <summary>
		/// Obtenemos las huellas registradas del empleado
		/// </summary>
		/// <param name="codigo"></param>
		/// <returns></returns>
		public List<HuellaItem> GetHuellaFirst( string codigo){
			// Looks up templates by user code alone, across every checador. ExportUsers uses it to
			// reuse templates enrolled elsewhere.
			try{
				FunctionSQL fn = new FunctionSQL("RH", "fxHuellasByCodigoSEL", this.Connection, this.Transaction);
				fn.Parameters.Add("@Codigo", DbType.String).Value = codigo;
				DataTable dtResult = fn.GetTable();
				return  DataTableUtils.ToList<HuellaItem>(dtResult);
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al consular las huellas del usuario", ex);
			}
		}

		/// <summary>
		/// Finds a single template by checador, code and finger id. It returns null when none
		/// exists and throws if more than one row matches.
		/// </summary>
		public HuellaItem GetHuella(int idChecador, string codigo, int identificador){
			try{
				FunctionSQL fn = new FunctionSQL("RH", "fxHuellasByIdentificador", this.Connection, this.Transaction);
				fn.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador;
				fn.Parameters.Add("@Codigo", DbType.String).Value = codigo;
				fn.Parameters.Add("@Identificador", DbType.Int32).Value = identificador;
				DataTable dtResult = fn.GetTable();
				
				return DataTableUtils.ToList<HuellaItem>(dtResult).SingleOrDefault();
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al consular las huellas del usuario", ex);
			}
		}

		/// <summary>
		/// Optenemos la huella del empleado del checador indicado
		/// </summary>
		/// <param name="CodigoEmpleado"></param>
		/// <param name="version"></param>
		/// <returns></returns>
		public List<UserFingerInfo> GetFingerByVersion(string CodigoEmpleado, int version){

			// Finds a checador holding this code's templates with the given version, then returns
			// that checador's templates for the code. When the scalar is 0 or less, an empty list
			// is returned.
			try{

				FunctionSQL fn = new FunctionSQL("RH", "fxChecadorVersion", this.Connection, this.Transaction);
				fn.Parameters.Add("@Codigo", DbType.String).Value = CodigoEmpleado;
				fn.Parameters.Add("@Version", DbType.Int32).Value = version;

				// The (int) cast needs the function to return a non-null integer.
				int idChecador= (int)fn.GetScalar();

				List<HuellaItem> list = new List<HuellaItem>();
				if(idChecador>0){
					// The directory entry found on the other checador supplies the code used to
					// fetch its templates.
					ChecadorUsuarioItem usuario = this.GetChecadorUsuario(idChecador, CodigoEmpleado);
					list = this.GetHuella(idChecador, usuario.Codigo);
				}
				
				return this.TranslateHuellaToFinger(list);
			}
			catch(BusinessException ex){
				throw ex;
			}
			catch(Exception ex){
				throw new BusinessException("Error al consultar las huellas", ex);
			}
		}
		/// <summary>
		/// Translation method for finger format to fingerItem Format
		/// </summary>
		/// <param name="huellas"></param>
		/// <returns></returns>
		public List<UserFingerInfo> TranslateHuellaToFinger(List<HuellaItem> huellas){
			
			// Copies template data, finger id and code into device objects. The stored version is
			// not carried over. An empty input gives an empty output.
			List<UserFingerInfo> fingers = new List<UserFingerInfo>();

			huellas.ForEach(huella =>{
				UserFingerInfo finger = new UserFingerInfo();
				finger.Huella = huella.Huella;
				finger.IdDedo = huella.Identificador;
				finger.CodigoUsuario = huella.Codigo;
				fingers.Add(finger);
			});
			
			return fingers;
		}
		
		/// <summary>
		/// Translation method for finger format to fingerItem Format
		/// </summary>
		/// <param name="fingers"></param>
		/// <returns></returns>
		public List<HuellaItem> TranslateFingerToHuella(int idChecador, int version, List<UserFingerInfo> fingers){
			
			// With idChecador > 0, an existing stored template is reused so its ID is kept.
			// Otherwise every item is new. Nothing is saved here.
			List<HuellaItem> items = new List<HuellaItem>();

			fingers.ForEach(finger =>{
				HuellaItem huella = idChecador > 0? this.GetHuella(idChecador, finger.CodigoUsuario ,finger.IdDedo) ?? new HuellaItem(): new HuellaItem();
				huella.Codigo = finger.CodigoUsuario;
				huella.Identificador = finger.IdDedo;
				huella.Huella = finger.Huella;
				huella.Version =version;
				items.Add(huella);
			});
			return items;
		}
		#endregion

		#region Métodos de Checada

		/// <summary>
		/// Actualizamos la información de la transacción por parte del checador
		/// </summary>
		/// <param name="idChecador"></param>
		/// <param name="transacciones"></param>
		public void UpdateTransaccion(int idChecador,  List<TransaccionInfo> transacciones){

			// Saves each downloaded transaction in order. A failure stops the loop, and earlier
			// rows stay written.
			transacciones.ForEach(transaccion=>{
				this.UpdateTransaccion(idChecador, transaccion);
			});	
			
		}

		public void UpdateTransaccion( int idChecador,  TransaccionInfo transaccion) {
			try{
				// Only the device fields are mapped. IdEmpleado, Procesada, Manual and IdMotivo
				// keep the defaults of a new TransaccionItem.
				TransaccionItem trans = new TransaccionItem();
				trans.Codigo = transaccion.UserId;
				trans.Fecha = transaccion.TransDate;
				trans.ModoVerificacion = transaccion.VerifyMode;
				trans.inOutMotivo = transaccion.inOutMode;
				trans.IdChecador = idChecador;

				this.UpdateTransaccion(trans);
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al registrar la transacción", ex);
			}
		}

		/// <summary>
		/// Actualizamos la información de la transacción obtenida del checador sobre las transacciones del empleado
		/// </summary>
		/// <param name="transacciones"></param>
		public void UpdateTransaccion( List<TransaccionItem> transacciones, bool reprocesar = false) {

			try{

				// Deleted rows are removed first, then every row that is neither UNCHANGED nor
				// DELETED is saved.
				transacciones.Where(t=> t.State == "DELETED")?.ToList()?.ForEach(t=>{
					this.DeleteTransaccion(t.ID);
				});

				transacciones.Where(t=> t.State != "UNCHANGED" && t.State != "DELETED")?.ToList()?.ForEach(t=>{
					this.UpdateTransaccion(t);
				});

				if(reprocesar){
					
					// Re-evaluation is queued for each distinct employee-and-day pair in the whole
					// list, including unchanged and deleted rows.
					EvaluacionKardexService EvaluacionKardexSvc = new EvaluacionKardexService( this.SessionID, this.Connection, this.Transaction);				

					// The anonymous type compares by value, so Distinct merges pairs. Example:
					// three punches of employee 7, two on one day and one on the next, give two
					// Enqueue calls. The time of day is dropped by .Date.
					transacciones.Select(trans=> new{trans.IdEmpleado, Fecha = trans.Fecha.Date }).Distinct().ToList().ForEach(transaccion=>{
						EvaluacionKardexSvc.Enqueue(transaccion.IdEmpleado, transaccion.Fecha,true, true, false);
					});
				}

			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al procesar las transacciones del empleado", ex);
			}
		}
		/// <summary>
		/// Guardamos la información de la transacción en la checada que se importa del checador
		/// </summary>
		/// <param name="transaccion"></param>
		public void UpdateTransaccion( TransaccionItem transaccion) {

			// Writes through TransaccionesINS. @ID is input/output, and the returned id is copied
			// back into the item. The audit fields come from the session.
			try{
				StoredProcedure SP = new StoredProcedure("RH", "TransaccionesINS", this.Connection, this.Transaction);
				SP.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = transaccion.ID;
				SP.Parameters.Add("@IdChecador", DbType.Int32).Value = transaccion.IdChecador;
				SP.Parameters.Add("@Codigo", DbType.String).Value = transaccion.Codigo;
				SP.Parameters.Add("@IdEmpleado", DbType.Int32).Value = transaccion.IdEmpleado;
				SP.Parameters.Add("@Fecha", DbType.DateTime).Value = transaccion.Fecha;
				SP.Parameters.Add("@Procesada", DbType.Boolean).Value = transaccion.Procesada;
				
				SP.Parameters.Add("@ModoVerificacion", DbType.Int32).Value = transaccion.ModoVerificacion;
				SP.Parameters.Add("@Manual", DbType.Boolean).Value = transaccion.Manual;
				SP.Parameters.Add("@inOutMotivo", DbType.Int32).Value = transaccion.inOutMotivo;
				SP.Parameters.Add("@IdMotivo", DbType.Int32).Value = transaccion.IdMotivo;

				SP.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
				SP.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;

				SP.Execute();

				transaccion.ID =  (int)SP.Parameters["@ID"].Value;
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al registrar la transacción", ex);
			}
		}
		
		/// <summary>
		/// Eliminamos la información de una transaccion del empleado
		/// </summary>
		/// <param name="idTransaccion"></param>
		public void DeleteTransaccion(int idTransaccion) {
			// Removes one transaction row by its id.
			try{

				StoredProcedure SP = new StoredProcedure("RH", "TransaccionesDEL", this.Connection, this.Transaction);
				SP.Parameters.Add("@ID", DbType.Int32).Value = idTransaccion;

				SP.Execute();
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al eliminar la transacción", ex);
			}
		}
		
		/// <summary>
		/// Obtenemos las checadas por fecha
		/// </summary>
		/// <param name="fecha"></param>
		/// <returns></returns>
		public List<TransaccionItem> GetTransacciones(DateTime fecha, int? idChecador = null, string codigo = null) {
			// A null checador or code is sent as DBNull. The date is cut to midnight, so 17:45 on
			// a day is sent as 00:00 of that day.
			try{
				FunctionSQL fn = new FunctionSQL("RH", "fxTransaccionesByFecha", this.Connection, this.Transaction);

				if(idChecador.HasValue)
					fn.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador.Value;
				else
					fn.Parameters.Add("@IdChecador", DbType.Int32).Value = DBNull.Value;
				
				if(codigo==null)
					fn.Parameters.Add("@Codigo", DbType.String).Value = DBNull.Value;
				else
					fn.Parameters.Add("@Codigo", DbType.String).Value = codigo;
				
				fn.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;

				DataTable dtResult = fn.GetTable();
				return  DataTableUtils.ToList<TransaccionItem>(dtResult);
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al consultar las transacciones", ex);
			}
		}
		
		public List<TransaccionItem> GetTransaccionesEmpleado(DateTime fechaIni, DateTime fechaFin, int idEmpleado, int? idChecador = null) {
			// Both bounds are cut to midnight before the range is sent.
			try{
				FunctionSQL fn = new FunctionSQL("RH", "fxTransaccionesEmpleado", this.Connection, this.Transaction);
				fn.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni.Date;
				fn.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin.Date;

				if(idChecador.HasValue)
					fn.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador.Value;
				else
					fn.Parameters.Add("@IdChecador", DbType.Int32).Value = DBNull.Value;

				fn.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
				
				DataTable dtResult = fn.GetTable();

				List<TransaccionItem> list = DataTableUtils.ToList<TransaccionItem>(dtResult);

				//Adecuamos la información con respecto al empleado.
				list.ForEach(transaccion =>{
					// For manual punches, the creating user is looked up through UsuarioService,
					// which is created anew for each such row, and that user's Code is shown in
					// Usuario.
					if(transaccion.Manual){
						UsuarioService UsuarioSvc = new UsuarioService(this.SessionID, this.Connection, this.Transaction);
						UsuarioInfo user = UsuarioSvc.GetDetailFromCache(transaccion.UserCreate);

						transaccion.Usuario = user.Code; 
					}
				});

				return list;
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al consultar las transacciones", ex);
			}
		}
		


		public DataTable GetFechaPendientes(DateTime fecha, int? idEmpleado = null) {
			// The date is cut to midnight, and a missing employee id is sent as DBNull. The raw
			// table is returned.
			try{
				FunctionSQL fn = new FunctionSQL("RH", "fxTransaccionesPendientes", this.Connection, this.Transaction);
				
				fn.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;
				
				if(idEmpleado.HasValue)
					fn.Parameters.Add("@IdEmpleado", DbType.Int32).Value =idEmpleado.Value;
				else
					fn.Parameters.Add("@IdEmpleado", DbType.Int32).Value = DBNull.Value;


				return fn.GetTable();
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al  consultar fechas pendientes", ex);
			}	
		}
		
		/// <summary>
		/// Descargams las transacciones directamente del dispositivo
		/// </summary>
		/// <param name="idChecador"></param>
		public List<TransaccionInfo> DownloadTransacciones( int idChecador){
			// Has no try block, so a failure while loading the checador reaches the caller
			// unwrapped.
			ChecadorInfo checador =  this.GetDetailFromCache(idChecador);
			return this.DownloadTransacciones(checador);			
		}

		/// <summary>
		/// Descargams las transacciones directamente del dispositivo
		/// </summary>
		/// <param name="checador"></param>
		public List<TransaccionInfo> DownloadTransacciones(ChecadorInfo checador){
			// Reads the punches stored on the device and returns them without saving them.
			// UpdateTransaccion(int, list) is the method that persists them.
			try{
				IDevice device = null;
				//Cargamos la informacion del driver 
				FirmwareService FirmwareSvc = null;
				// The firmware record is cached on the passed checador object, so a second call on
				// the same object skips the lookup.
				if(checador.Firmware==null){
					FirmwareSvc = new FirmwareService(this.SessionID, this.Connection, this.Transaction);
					checador.Firmware = FirmwareSvc.GetDetailFromCache(checador.IdFirmware);
				}

				// When the firmware was already set, the service used for the driver is created
				// with the session only, without this instance's connection or transaction.
				FirmwareSvc  = FirmwareSvc ?? new FirmwareService(this.SessionID) ;

				device = FirmwareSvc.GetDriver(checador.Firmware);

				DeviceConnection connection = this.GetDeviceConnection(checador);

				//Leemos las transacciones del checador
				return  device.ReadTransactons(connection);

			}
			catch(BusinessException ex){
				throw ex;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al consultar la información en el dispositivo", ex);
			}
		}
		
		#endregion

		#region ChecadorSchedule

		/// <summary>
		/// Cargamos la lista de eventos de un checador
		/// </summary>
		/// <param name="idSchecdule"></param>
		/// <returns></returns>
		public List<ChecadorScheduleItem> LoadChecadorSchedule(int idSchecdule){
			// Loads the schedule rows, then attaches to each one the cached checador and its event
			// from the cached event list.
			try{
				FunctionSQL fn = new FunctionSQL("RH", "fxChecadoresSchedules", this.Connection, this.Transaction);
				fn.Parameters.Add("@IdSchedule", DbType.Int32).Value = idSchecdule;
				DataTable dtSchedules = fn.GetTable();
				List<ChecadorScheduleItem> result = DataTableUtils.ToList<ChecadorScheduleItem>(dtSchedules);

				result.ForEach(item=>{
					// A new ChecadorService sharing connection and transaction is created for each
					// row only to read the checador from the cache.
					ChecadorService ChecadorSvc = new ChecadorService(this.SessionID, this.Connection, this.Transaction);
					item.Checador = ChecadorSvc.GetDetailFromCache( item.IdChecador);
					item.Evento = GetChecadorEvento(item.IdChecadorEvento);
				});


				return result;
			}
			catch(BusinessException e){
				throw e;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al cargar la información", ex);
			}
		}
		
		public ChecadorEventoInfo GetChecadorEvento(int idChecadorEvento){
			// Returns null when no event in the cached list has that id.
			List<ChecadorEventoInfo> eventos =  this.GetChecadorEvento();
			return eventos.FirstOrDefault(e=> e.IdChecadorEvento == idChecadorEvento);
		}

		public List<ChecadorEventoInfo> GetChecadorEvento(){

			// The event list is kept in Server.Cache under a fixed key for one day. Callers get
			// the shared cached list itself, so changing it changes what later callers see.
			string CacheKey = "RH_CHECADOR_EVENTOS";
			List<ChecadorEventoInfo> list = new List<ChecadorEventoInfo>();

			if(Server.Cache.Contains(CacheKey)){
				list = (List<ChecadorEventoInfo>)Server.Cache[CacheKey];
			}
			else{
				try{
					FunctionSQL fn = new FunctionSQL("RH", "fxChecadoresEventos", this.Connection, this.Transaction);
					DataTable dtResult = fn.GetTable();

					list = DataTableUtils.ToList<ChecadorEventoInfo>(dtResult);
					// The cache is filled only after a successful load. A failure is wrapped and
					// nothing is cached.
					Server.Cache.Add(CacheKey,  list , TimeSpan.FromDays( 1));
				}
				catch(Exception ex){
					throw new BusinessException("Error al cargar la lista eventos del checador",ex);
				}
			}
			return list;
		}

		#endregion

		#region ZKWebNet
		public void SaveNBiometricFinger(int idChecador, string codigoUsuario, int dedo, string finger){
			try{
			}
			catch(BusinessException ex){
				throw ex;
			}
			catch(Exception ex ){
				throw new BusinessException("Error al guardar e ", ex);
			}
		}
		#endregion
		
		#region Nuevos Métodos UniMobile

		/// <summary>
		/// Obtenemos el ID del chechador con número de serie
		/// </summary>
		/// <param name="numSerie"></param>
		/// <returns></returns>
		public int GetIdChecador( string numSerie) {
			// Built with the connection only, so it runs outside the current transaction. A null
			// or non-numeric scalar ends up as a BusinessException through the ToString and
			// Convert steps.
			try {
				FunctionSQL fn = new FunctionSQL("RH", "fxChecadoresIDbyNumSerie", this.Connection);
				fn.Parameters.Add("@NumSerie", DbType.String).Value = numSerie;

				return Convert.ToInt32( fn.GetScalar().ToString());
			}
			catch(Exception ex) {
				throw new BusinessException("Error al consultar la información del checador", ex);
			}
		}
		
		/// <summary>
		/// Obtenemos los empleados del checador
		/// </summary>
		/// <param name="idChecador"></param>
		/// <returns></returns>
		public DataTable GetEmpleadosChecador(int idChecador) {
			DataTable dt = null;
			try {
				
				// Runs outside the current transaction and returns the raw table.
				FunctionSQL fn = new FunctionSQL("RH", "fxChecadoresUsuarios", this.Connection);
				fn.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador;
				dt = fn.GetTable();
			}
			catch(Exception ex) {
				throw new BusinessException("Error al consultar los empleados del checador", ex);
			}
			return dt;
		}

		/// <summary>
		/// Obtenemos la información de empleado con IdChecador usuario
		/// </summary>
		/// <param name="idEmpleado"></param>
		/// <returns></returns>
		public DataTable GetEmpleadoInfo( int idEmpleado) {
			DataTable dt = null;
			try {
				// The idEmpleado argument is sent as @IdChecadorUsuario.
				FunctionSQL fn = new FunctionSQL("RH", "fxEmpleadoChecadorSEL", this.Connection);
				fn.Parameters.Add("@IdChecadorUsuario", DbType.Int32).Value = idEmpleado;
				dt = fn.GetTable();
			}
			catch(Exception ex) {
				throw new BusinessException("Error al consultar la información del empleado", ex);
			}
			return dt;
		}

		/// <summary>
		/// Obtenemos las huellas del empleado
		/// </summary>
		/// <param name="idEmpleado"></param>
		/// <returns></returns>
		public DataTable GetHuellasEmpleado(int idEmpleado, int idChecador) {
			DataTable dt = null;
			try {
				FunctionSQL fn = new FunctionSQL("RH", "fxHuellasEmpleadoLST", this.Connection);
				// The idEmpleado argument is sent as @IdChecadorUsuario, together with the
				// checador id.
				fn.Parameters.Add("@IdChecadorUsuario", DbType.Int32).Value = idEmpleado;
				fn.Parameters.Add("@IdChecador", DbType.Int32).Value= idChecador;
				dt = fn.GetTable();
			}
			catch(Exception ex) {
				throw new BusinessException("Error al consultar las huellas del empleado", ex);
			}
			return dt;
		}
		
		public void SetUsuarioChecador(int IdChecador, ChecadorUsuarioCel usuario) {
			try {
				// Uses ChecadorUsuarioUPD, which differs from ChecadorUsuariosUPD used elsewhere.
				// Activo is written in the same call, no audit fields are sent, and the id is not
				// read back.
				StoredProcedure sp = new StoredProcedure("RH", "ChecadorUsuarioUPD", this.Connection, this.Transaction);
				sp.Parameters.Add("@IdChecadorUsuario", DbType.Int32).Value = usuario.Identity;
				sp.Parameters.Add("@IdChecador", DbType.Int32).Value = IdChecador ;
				sp.Parameters.Add("@Codigo", DbType.String).Value = usuario.Code;
				sp.Parameters.Add("@Nombre", DbType.String).Value = usuario.NombreCorto;
				sp.Parameters.Add("@Tipo", DbType.Int32).Value = usuario.Tipo;
				sp.Parameters.Add("@AfectaIncidencia", DbType.Boolean).Value = usuario.AfectaIncidencia;
				sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = usuario.IdEmpleado;
				sp.Parameters.Add("@Activo", DbType.Boolean).Value =  usuario.Activo;
				sp.Execute();
			}
			catch(Exception ex) {
				throw new BusinessException("Error al guardar la información del usuario", ex);
			}
		}

		public void SaveHuellaEmpleado(int IdChecador, HuellaUsuarioCel huella) {
			try {
				// Uses the same HuellasUPD procedure as UpdateHuella, but @ID is input only, so a
				// new row's id is not returned to the caller.
				StoredProcedure SP = new StoredProcedure("RH", "HuellasUPD", this.Connection, this.Transaction);
				SP.Parameters.Add("@ID", DbType.Int32).Value = huella.Identity;
				SP.Parameters.Add("@IdChecador", DbType.Int32).Value = IdChecador;
				SP.Parameters.Add("@Codigo", DbType.Int32).Value = huella.Code;
				SP.Parameters.Add("@Identificador", DbType.Int32).Value = huella.Identificador;
				SP.Parameters.Add("@Huella", DbType.String).Value = huella.Huella;
				SP.Parameters.Add("@Version", DbType.Int32).Value = huella.Version;

				// The audit fields are fixed values, user 1 and workstation "Server", instead of
				// the session's user and workstation.
				SP.Parameters.Add("@UserUpdate", DbType.Int32).Value = 1;
				SP.Parameters.Add("@PCUpdate", DbType.String).Value = "Server";

				SP.Execute();
			}
			catch(Exception ex) {
				throw new BusinessException("Error al guardar la información del usuario", ex);
			}

		}

		public DataTable GetHuellasChecador(int IdChecador) {
			DataTable dt = null;
			try {
				// Returns the raw table of templates stored for one checador.
				FunctionSQL fn = new FunctionSQL("RH", "fxGetHuellasChecador", this.Connection, this.Transaction);
				fn.Parameters.Add("@IdChecador", DbType.Int32).Value = IdChecador;
				dt = fn.GetTable();
			}
			catch(Exception ex) {
				throw new BusinessException("Error al consultar las huellas del checador", ex);
			}
			return dt;
		}

		public string  ApplyIncidenciaEmpleado(string Codigo, DateTime Fecha) {
			string retorno = null;
			try {

				
				
				// Returns the procedure's scalar as text. A null scalar makes ToString throw, and
				// that error is wrapped in the BusinessException.
				Miratix.Data.StoredProcedure SP = new StoredProcedure("RH", "ApplyIncidenciaEmpleado", this.Connection, this.Transaction);
				SP.Parameters.Add("@Codigo", DbType.String).Value = Codigo;
				SP.Parameters.Add("@Fecha", DbType.DateTime).Value = Fecha;
				retorno = SP.GetScalar().ToString();
				
			}
			catch(Exception ex) {
				throw new BusinessException("Error al consultar las incidencias del empleado ", ex);
			}

			return retorno;

		}
		#endregion

		#region NuevoMetodosEventosUsuarios

		public DataTable SearchEventos(int idBranch, DateTime FechaIni, DateTime FechaFin) {
			// Has no try block, so database errors reach the caller unwrapped. Built without the
			// current transaction.
			FunctionSQL fn = new FunctionSQL("RH", "fxEventosUsuariosLST", this.Connection);
			fn.Parameters.Add("@FechaIni", DbType.DateTime).Value = FechaIni;
			fn.Parameters.Add("@FechaFin", DbType.DateTime).Value = FechaFin;
			fn.Parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
			return fn.GetTable();
		}

		public void SaveEventoUsuario( EventosUsuarioInfo eventosUsuario) {

			// Create-or-update of one user event with no error wrapping. The user id comes from
			// the event object, not from the session.
			StoredProcedure SP = new StoredProcedure("RH", "EventosUsuarioUPD", this.Connection, this.Transaction);
			SP.Parameters.Add("@ID", DbType.Int32).Value = eventosUsuario.IdEventoUsuario;
			SP.Parameters.Add("@Fecha", DbType.DateTime).Value = eventosUsuario.Fecha;
			SP.Parameters.Add("@IdEmpleado", DbType.Int32).Value = eventosUsuario.IdEmpleado;
			SP.Parameters.Add("@Codigo", DbType.String).Value = eventosUsuario.Codigo;
			SP.Parameters.Add("@IdChecador", DbType.Int32).Value = eventosUsuario.IdChecador;
			SP.Parameters.Add("@IdEventoTipo", DbType.Int32).Value = eventosUsuario.IdEventoTipo;
			SP.Parameters.Add("@Restringir", DbType.Boolean).Value = eventosUsuario.Restringir;
			SP.Parameters.Add("@Mensaje", DbType.String).Value = eventosUsuario.Mensaje;
			SP.Parameters.Add("@Aplicado", DbType.Boolean).Value = eventosUsuario.Aplicado;
			// @HoraAplicado is sent only for applied events. When Aplicado is false, the parameter
			// is left out of the call entirely.
			if (eventosUsuario.Aplicado)
			SP.Parameters.Add("@HoraAplicado", DbType.DateTime).Value = eventosUsuario.HoraAplicado;
			SP.Parameters.Add("@Activo", DbType.Boolean).Value = eventosUsuario.Activo;
			SP.Parameters.Add("@User", DbType.Int32).Value = eventosUsuario.IdUser;
			SP.Execute();
		}


		public DataTable GetEventosUsuarioInfo(int idEventoUsuario) {
			// Runs outside the current transaction and returns the raw table.
			FunctionSQL fn = new FunctionSQL("RH", "fxEventosUsuarioSEL", this.Connection);
				fn.Parameters.Add("@IdEventoUsuario", DbType.Int32).Value = idEventoUsuario;
			return fn.GetTable();
		}

		public List<EventosUsuarioInfo>  GetEventosEmpleado(int IdEmpleado, DateTime FechaIni, DateTime FechaFin) {
			// Both dates are sent as ToShortDateString text, whose format depends on the current
			// culture, into DateTime parameters.
			FunctionSQL SP = new FunctionSQL("RH", "fxEventosEmpleadoSEL", this.Connection, this.Transaction);
			SP.Parameters.Add("@IdEmpleado", DbType.Int32).Value = IdEmpleado;
			SP.Parameters.Add("@FechaIni", DbType.DateTime).Value = FechaIni.ToShortDateString();
			SP.Parameters.Add("@FechaFin", DbType.DateTime).Value = FechaFin.ToShortDateString();
			return DataTableUtils.ToList<EventosUsuarioInfo>( SP.GetTable());
			
		}

		internal void EventoStatus(int idEventoUsuario, bool status , int idUsuario) {
			// Sets an event's active flag. The caller supplies the user id to record.
			StoredProcedure SP = new StoredProcedure("RH", "EventosUsuarioStatus", this.Connection, this.Transaction);
			SP.Parameters.Add("@ID", DbType.Int32).Value = idEventoUsuario;
			SP.Parameters.Add("@Activo", DbType.Boolean).Value = status;
			SP.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
			SP.Execute();
		}
		#endregion
		
		#region NuevosMetodosAccessoChecador

		public void AddUser( int idUser, int idChecador, int userUpdate) {
			try {
				// Grants one user access to one checador, recording userUpdate as the author.
				StoredProcedure SP = new StoredProcedure("RH", "ChecadoresAccesoUPD", this.Connection, this.Transaction);
				SP.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador;
				SP.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUser;
				SP.Parameters.Add("@UserUpdate", DbType.Int32).Value = userUpdate;
				SP.Execute();
			}
			catch(Exception ex) {
				// The inner exception's text is joined into the message rather than attached as
				// the inner exception.
				throw new BusinessException("Error al guardar el acceso al usuario " + ex);
			}
		}

		public void RemoveUser(int idChecadorAcceso) {
			try {
				// Removes an access entry by its own id, not by user and checador.
				StoredProcedure SP = new StoredProcedure("RH", "ChecadoresAccesoDEL", this.Connection, this.Transaction);
				SP.Parameters.Add("@IdChecadorAcceso", DbType.Int32).Value = idChecadorAcceso;
				SP.Execute();
			}
			catch(Exception ex) {
				throw new BusinessException("Error al eliminar el acceso al usuario" + ex);
			}
		}

		public DataTable LoadChecadorAccesos( int idChecador) {
			// Starts from an empty table, which is replaced by the query result. Built without the
			// current transaction.
			DataTable dt = new DataTable();
			try {
				FunctionSQL fn = new FunctionSQL("RH", "fxChecadoresAccesos", this.Connection);
				fn.Parameters.Add("@IdChecador", DbType.Int32).Value = idChecador;
				dt = fn.GetTable();
			}
			catch(Exception ex) {
				throw new BusinessException("Error listar los accesos"+ex);
			}
			return dt;

		}
		
		#endregion

		#region Periodos
		public DataTable GetEmpleadosSinPeriodoTrabajo(int idSucursal, DateTime fecha) {
			// The date is sent with its time of day, unlike the transaction queries that cut it to
			// midnight.
			FunctionSQL fn = new FunctionSQL("RH", "fxEmpleadosSucursal", this.Connection, this.Transaction);
			fn.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
			fn.Parameters.Add("@Fecha", DbType.DateTime ).Value = fecha;
			return  fn.GetTable();
		}
		public DataTable GetPeriodoTrabajoEmpleados(int idSucursal, DateTime fecha) {
			// Same parameters as the previous query, in a different order. The date is again sent
			// with its time of day.
			FunctionSQL fn = new FunctionSQL("RH", "fxGetPeriodosTrabajoEmpleados", this.Connection, this.Transaction);
			fn.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
			fn.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
			return fn.GetTable();
		}
		


		#endregion

		#region Admin Checadores
		/// <summary>
		/// Get total records in Admin Checadores
		/// </summary>
		/// <param name="idUsuario"></param>
		/// <param name="idBranch"></param>
		/// <param name="conditions"></param>
		/// <returns></returns>
		public int GetTotalRecordsAdminChecadores(int idUsuario, int idBranch, SearchConditionCollection conditions) {
			SearchConditionCollection temp = new SearchConditionCollection();
			SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
			parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
			// All three admin methods query fxAdminChecadoresLST with @IdUsuario and the local
			// cache turned off, so the total, page count and page data are computed fresh and
			// match each other for the same conditions.
			SearchManager manager = new SearchManager(this.SessionID, this.Connection, this.Transaction);
			manager.UseLocalCache = false;
			return manager.GetTotalRecords("[RH].[fxAdminChecadoresLST]", parameters, idBranch, conditions);
		}
		/// <summary>
		/// Get number of pages in Admin Cehcadores
		/// </summary>
		/// <param name="idUsuario"></param>
		/// <param name="idBranch"></param>
		/// <param name="conditions"></param>
		/// <returns></returns>
		public int GetNumberOfPagesAdminChecadores(int idUsuario, int idBranch, SearchConditionCollection conditions) {
			SearchConditionCollection temp = new SearchConditionCollection();
			SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
			parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
			SearchManager manager = new SearchManager(this.SessionID, this.Connection, this.Transaction);
			manager.UseLocalCache = false;
			// The page count comes from SearchManager using the same function, parameters, branch
			// and conditions as the total.
			return manager.GetNumberOfPages("[RH].[fxAdminChecadoresLST]", parameters, idBranch, conditions);
		}

		/// <summary>
		/// Get data in Admin checadores
		/// </summary>
		/// <param name="IdUsuario"></param>
		/// <param name="idBranch"></param>
		/// <param name="conditions"></param>
		/// <param name="sortOrder"></param>
		/// <param name="page"></param>
		/// <param name="pageSize"></param>
		/// <returns></returns>
		public DataTable SearchAdminChecadores(int IdUsuario, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize) {
			SearchConditionCollection temp = new SearchConditionCollection();
			SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
			parameters.Add("@IdUsuario", DbType.Int32).Value = IdUsuario;
			SearchManager manager = new SearchManager(this.SessionID, this.Connection, this.Transaction);
			manager.UseLocalCache = false;

			// Returns one page of rows with the given sort order. The page numbering and size
			// rules are those of SearchManager.Search.
			return manager.Search("[RH].[fxAdminChecadoresLST]", parameters, idBranch, conditions, sortOrder, page, pageSize);
		}



		#endregion
	}
		#endregion
}
