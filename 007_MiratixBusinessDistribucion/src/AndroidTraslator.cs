using System.Data;
using Miratix.Business.Distribucion;
using Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Every catalog comes from DeviceTraslator as is (AndroidTraslator.Catalogos.cs).
    /// </summary>
    public partial class AndroidTraslator : DeviceTraslator
    {
        public AndroidTraslator(SessionInfo Session, IDbConnection connection, IDbTransaction transaction):base(Session, connection, transaction) { }
    }
}
