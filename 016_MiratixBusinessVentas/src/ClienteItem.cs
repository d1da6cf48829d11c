using Miratix.Kernel.Business;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Cliente seleccionado para asignarlo a una lista de precios o a un grupo de descuentos: el ID es el cliente
    /// </summary>
    public class ClienteItem : TrackableItem
    {
    }
}
