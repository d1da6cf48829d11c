/*
 * Holds one classification inside a classification group, with its name, numeric value and
 * reference.
 */
namespace Miratix.Kernel.General
{
  #region Using Directives

  using System;

  using Newtonsoft.Json;

  using Miratix.Kernel.Business;
  using Miratix.Kernel.Geolocation;

  #endregion

  /// <summary>
  /// Clasificación
  /// </summary>
  public class Clasificacion : TrackableItem
  {
    #region Propiedades

    /// <summary>
    /// JsonProperty lets Json.NET fill this value on deserialization even though the setter is
    /// internal.
    /// </summary>
    [JsonProperty]
    public Int32 IdGrupoClasificaciones { get; internal set; }

    public Int32 IdClasificacion { get; set; }
    public String Nombre { get; set; }
    public Int32 Valor { get; set; }
    public String Referencia { get; set; }
    #endregion
  }
}
