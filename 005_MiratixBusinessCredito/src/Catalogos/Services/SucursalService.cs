using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Kernel.Tracing;
using Miratix.Data;
using Miratix.Kernel.Security;

namespace Miratix.Business.Credito.Catalogos.Services
{
    //Servicio de sucursales
    public class SucursalService
    {
        //Constructor de la clase
        public SucursalService()
        {
        }
    }
}
