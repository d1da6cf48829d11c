/*
 * Declares an internal class that has no members and no explicit base class.
 */
using System.Data.SqlClient;

using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Business.RH.Catalogos.Models;

namespace Miratix.Business.RH.Catalogos.Services
{
    internal class SucursalService
    {
    }
}
