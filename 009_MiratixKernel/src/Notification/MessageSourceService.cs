/*
 * Catalog service over the dbo MensajesOrigenes table that also manages users' subscriptions to
 * each source. GetDetail adds name, category and mail-sender fields to the base catalog read.
 * Update adds the same fields as procedure parameters before the base update runs. Subscriptions
 * are read, saved and deleted through a SQL function and procedures on the instance's connection
 * and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;

namespace Miratix.Kernel.Notification
{
	/// <summary>
	/// Summary description for MessageSourceService.
	/// </summary>
	public class MessageSourceService : CatalogService<MessageSourceInfo>
	{
		/// <summary>
		/// Maps a source code to its ID through the base CodeToID, passing 0 as its second
		/// argument; MessageService treats any result of 0 or less as not found.
		/// </summary>
		public int GetID(string codigo) {
			return CodeToID(codigo, 0);
		}

		public List<SubscriptionInfo> LoadSubscriptions(int idOrigen) {
			List<SubscriptionInfo> suscripciones = null;
			try
			{
				FunctionSQL loadSuscripciones = new FunctionSQL("dbo", "fxSuscripciones", Connection, Transaction);
				loadSuscripciones.Parameters.Add("@IdOrigen", DbType.Int32).Value = idOrigen;
				DataTable suscripcionesTable = loadSuscripciones.GetTable();
				suscripciones = DataTableUtils.ToList<SubscriptionInfo>(suscripcionesTable);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar las suscripciones de las notificaciones con ID origen: " + idOrigen.ToString(), ex);
			}
			return suscripciones;
		}

		public int SaveSubscription(int idOrigen, SubscriptionInfo subscription) {
			try
			{
				StoredProcedure spSave = new StoredProcedure("dbo", "SuscripcionUPD", Connection, Transaction);
				spSave.Parameters.Add("@ID", DbType.Int32).Value = subscription.ID;
				spSave.Parameters.Add("@IdOrigen", DbType.Int32).Value = idOrigen;
				spSave.Parameters.Add("@IdUsuario", DbType.Int32).Value = subscription.IdUsuario;
				spSave.Parameters.Add("@Movil", DbType.Boolean).Value = subscription.Movil;
				spSave.Parameters.Add("@Mail", DbType.Boolean).Value = subscription.Mail;
				spSave.Execute();

				int ID = (int)spSave.Parameters["@ID"].Value;
				return ID;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al guardar la información de la suscripción de notificaciones.", ex);
			}
		}

		public void DeleteSubscription(int id) {
			try
			{
				StoredProcedure spDelete = new StoredProcedure("dbo", "SuscripcionDEL", Connection, Transaction);
				spDelete.Parameters.Add("@ID", DbType.Int32).Value = id;
				spDelete.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al eliminar la suscripción de notificaciones con ID: " + id.ToString(), ex);
			}
		}

		/// <summary>
		/// Connection and transaction are assigned after the base constructor has run; both may be
		/// null, as the shorter constructors pass.
		/// </summary>
		public MessageSourceService(Guid sessionID, IDbConnection connection, IDbTransaction transaction ) : base( "dbo", "MensajesOrigenes",sessionID){

		Connection = connection;
			Transaction = transaction;
		}

		public MessageSourceService(Guid sessionID, IDbConnection connection ) : this(sessionID,connection,null){

		}

		public MessageSourceService(Guid sessionID ) : this(sessionID,null){

		}

		/// <summary>
		/// Internal parameterless form used by MessageSourceFacade; it supplies no connection or
		/// transaction.
		/// </summary>
		internal MessageSourceService() : this(System.Guid.Empty){
		}
		
		#region " Implementa CatalogService"

		/// <summary>
		/// The base GetDetail fills the common catalog fields and ItemInfo, which this override
		/// then reads. A zero or negative IdRemitenteMail leaves RemitenteMail as it was, which is
		/// a blank object for an instance from Create.
		/// </summary>
		public override void GetDetail(int idMessageSource, MessageSourceInfo messageSource, bool checkStatus){
			base.GetDetail(idMessageSource,  messageSource, checkStatus);
			messageSource.Nombre = ItemInfo["Nombre"].ToString();
			messageSource.Categoria = ItemInfo["Categoria"].ToString();
			messageSource.IdRemitenteMail = (int)ItemInfo["IdRemitenteMail"];
            
			if (messageSource.IdRemitenteMail > 0)
			{
				RemitenteMailService rs = new RemitenteMailService(SessionID, Connection, Transaction);
				messageSource.RemitenteMail = rs.GetDetailFromCache(messageSource.IdRemitenteMail);
			}
		}

		/// <summary>
		/// The three parameters must be added to SPUpdate before base.Update, which executes that
		/// procedure.
		/// </summary>
		public override MessageSourceInfo Update(MessageSourceInfo messageSource){
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = messageSource.Nombre;
			SPUpdate.Parameters.Add("@Categoria", DbType.String).Value = messageSource.Categoria;
			SPUpdate.Parameters.Add("@IdRemitenteMail", DbType.Int32).Value = messageSource.IdRemitenteMail;
			return base.Update( messageSource);
		}

		protected override bool ValidateInfo(MessageSourceInfo messageSource){
			return base.ValidateInfo(messageSource);
			}

		public override MessageSourceInfo Create(){
			return new MessageSourceInfo();
		}
		#endregion

	}
}
