/*
 * Contract with a single handler that takes a string reference.
 */
namespace Miratix.Kernel.Notification
{
    public interface IBroadcastReceiver
    {
        void HandledReceiver(string reference);
    }

}
