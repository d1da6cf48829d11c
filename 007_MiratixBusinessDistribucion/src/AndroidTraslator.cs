using System.Data;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Overrides nothing, so every catalog comes from DeviceTraslator as is.
    /// </summary>
    public class AndroidTraslator : DeviceTraslator
    {
        public AndroidTraslator(SessionInfo Session, IDbConnection connection, IDbTransaction transaction):base(Session, connection, transaction) { }
    }
}
