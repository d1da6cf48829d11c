/*
 * Base service contract: a settable connection and transaction, and a read-only session.
 */
using Miratix.Kernel.Security;
using System.Data;

namespace Miratix.Kernel
{
    public interface IService
    {
        IDbConnection Connection { get; set; }
        IDbTransaction Transaction { get; set; }
        SessionInfo Session { get; }
    }
}
