/*
 * Sends internal messages to the subscribers of a message source and reads a user's recent
 * messages, using stored procedures and SQL functions on the connection and transaction given at
 * construction. The public Send overloads build the recipient list in different ways and converge
 * on one private Send. That method inserts the message row, inserts one recipient row per
 * subscription, and reloads the stored message. Every layer wraps failures in BusinessException,
 * so an error surfaces nested several levels deep. The new-message queries look back five days
 * from the current time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Kernel.Notification
{
    /// <summary>
    /// Summary description for MessageService.
    /// </summary>
    public class MessageService : Service
    {
        /// <summary>
        /// The transaction may be null, as the two-argument constructor passes it; it is handed to
        /// every stored procedure and function this class builds.
        /// </summary>
        public MessageService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base(sessionID, connection, transaction)
        {
        }

        public MessageService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Only positive source IDs are accepted. Zero or a negative ID throws, and the catch below
        /// wraps that exception again, so the outer message carries the source ID and the inner one
        /// says no source was specified.
        /// </summary>
        private List<SubscriptionInfo> LoadSubscriptions(int idOrigen)
        {
            List<SubscriptionInfo> subscriptions = null;
            try
            {
                if (idOrigen > 0)
                {
                    var ms = new MessageSourceService(SessionID, Connection, Transaction);
                    subscriptions = ms.LoadSubscriptions(idOrigen);
                }
                else
                {
                    throw new BusinessException("No se especificó el origen de la suscripción.");
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException(
                    "Error al cargar la lista de suscripciones del origen: " + idOrigen, ex);
            }

            return subscriptions;
        }

        /// <summary>
        /// Resolves the tag to a source ID, loads its subscribers and adds idUsuarioDestino when no
        /// subscription already has that user. For example, subscribers 4 and 7 with destination 9
        /// become recipients 4, 7 and 9; with destination 7 they stay 4 and 7. The list is passed
        /// on with loadSubscribers false, so the subscriptions are not loaded a second time.
        /// </summary>
        public MessageInfo Send(string sourceTag, MessageInfo message, int idUsuarioDestino)
        {
            MessageInfo m = null;
            try
            {
                var ms = new MessageSourceService(SessionID, Connection, Transaction);
                int id = ms.GetID(sourceTag);
                if (id > 0)
                {
                    var subscriptions = LoadSubscriptions(id);
                    if (subscriptions.Find(s => s.IdUsuario == idUsuarioDestino) == null)
                    {
                        // The extra entry carries only the user ID. That is enough here because,
                        // with loadSubscribers false, the private Send reads only IdUsuario.
                        var destinoExtra = new SubscriptionInfo();
                        destinoExtra.IdUsuario = idUsuarioDestino;
                        subscriptions.Add(destinoExtra);
                    }

                    m = Send(id, message, subscriptions, false);
                }
                else
                {
                    throw new BusinessException("No se encontró un origen de notificaciones con la etiqueta: " + sourceTag);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al enviar el mensaje.", ex);
            }
            return m;
        }

        /// <summary>
        /// Envía el mensaje a los suscriptores del origen con la etiqueta indicada.
        /// </summary>
        public MessageInfo Send(string sourceTag, MessageInfo message)
        {
            MessageInfo m = null;
            try
            {
                var ms = new MessageSourceService(SessionID, Connection, Transaction);
                int id = ms.GetID(sourceTag);
                if (id > 0)
                    m = Send(id, message);
                else
                    throw new BusinessException("No se encontró un origen de notificaciones con la etiqueta: " + sourceTag);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al enviar el mensaje.", ex);
            }
            return m;
        }

        /// <summary>
        /// Sends only to the source's current subscribers; the list is loaded here and passed
        /// through unchanged.
        /// </summary>
        public MessageInfo Send(int idOrigen, MessageInfo message)
        {
            MessageInfo messageInfo = null;
            try
            {
                var subscriptions = LoadSubscriptions(idOrigen);
                messageInfo = Send(idOrigen, message, subscriptions, false);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al enviar el mensaje.", ex);
            }
            return messageInfo;
        }

        /// <summary>
        /// Merges the given recipients into the source's subscribers. Passing true makes the
        /// private Send load the subscriptions and append each recipient whose Subscriber identity
        /// is not already present. The comparison reads Subscriber on both sides, so recipients and
        /// loaded subscriptions need it set.
        /// </summary>
        public MessageInfo Send(int idOrigen, MessageInfo message, List<SubscriptionInfo> recipients)
        {
            MessageInfo messageInfo = null;
            try
            {
                messageInfo = Send(idOrigen, message, recipients, true);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al enviar el mensaje.", ex);
            }
            return messageInfo;
        }

        /// <summary>
        /// Refuses a message whose ID is nonzero; only Load sets that ID. Recipients are matched by
        /// Subscriber.Identity while merging but stored by IdUsuario, so two entries with different
        /// identities and the same user ID yield two recipient rows.
        /// </summary>
        private MessageInfo Send(int idOrigen, MessageInfo message, List<SubscriptionInfo> recipients, bool loadSubscribers)
        {
            MessageInfo m = null;
            try
            {
                if (message.ID == 0)
                {
                    var subscriptions = new List<SubscriptionInfo>();
                    if (loadSubscribers)
                    {
                        subscriptions = LoadSubscriptions(idOrigen);
                        recipients.ForEach(
                        recipient =>
                        {
                            if (subscriptions.Find(s => s.Subscriber.Identity == recipient.Subscriber.Identity) == null)
                            {
                                subscriptions.Add(recipient);
                            }
                        });
                    }
                    else
                    {
                        subscriptions = recipients;
                    }

                    // Inserta el mensaje
                    var spMensaje = new StoredProcedure("dbo", "MensajeINS", Connection, Transaction);
                    // @ID is input-output: it is sent as 0 and read back after Execute as the new
                    // message's key, which links every recipient row and the reload.
                    spMensaje.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    spMensaje.Parameters.Add("@IdMensajeOrigen", DbType.Int32).Value = idOrigen;
                    spMensaje.Parameters.Add("@Tipo", DbType.String).Value = message.Tipo;
                    spMensaje.Parameters.Add("@IdUsuarioRemitente", DbType.Int32).Value = message.IdUsuarioRemitente;
                    spMensaje.Parameters.Add("@Remitente", DbType.String).Value = message.Remitente;
                    spMensaje.Parameters.Add("@RemitenteRef", DbType.String).Value = message.ReferenciaRemitente;
                    spMensaje.Parameters.Add("@Asunto", DbType.String).Value = message.Asunto;
                    spMensaje.Parameters.Add("@Mensaje", DbType.String).Value = message.Mensaje;
                    spMensaje.Parameters.Add("@IdReferencia", DbType.Int32).Value = message.IdReferencia;
                    spMensaje.Parameters.Add("@LinkRef", DbType.String).Value = message.LinkReferencia;

                    spMensaje.Execute();
                    int ID = (int)spMensaje.Parameters["@ID"].Value;
                    // One DestinatarioINS call per subscription, on the same connection and
                    // transaction as the message insert; an empty list stores a message with no
                    // recipients.
                    subscriptions.ForEach(
                        s =>
                        {
                            var spDestinatario = new StoredProcedure("dbo", "DestinatarioINS", Connection, Transaction);
                            spDestinatario.Parameters.Add("@IdMensaje", DbType.Int32).Value = ID;
                            spDestinatario.Parameters.Add("@IdUsuarioDestino", DbType.Int32).Value = s.IdUsuario;
                            spDestinatario.Execute();
                        });

                    // Reloads from the database so the caller gets the stored send date and source
                    // details; the input object is left with ID 0.
                    m = Load(ID);
                }
                else
                {
                    throw new BusinessException("El mensaje ya ha sido enviado.");
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al enviar el mensaje.", ex);
            }

            return m;
        }

        /// <summary>
        /// Reads the first row that fxMensaje returns for the ID and maps it column by column. No
        /// row throws, and the catch wraps that again. The direct int and DateTimeOffset casts
        /// throw if those columns hold DBNull.
        /// </summary>
        private MessageInfo Load(int idMensaje)
        {
            MessageInfo m = null;
            try
            {
                var f = new FunctionSQL("dbo", "fxMensaje", Connection, Transaction);
                f.Parameters.Add("@ID", DbType.Int32).Value = idMensaje;
                var t = f.GetTable();
                if (t.Rows.Count > 0)
                {
                    DataRow r = t.Rows[0];
                    m = new MessageInfo();
                    m.ID = (int)r["ID"];
                    // The source details come from the catalog cache, through a new
                    // MessageSourceService on the same connection and transaction.
                    m.Origen = new MessageSourceService(SessionID, Connection, Transaction).GetDetailFromCache((int)r["IdMensajeOrigen"]);
                    m.Tipo = r["Tipo"].ToString();
                    m.FechaEnvio = (DateTimeOffset)r["FechaEnvio"];
                    m.IdUsuarioRemitente = (int)r["IdUsuarioRemitente"];
                    m.Remitente = r["Remitente"].ToString();
                    m.ReferenciaRemitente = r["RemitenteRef"].ToString();
                    m.Asunto = r["Asunto"].ToString();
                    m.Mensaje = r["Mensaje"].ToString();
                    m.IdReferencia = (int)r["IdReferencia"];
                    m.LinkReferencia = r["LinkRef"].ToString();
                }
                else
                {
                    throw new BusinessException("Error al cargar el detalle del mensaje. No se encontró ID: " + idMensaje);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el mensaje con ID: " + idMensaje, ex);
            }

            return m;
        }

        /// <summary>
        /// Counts the user's new messages, limited by a start date five days before the current
        /// time. The scalar is cast straight to int, so the function must return an integer.
        /// </summary>
        public int HasNewMessages(int idUsuario)
        {
            try
            {
                var f = new FunctionSQL("dbo", "fxMensajesNuevosCount", Connection, Transaction);
                f.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                f.Parameters.Add("@FechaInicio", DbType.DateTimeOffset).Value = DateTimeOffset.Now.AddDays(-5);

                int count = (int)f.GetScalar();
                return count;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la cantidad de nuevos mensajes del usuario: " + idUsuario, ex);
            }
        }

        /// <summary>
        /// Uses the same five-day start date as HasNewMessages; DataTableUtils.ToList maps the rows
        /// to MessageItem.
        /// </summary>
        public List<MessageItem> GetNewMessages(int idUsuario)
        {
            try
            {
                var f = new FunctionSQL("dbo", "fxMensajesNuevos", Connection, Transaction);
                f.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                f.Parameters.Add("@FechaInicio", DbType.DateTimeOffset).Value = DateTimeOffset.Now.AddDays(-5);

                var t = f.GetTable();
                return DataTableUtils.ToList<MessageItem>(t);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la cantidad de nuevos mensajes del usuario: " + idUsuario, ex);
            }
        }

        public List<MessageItem> LoadInbox(int idUsuario, DateTime from)
        {
            return null;
        }

        public List<MessageItem> GetConversation(int idUsuario1, int idUsuario2, DateTime from)
        {
            return null;
        }

        /// <summary>
        /// The date goes to MensajesClear as DbType.DateTime, unlike the DateTimeOffset used by the
        /// new-message queries; the procedure decides which messages fall before it.
        /// </summary>
        public void CleanHistory(DateTime startDate)
        {
            try
            {
                var sp = new StoredProcedure("dbo", "MensajesClear", Connection, Transaction);
                sp.Parameters.Add("@StartDate", DbType.DateTime).Value = startDate;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al borrar el historial de mensajes", ex);
            }
        }

        public void Delete(int idMensaje)
        {
            try
            {
                var sp = new StoredProcedure("dbo", "MensajeDEL", Connection, Transaction);
                sp.Parameters.Add("@IdMensaje", DbType.Int32).Value = idMensaje;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el mensaje con ID: " + idMensaje, ex);
            }
        }
    }
}
