namespace Miratix.Kernel.General
{
  #region Using Directives

  using System;
  using System.Data;

  using Miratix.Data;

  using Miratix.Kernel;
  using Miratix.Kernel.Geolocation;
  using Miratix.Kernel.Business;

  #endregion

  /// <summary>
  /// Servicio de catálogo de poblaciones
  /// </summary>
  public class PoblacionService : CatalogService<PoblacionInfo>
  {
    /// <summary>
    /// Returns the towns of one municipality as a raw table for lists; errors are wrapped in
    /// BusinessException.
    /// </summary>
    public DataTable LoadList(int idMunicipio)
    {
      try
      {
        var fx = new FunctionSQL("dbo", "fxPoblacionesCBO", this.Connection, this.Transaction);

        fx.Parameters.Add("@IdMunicipio", DbType.Int32).Value = idMunicipio;

        DataTable table = fx.GetTable();

        return table;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al cargar la lista de poblaciones.", ex);
      }
    }

    #region Constructor's

    /// <summary>
    /// Constructor interno del servicio
    /// </summary>
    internal PoblacionService()
      : this(Guid.Empty)
    { }

    /// <summary>
    /// Constructor del servicio
    /// </summary>
    /// <param name="sessionID">ID de la sesión</param>
    public PoblacionService(Guid sessionID)
      : this(sessionID, null)
    { }

    /// <summary>
    /// Constructor del servicio
    /// </summary>
    /// <param name="sessionID">ID de la sesión</param>
    /// <param name="connection">Conexión a la fuente de datos</param>
    public PoblacionService(Guid sessionID, IDbConnection connection)
      : this(sessionID, connection, null)
    { }

    /// <summary>
    /// Constructor del servicio
    /// </summary>
    /// <param name="sessionID">ID de la sesión</param>
    /// <param name="connection">Conexión a la fuente de datos</param>
    /// <param name="transaction">Transacción</param>
    public PoblacionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
      : base("dbo", "Poblaciones", sessionID)
    {
      this.Connection = connection;
      this.Transaction = transaction;
    }

    #endregion

    /// <summary>
    /// Recupera un detalle de un item del catálogo
    /// </summary>
    /// <param name="idPoblacion">ID del item del catálogo</param>
    /// <param name="poblacion">Clase del item a recuperar</param>
    /// <param name="checkStatus">Indica si se revisa el estatus al insertar</param>
    public override void GetDetail(int idPoblacion, PoblacionInfo poblacion, bool checkStatus)
    {
      // Invocar primero la implementación de una entidad base
      base.GetDetail(idPoblacion, poblacion, checkStatus);

      // Establecer los atributos de un item
      poblacion.Nombre = this.ItemInfo["Nombre"].ToString();
      // Latitude, longitude and altitude are cast straight to Double, so a null in any of them
      // throws.
      poblacion.Ubicacion.lat = (Double)this.ItemInfo["Latitud"];
      poblacion.Ubicacion.lng = (Double)this.ItemInfo["Longitud"];
      poblacion.Altitud = (Double)this.ItemInfo["Altitud"];
      poblacion.CodigoCarta = this.ItemInfo["CodigoCarta"].ToString();
      poblacion.Ambito = this.ItemInfo["Ambito"].ToString();
      poblacion.Referencia = this.ItemInfo["Referencia"].ToString();
      poblacion.IdMunicipio = ((Int32)this.ItemInfo["IdMunicipio"]);

      // The town's municipality is loaded on the same connection and transaction, with checkStatus
      // false so an inactive municipality is still read.
      MunicipioService municipioService = new MunicipioService(this.SessionID, this.Connection, this.Transaction);
      municipioService.GetDetail(poblacion.IdMunicipio, poblacion.Municipio, false);
    }

    /// <summary>
    /// Actualiza las propiedades de un item del catálogo
    /// </summary>
    /// <param name="poblacion">Instancia del item del catálogo</param>
    /// <returns>Item actualizado</returns>
    public override PoblacionInfo Update(PoblacionInfo poblacion)
    {
      // Añadir los parámetros del procedimiento
      this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = poblacion.Nombre;
      this.SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = poblacion.Referencia;
      // IdMunicipio is an Int32 but is sent as DbType.String, so the procedure receives it as
      // text.
      this.SPUpdate.Parameters.Add("@IdMunicipio", DbType.String).Value = poblacion.IdMunicipio;
      this.SPUpdate.Parameters.Add("@Latitud", DbType.Double).Value = poblacion.Ubicacion.lat;
      this.SPUpdate.Parameters.Add("@Longitud", DbType.Double).Value = poblacion.Ubicacion.lng;
      this.SPUpdate.Parameters.Add("@Altitud", DbType.Double).Value = poblacion.Altitud;
      this.SPUpdate.Parameters.Add("@CodigoCarta", DbType.String).Value = poblacion.CodigoCarta;
      this.SPUpdate.Parameters.Add("@Ambito", DbType.String).Value = poblacion.Ambito;

      //return el item actualizado
      return base.Update(poblacion);
    }

    /// <summary>
    /// Rejects a blank or whitespace name and a municipality id of zero or less before the base
    /// checks run; a null Nombre throws on Trim.
    /// </summary>
    protected override bool ValidateInfo(PoblacionInfo info)
    {
      if (info.Nombre.Trim() == String.Empty)
      {
        throw new BusinessException("El nombre de la población es un campo requerido.");
      }
      if (info.IdMunicipio <= 0)
      {
        throw new BusinessException("El municipio es un campo requerido.");
      }
      return base.ValidateInfo(info);
    }

    #region Métodos Protegidos

    /// <summary>
    /// Regresa una instancia de PoblacionInfo
    /// </summary>
    /// <returns>Instancia creada</returns>
    public override PoblacionInfo Create()
    {
      return new PoblacionInfo();
    }

    #endregion
  }
}
