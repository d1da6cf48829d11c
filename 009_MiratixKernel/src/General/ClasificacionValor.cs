/*
 * Holds the value a tracked item carries for one classification, together with group and
 * classification names and codes for display.
 */
namespace Miratix.Kernel.General
{
  using System;

  using Newtonsoft.Json;

  using Miratix.Kernel.Business;
  using Miratix.Kernel.Geolocation;

  /// <summary>
  /// Clasificación
  /// </summary>
  public class ClasificacionValor : TrackableItem
  {
    #region Propiedades

    public Int32 IdGrupoClasificaciones { get; set; }

    public Int32 IdClasificacion { get; set; }

    /// <summary>
    /// JsonProperty on each internal-setter member lets Json.NET deserialize these values, while
    /// outside code can only read them.
    /// </summary>
    [JsonProperty]
    public Boolean Requerido { get; internal set; }

    [JsonProperty]
    public String Grupo { get; internal set; }
    [JsonProperty]
    public String CodigoGrupo { get; internal set; }

    [JsonProperty]
    public String Clasificacion { get; internal set; }
    [JsonProperty]
    public String CodigoClasificacion { get; internal set; }

    [JsonProperty]
    public String Valor { get; internal set; }
    [JsonProperty]
    public String Referencia { get; internal set; }

    [JsonProperty]
    public String IdReferencia { get; internal set; }

    #endregion
  }
}
