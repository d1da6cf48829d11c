/*
 * A stock article linked to a spare part, built from query rows in RefaccionService and saved
 * there according to its tracked State.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
  public class RefaccionArticulo : TrackableItem
  {
    public int IdArticuloStock { get; set; }

    public string Codigo { get; set; }

    public string Articulo { get; set; }

    public int IdMarca { get; set; }

    public string Marca { get; set; }

    public bool Predeterminado { get; set; }
    public string Estatus { get; set; }
  }
}
