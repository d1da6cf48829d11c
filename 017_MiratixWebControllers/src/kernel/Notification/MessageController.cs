/*
 * Sends notification messages and lets a user poll for unread ones. Each action forwards the
 * request session to the one MessageFacade the controller creates. The new-count route returns
 * only a number and the new route returns the items, both keyed by user id.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Notification;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.Notification
{

    [Route("api/kernel/notification/messages")]
    public class MessageController : BaseController
    {
        /// <summary>
        /// Assigned in the constructor and shared by all three actions. It is declared here because
        /// this class derives from BaseController directly instead of a catalog base.
        /// </summary>
        private MessageFacade Facade;

        public MessageController()
        {
            Facade = new MessageFacade();
        }

        [HttpPost]
        [Route("send")]
        public MessageInfo Send(string sourceTag, int idUsuarioDestino, [FromBody] MessageInfo message)
        {
            try
            {
                // The facade takes the message before the destination user id, an order that
                // differs from the action's parameters. It returns the message as it comes back
                // from the send.
                var msgInfo = Facade.Send(SessionID, sourceTag, message, idUsuarioDestino);
                return msgInfo;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;

            }
        }

        [HttpGet]
        [Route("new-count")]
        public int HasNewMessages(int idUsuario)
        {
            try
            {
                var count = Facade.HasNewMessages(SessionID, idUsuario);
                return count;
            }
            catch (Exception ex)
            {
                // On failure the count comes back as 0 once HandleException has run.
                HandleException(ex);
                return 0;
            }
        }

        [HttpGet]
        [Route("new")]
        public List<MessageItem> GetNewMessages(int idUsuario)
        {
            try
            {
                var messages = Facade.GetNewMessages(SessionID, idUsuario);
                return messages;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}
