/*
 * Session-checked entry points for sending messages and reading a user's new ones. Each method
 * validates the session, opens a connection into the inherited Connection member, delegates to a
 * MessageService built on that connection without a transaction, and closes the connection in
 * finally. Exceptions go to HandlException; if it returns, Send and GetNewMessages return null and
 * HasNewMessages returns 0.
 */
using System;
using System.Collections.Generic;

namespace Miratix.Kernel.Notification
{
    public class MessageFacade : Facade
    {
        public MessageInfo Send(Guid sessionID, string sourceTag, MessageInfo message, int idUsuarioDestino)
        {
            ValidateSession(sessionID);

            // Stays null when the service call fails and HandlException returns without throwing.
            MessageInfo messageInfo = null;

            try
            {
                Connection = Data.DataServices.OpenConnection();
                var service = new MessageService(sessionID, Connection);
                messageInfo = service.Send(sourceTag, message, idUsuarioDestino);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                Data.DataServices.CloseConnection(Connection);
            }

            return messageInfo;
        }

        public int HasNewMessages(Guid sessionID, int idUsuario)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = Data.DataServices.OpenConnection();
                var service = new MessageService(sessionID, Connection);
                int count = service.HasNewMessages(idUsuario);
                return count;
            }
            catch (Exception ex)
            {
                HandlException(ex);
                // Zero is returned both when there are no new messages and when a failure was
                // handled, so callers cannot tell the two apart.
                return 0;
            }
            finally
            {
                Data.DataServices.CloseConnection(Connection);
            }
        }

        public List<MessageItem> GetNewMessages(Guid sessionID, int idUsuario)
        {
            ValidateSession(sessionID);

            List<MessageItem> list = null;

            try
            {
                Connection = Data.DataServices.OpenConnection();
                var service = new MessageService(sessionID, Connection);
                list = service.GetNewMessages(idUsuario);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                Data.DataServices.CloseConnection(Connection);
            }

            return list;
        }
    }
}
