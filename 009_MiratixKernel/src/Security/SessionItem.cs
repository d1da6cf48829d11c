/*
 * Carries a session Guid, its creation and expiration times, and a user ID.
 */
using System;

namespace Miratix.Kernel.Security
{
    public class SessionItem
    {
        public Guid SessionID { get; set; }
        public DateTimeOffset ExpirationDate { get; set; }
        public DateTimeOffset CreateDate { get; set; }
        public int UserID { get; set; }
    }
}
