/*
 * Publishes the message sources catalog at api/kernel/notification/mensajes-origenes, adding
 * nothing beyond the CatalogController actions backed by MessageSourceFacade.
 */
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Notification;

namespace Miratix.Web.Controllers.Kernel.Notification
{
    [Route("api/kernel/notification/mensajes-origenes")]
    public class MensajesOrigenesController : CatalogController<MessageSourceFacade, MessageSourceService, MessageSourceInfo>
    {
        public MensajesOrigenesController() : base(new MessageSourceFacade()) { }
    }
}
