/*
 * Pairs an entity identifier string with its display name.
 */
namespace Miratix.Kernel.General
{
  using System;

  public class EntidadClasificaciones {

    public String Id { get; set; }

    public String Nombre { get; set; }
  }
}
