namespace Miratix.Kernel.General

{
  using System;
  using System.Data;
  using System.Collections.Generic;

  using Miratix.Data;

  using Miratix.Kernel.Common;
  using Miratix.Kernel.Business;

  /// <summary>
  /// Servicio para la administración de los parametros
  /// </summary>
  public class ParametroService : CatalogService<ParametroInfo>
  {

    /// <summary>
    /// Loads the parameter values stored for one item of the given entity; any failure, database or
    /// mapping, is rethrown as BusinessException naming the entity.
    /// </summary>
    public List<ParametroValor> LoadParametrosValores(string entidad, int idItem)
    {
      var list = new List<ParametroValor>();

      try
      {
        var fx = new FunctionSQL("dbo", "fxParametrosValores", this.Connection, this.Transaction);

        fx.Parameters.Add("@Entidad", DbType.String).Value = entidad;
        fx.Parameters.Add("@IdItem", DbType.Int32).Value = idItem;

        DataTable table = fx.GetTable();

        // Rows are mapped by column name into ParametroValor, so the function's columns must keep
        // matching the property names.
        list = DataTableUtils.ToList<ParametroValor>(table);
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al cargar los parámetros de la entidad: " + entidad, ex);
      }

      return list;
    }

    /// <summary>
    /// Guarda los valores de los parámetros de una entidad
    /// </summary>
    /// <param name="entidad"></param>
    /// <param name="idItem"></param>
    /// <param name="parametrosValores"></param>
    public void SaveValores(string entidad, int idItem, List<ParametroValor> parametrosValores)
    {
      // Only values whose State is exactly "MODIFIED" are written; any other state, or an empty
      // list, saves nothing.
      try
      {
        //Guarda los valores modificados
        parametrosValores.FindAll((v) => v.State == "MODIFIED").ForEach((v) =>
        {
          // Each value is saved with its own procedure call, so without a transaction a failure
          // partway leaves earlier values already written.
          SaveValor(v.IdParametro, idItem, v.Valor);
        });
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al guardar los parámetros de la entidad: " + entidad, ex);
      }
    }

    /// <summary>
    /// Guardar un valor del parámetro
    /// </summary>
    /// <param name="idItem"></param>
    /// <param name="valor"></param>
    private void SaveValor(int idParametro, int idItem, string valor)
    {
      try
      {
        // Uses the service's connection and transaction, so the caller decides whether all values
        // commit together.
        var sp = new StoredProcedure("dbo","ParametrosValoresUPD", this.Connection, this.Transaction);

        sp.Parameters.Add("@IdParametro", DbType.Int32).Value = idParametro;
        sp.Parameters.Add("@IdItem", DbType.Int32).Value = idItem;
        sp.Parameters.Add("@Valor", DbType.String).Value = valor;

        sp.Execute();
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al guardar los parámetros", ex);
      }
    }

    /// <summary>
    /// Constructor del servicio
    /// </summary>
    /// <param name="sessionID">ID de la sesión</param>
    /// <param name="connection">Conexión a la fuente de datos</param>
    /// <param name="transaction">Transacción</param>
    public ParametroService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
      : base("dbo", "Parametros", sessionID)
    {
      this.Connection = connection;
      this.Transaction = transaction;
    }

    /// <summary>
    /// Constructor del servicio
    /// </summary>
    /// <param name="sessionID">ID de la sesión</param>
    /// <param name="connection">Conexión a la fuente de datos</param>
    public ParametroService(Guid sessionID, IDbConnection connection)
      : this(sessionID, connection, null)
    {
    }

    /// <summary>
    /// Constructor del servicio
    /// </summary>
    /// <param name="sessionID">ID de la sesión</param>
    public ParametroService(Guid sessionID)
      : this(sessionID, null)
    {
    }

    /// <summary>
    /// Constructor interno del servicio
    /// </summary>
    internal ParametroService()
      : this(Guid.Empty)
    {
    }

    /// <summary>
    /// Recupera un detalle de un item del catálogo
    /// </summary>
    /// <param name="idParametro">ID del item del catálogo</param>
    /// <param name="parametro">Clase del item a recuperar</param>
    /// <param name="checkStatus">Indica si se revisa el estatus al insertar</param>
    public override void GetDetail(int idParametro, ParametroInfo parametro, bool checkStatus)
    {
      // Invocar primero la implementación de una entidad base
      base.GetDetail(idParametro, parametro, checkStatus);

      // Establecer los atributos de un item
      parametro.Nombre = this.ItemInfo["Nombre"].ToString();
      // Direct casts on Requerido and Validar throw if the column holds DBNull, so both must be
      // non-null in the data.
      parametro.Entidad = this.ItemInfo["Entidad"].ToString();
      parametro.Requerido = (Boolean)this.ItemInfo["Requerido"];
      parametro.Expresion = this.ItemInfo["Expresion"].ToString();
      parametro.Validar = (Boolean)this.ItemInfo["Validar"];
    }

    /// <summary>
    /// Actualiza las propiedades de un item del catálogo
    /// </summary>
    /// <param name="parametro">Instancia del item del catálogo</param>
    /// <returns>Item actualizado</returns>
    public override ParametroInfo Update(ParametroInfo parametro)
    {
      // Añadir los parámetros del procedimiento
      this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = parametro.Nombre;
      // These parameters are added before base.Update runs the procedure; adding them after the
      // call would leave them out.
      this.SPUpdate.Parameters.Add("@Entidad", DbType.String).Value = parametro.Entidad;
      this.SPUpdate.Parameters.Add("@Requerido", DbType.Boolean).Value = parametro.Requerido;
      this.SPUpdate.Parameters.Add("@Expresion", DbType.String).Value = parametro.Expresion;
      this.SPUpdate.Parameters.Add("@Validar", DbType.Boolean).Value = parametro.Validar;

      //return el item actualizado
      return base.Update(parametro);
    }

    /// <summary>
    /// Realiza todas las validaciones necesarias antes de realizar algun cambio
    /// </summary>
    /// <param name="parametro"></param>
    /// <returns></returns>
    protected override bool ValidateInfo(ParametroInfo parametro)
    {
      return base.ValidateInfo(parametro);
    }

    #region Métodos Protegidos

    /// <summary>
    /// Regresa una instancia de ParametroInfo
    /// </summary>
    /// <returns>Instancia creada</returns>
    public override ParametroInfo Create()
    {
      return new ParametroInfo();
    }

    #endregion
  }
}
