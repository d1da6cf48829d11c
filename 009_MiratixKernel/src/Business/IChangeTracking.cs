/*
 * Change-state contract: read-only State and ID, plus methods that mark an item deleted, modified
 * or added.
 */
namespace Miratix.Kernel.Business
{
    public interface IChangeTracking
    {
        string State { get; }
        int ID { get; }
        int _clientID { get; set; }
        void Delete();
        void SetModified();
        void SetAdded();
    }
}
