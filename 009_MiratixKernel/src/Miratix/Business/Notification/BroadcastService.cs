/*
 * Reads and writes broadcasts in the database. The catalog overrides add broadcast columns to the
 * shared detail and update paths. Extra methods load one event or action, list an action's
 * receivers and save an event. Every call runs on the Connection and Transaction passed to the
 * constructor, so the work can join a caller's transaction. Read methods rethrow a
 * BusinessException unchanged and wrap any other failure in a new BusinessException.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Business.Notification
{
	public class BroadcastService : CatalogService<BroadcastInfo>
	{
		#region Métodos

		public BroadcastEventInfo GetEvent(int idBroadcastEvent)
		{
			try
			{
				FunctionSQL function = new FunctionSQL("dbo", "fxBroadcastsEventsSEL", Connection, Transaction);
				function.Parameters.Add("@IdBroadcastEvent", DbType.Int32).Value = idBroadcastEvent;
				DataTable table = function.GetTable();
				// A missing event is raised as a BusinessException, so the first catch passes it
				// on without wrapping it a second time.
				if (table.Rows.Count == 0)
				{
					throw (new BusinessException("No se entroó el evento con el identificador " + idBroadcastEvent));
				}
				// Only the first row is read if the function returns more than one.
				DataRow row = table.Rows[0];
				BroadcastEventInfo eventInfo = new BroadcastEventInfo();
				eventInfo.IdBroadcastEvent = (int)row["IdBroadcastEvent"];
				eventInfo.IdBroadcastAction = (int)row["IdBroadcastAction"];
				// Reference, Error and Completed are cast with no null check, so a NULL in them
				// raises InvalidCastException, which the general catch wraps.
				eventInfo.Reference = (string)row["Reference"];
				// A NULL date leaves its property at the default DateTimeOffset. A NULL ErrorText
				// keeps the empty string set by the constructor.
				object value = row["CreateDate"];
				if (value != DBNull.Value) eventInfo.CreateDate = (DateTimeOffset)value;
				value = row["StartDate"];
				if (value != DBNull.Value) eventInfo.StartDate = (DateTimeOffset)value;
				value = row["EndDate"];
				if (value != DBNull.Value) eventInfo.EndDate = (DateTimeOffset)value;
				eventInfo.Error = (bool)row["Error"];
				value = row["ErrorText"];
				if (value != DBNull.Value) eventInfo.ErrorText = (string)value;
				eventInfo.Completed = (bool)row["Completed"];
				return eventInfo;
			}
			catch (BusinessException bex)
			{
				throw bex;
			}
			catch (Exception ex)
			{
				throw (new BusinessException("Error al cargar la información del evento con el identificador " + idBroadcastEvent, ex));
			}
		}

		public BroadcastActionInfo GetAction(int idBroadcastAction)
		{
			try
			{
				FunctionSQL function = new FunctionSQL("dbo", "fxBroadcastsActionsSEL", Connection, Transaction);
				function.Parameters.Add("@IdBroadcastAction", DbType.Int32).Value = idBroadcastAction;
				DataTable table = function.GetTable();
				if (table.Rows.Count == 0)
				{
					throw (new BusinessException("No se entroó la acción con el identificador " + idBroadcastAction));
				}
				DataRow row = table.Rows[0];
				BroadcastActionInfo action = new BroadcastActionInfo();
				action.IdBroadcastAction = (int)row["IdBroadcastAction"];
				action.IdBroadcast = (int)row["IdBroadcast"];
				action.Tag = (string)row["Tag"];
				action.Descripcion = (string)row["Descripcion"];
				action.Tipo = (string)row["Tipo"];
				return action;
			}
			catch (BusinessException bex)
			{
				throw bex;
			}
			catch (Exception ex)
			{
				throw (new BusinessException("Error al cargar la información de la acción con el identificador " + idBroadcastAction, ex));
			}
		}

		public List<BroadcastReceiverInfo> GetReceivers(int idBroadcastAction)
		{
			try
			{
				FunctionSQL function = new FunctionSQL("dbo", "fxBroadcastsReceiversLST", Connection, Transaction);
				function.Parameters.Add("@IdBroadcastAction", DbType.Int32).Value = idBroadcastAction;
				DataTable table = function.GetTable();
				// A BusinessException from the query or the conversion passes through as is. Other
				// errors get a message with no action id.
				return DataTableUtils.ToList<BroadcastReceiverInfo>(table);
			}
			catch (BusinessException bex)
			{
				throw bex;
			}
			catch (Exception ex)
			{
				throw (new BusinessException("Error al cargar los receivers", ex));
			}
		}

		public void UpdateEvent(BroadcastEventInfo eventInfo)
		{
			try
			{
				StoredProcedure sp = new StoredProcedure("dbo", "BroadcastsEventsUPD", Connection, Transaction);
				// The parameter is InputOutput, so whatever id the procedure leaves in it is
				// copied back into eventInfo after Execute.
				sp.Parameters.Add("@IdBroadcastEvent", DbType.Int32, ParameterDirection.InputOutput).Value = eventInfo.IdBroadcastEvent;
				sp.Parameters.Add("@IdBroadcastAction", DbType.Int32).Value = eventInfo.IdBroadcastAction;
				sp.Parameters.Add("@Reference", DbType.String).Value = eventInfo.Reference;
				// Unset dates go to the procedure as the default DateTimeOffset, not as DBNull.
				sp.Parameters.Add("@CreateDate", DbType.DateTimeOffset).Value = eventInfo.CreateDate;
				sp.Parameters.Add("@StartDate", DbType.DateTimeOffset).Value = eventInfo.StartDate;
				sp.Parameters.Add("@EndDate", DbType.DateTimeOffset).Value = eventInfo.EndDate;
				sp.Parameters.Add("@Error", DbType.Boolean).Value = eventInfo.Error;
				sp.Parameters.Add("@ErrorText", DbType.String).Value = eventInfo.ErrorText;
				sp.Parameters.Add("@Completed", DbType.Boolean).Value = eventInfo.Completed;
				sp.Execute();
				eventInfo.IdBroadcastEvent = (int)sp.Parameters["@IdBroadcastEvent"].Value;
			}
			catch (Exception ex)
			{
				// Unlike the read methods, this catch wraps every failure, a BusinessException
				// included.
				throw (new BusinessException("Error al actualizar el evento", ex));
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The other constructors chain here and pass a null transaction, a null connection or an
		/// empty session id.
		/// </summary>
		public BroadcastService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("dbo", "Broadcasts", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}

		public BroadcastService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
		{ }

		public BroadcastService(Guid sessionID) : this(sessionID, null)
		{ }

		/// <summary>
		/// BroadcastFacade uses this form, which has an empty session id and no connection or
		/// transaction.
		/// </summary>
		internal BroadcastService() : this(Guid.Empty)
		{ }

		#endregion

		#region Overrides

		public override void GetDetail(int idBroadcast, BroadcastInfo broadcast, bool checkStatus)
		{
			// The base call runs first, then the broadcast columns are copied from ItemInfo. A
			// DBNull string column becomes an empty string through ToString, but a NULL
			// IdEnsamblado makes the int cast throw.
			base.GetDetail(idBroadcast, broadcast, checkStatus);
			broadcast.Nombre = ItemInfo["Nombre"].ToString();
			broadcast.Descripcion = ItemInfo["Descripcion"].ToString();
			broadcast.IdEnsamblado = (int)ItemInfo["IdEnsamblado"];
			broadcast.Class = ItemInfo["Class"].ToString();
		}

		public override BroadcastInfo Update(BroadcastInfo broadcast)
		{
			// These parameters are added to SPUpdate before base Update is called, so they are
			// present when it runs.
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = broadcast.Nombre;
			SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = broadcast.Descripcion;
			SPUpdate.Parameters.Add("@IdEnsamblado", DbType.Int32).Value = broadcast.IdEnsamblado;
			SPUpdate.Parameters.Add("@Class", DbType.String).Value = broadcast.Class;
			return base.Update(broadcast);
		}

		protected override bool ValidateInfo(BroadcastInfo broadcast)
		{
			return base.ValidateInfo(broadcast);
		}

		public override BroadcastInfo Create()
		{
			// Gives a blank entry with empty strings and IdEnsamblado 0, and reads nothing from
			// the database.
			return new BroadcastInfo();
		}

		#endregion
	}
}
