/*
 * Policy record plus a selection flag and a process id.
 */
using System;

namespace Miratix.Kernel.Security
{
    public class PolicyAccess : PolicyInfo
    {
        #region Public Members
        public Boolean Selected { get; set; }
        public Int32 IdProceso { get; set; }
        #endregion
    }
}
