/*
 * Links a checador, a checador event and a schedule by integer IDs, and carries optional
 * ChecadorInfo and ChecadorEventoInfo objects.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class ChecadorScheduleItem : TrackableItem
    {
        public int ID { get; set; }
        public int IdChecador { get; set; }
        public int IdChecadorEvento { get; set; }
        public int IdSchedule { get; set; }
        public ChecadorInfo Checador { get; set; }
        public ChecadorEventoInfo Evento { get; set; }

        /// <summary>
        /// Sets nothing, so Checador and Evento stay null until assigned.
        /// </summary>
        public ChecadorScheduleItem ()
        {

        }

    }
}
