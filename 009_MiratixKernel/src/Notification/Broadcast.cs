/*
 * Runs stored broadcast events by calling receiver classes through reflection, and records new
 * events. PropageAction loads one event and skips it if it is completed. Otherwise, for each
 * receiver, it resolves the assembly and class from cached details and invokes the class's public
 * HandledReceiver method, if present, with the event's reference. The event's dates and outcome
 * are written back once every receiver has been tried or one has failed. HandleAction only inserts
 * an event row. Both methods log failures instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Miratix.Business.Notification;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Custom;
using Miratix.Kernel.Tracing;

namespace Miratix.Kernel.Notification
{
	public class Broadcast
	{

		public static void PropageAction(int idBroadcastEvent) {

			IDbConnection connection = null;
			try
			{
				connection = DataServices.OpenConnection();
				BroadcastService broadcastService = 
					new BroadcastService(Server.SystemSession.SessionID,connection); 

				BroadcastEventInfo eventInfo = broadcastService.GetEvent(idBroadcastEvent);

				if (!eventInfo.Completed)
				{
					// The start date is set in memory only; it reaches the database through
					// UpdateEvent in the inner finally block, together with the end date and the
					// completion or error flags.
					eventInfo.StartDate = DateTimeOffset.Now;

					List<BroadcastReceiverInfo> receivers = 
						broadcastService.GetReceivers(eventInfo.IdBroadcastAction);

					try
					{
						foreach (BroadcastReceiverInfo receiver in receivers) {

							BroadcastService broadcastService_ = new BroadcastService(Server.SystemSession.SessionID,connection); 
							BroadcastInfo broadcastInfo = broadcastService_.GetDetailFromCache(receiver.IdBroadcast);


							EnsambladoService ensambladoService = new EnsambladoService(Server.SystemSession.SessionID,connection); 
							EnsambladoInfo ensamblado  = ensambladoService.GetDetailFromCache(broadcastInfo.IdEnsamblado);

							Assembly asm = System.Reflection.Assembly.Load(ensamblado.AssemblyName);
							Type type = asm.GetType(broadcastInfo.Class);
							// Only the direct base type is checked, so a class that derives from
							// these generic services through an intermediate class takes the
							// parameterless-construction path below.
							if ( type.BaseType.IsGenericType &&
								 (type.BaseType.GetGenericTypeDefinition() == typeof(DocumentService<,>) ||
								  type.BaseType.GetGenericTypeDefinition() == typeof(CatalogService<>))){

								// Each service-based receiver gets its own connection and
								// transaction, so a failure rolls back only that receiver's work
								// and is logged, and the loop continues with the next receiver.
								IDbConnection conn = DataServices.OpenConnection();
								IDbTransaction tran = null;
								try
								{
									tran = conn.BeginTransaction();
									ConstructorInfo c = type.GetConstructor(new Type[]{Server.SystemSession.SessionID.GetType(),conn.GetType(),tran.GetType()}); 
									object instancia = c.Invoke(new object[]{Server.SystemSession.SessionID, conn, tran});

									MethodInfo m = instancia.GetType().GetMethod("HandledReceiver"); 
									if ( m != null)
									{
										//Ejecuta el Handler
										m.Invoke(instancia, new object[]{eventInfo.Reference});
									}
									tran.Commit();
								}
								catch (System.Exception ex)
								{
									tran.Rollback();
									EventLog.LogException(ex);
								}
								finally{
									DataServices.CloseConnection(conn);
								}
								
							}
							else{
								object instancia =  asm.CreateInstance(broadcastInfo.Class); 
								MethodInfo m = instancia.GetType().GetMethod("HandledReceiver"); 
								if ( m != null)
								{
									//Ejecuta el Handler
									m.Invoke(instancia, new object[]{eventInfo.Reference});
								}
							}			
						}
						// Reached only when nothing threw outside a receiver's own try block. An
						// error while resolving an assembly or type, or inside a non-service
						// handler, jumps to the catch, marks the event as failed and skips the
						// remaining receivers.
						eventInfo.Completed = true;
					}
					catch (Exception ex)
					{
						eventInfo.Error = true;
						eventInfo.ErrorText = ex.ToString();
						throw new BusinessException("Error al propagar el evento "+idBroadcastEvent,ex);
					}
					finally{
						eventInfo.EndDate = DateTimeOffset.Now;
						broadcastService.UpdateEvent(eventInfo);

						DataServices.CloseConnection(connection);
						// Nulling the reference keeps the outer finally from closing the same
						// connection a second time.
						connection = null;
					}
				}
			}
			catch (Exception ex)
			{
				EventLog.LogException(ex);
			}
			finally{
				DataServices.CloseConnection(connection);
			}
		}

		public static void HandleAction(Type type, String tag, string reference = "")
		{
			IDbConnection connection = null;
			try
			{
				connection = DataServices.OpenConnection();
				StoredProcedure spEvento = new StoredProcedure("dbo", "BroadcastsEventsINS", connection);

				spEvento.Parameters.Add("@Ensamblado", DbType.String).Value = type.Assembly.GetName().Name;
				spEvento.Parameters.Add("@Class", DbType.String).Value = type.FullName;
				spEvento.Parameters.Add("@Tag", DbType.String).Value = tag;
				spEvento.Parameters.Add("@Reference", DbType.String).Value = reference;
				spEvento.Execute();

			}
			catch (Exception ex)
			{
				EventLog.LogException(ex);
			}
			finally{
				DataServices.CloseConnection(connection);
			}
		}
	}
}
