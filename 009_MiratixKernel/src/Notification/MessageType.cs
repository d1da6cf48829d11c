/*
 * Message type codes for information, warning and error, stored as single letters.
 */
namespace Miratix.Kernel.Notification
{

    public class MessageType
    {
        public const string INFORMATION = "I";
        public const string WARNING = "W";
        public const string ERROR = "E";
    }
}
