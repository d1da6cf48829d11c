/*
 * String change states, and a base item that starts with ID 0 and State UNCHANGED. Delete,
 * SetAdded and SetModified only set State, and they are virtual so derived items can add
 * behaviour. State has an internal setter but is serialized through JsonProperty. No shown member
 * sets State back to UNCHANGED.
 */
using Newtonsoft.Json;

namespace Miratix.Kernel.Business
{
    public sealed class ChangeState
    {
        public const string UNCHANGED = "UNCHANGED";
        public const string MODIFIED = "MODIFIED";
        public const string ADDED = "ADDED";
        public const string DELETED = "DELETED";
    }

    /// <summary>
    /// It provides a base class that implements IChangeTracking.
    /// State starts as ChangeState.UNCHANGED.
    /// </summary>
    public abstract class TrackableItem : IChangeTracking
    {
       
        [JsonProperty]
        public int ID {get; set;}

        [JsonProperty]
        public string State { get; internal set; }

        public int _clientID { get; set; }

        public TrackableItem()
        {
            ID = 0;
            State = ChangeState.UNCHANGED;
        }

        public virtual void Delete()
        {
            State = ChangeState.DELETED;
        }

        public virtual void SetAdded()
        {
            State = ChangeState.ADDED;
        }

        public virtual void SetModified()
        {
                State = ChangeState.MODIFIED;
        }
    }
}
