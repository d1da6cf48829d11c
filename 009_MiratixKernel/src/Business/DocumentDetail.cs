/*
 * Abstract base for document detail items; it holds a session id, and its bool constructor calls
 * SetAdded.
 */
using System;
using System.Data.SqlClient;
using Miratix.Data;

namespace Miratix.Kernel.Business
{
    public abstract class DocumentDetail : TrackableItem
    {
        protected internal Guid SessionID;
        public DocumentDetail()
        {
        }

        public DocumentDetail(bool setAdded)
        {
            SetAdded();
        }
    }    
}
