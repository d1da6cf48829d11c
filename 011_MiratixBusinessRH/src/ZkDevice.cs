using Miratix.Kernel.Business;
using Miratix.Business.RH.ClientService;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Miratix.Business.RH
{
  /// <summary>
  /// Repesenta una forma de conexión con el dispositivo zonkesoft
  /// </summary>
  public class ZKDeviceClient
    : IDevice
  {
    /// <summary>
    /// Desconecta del dispositivo
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    public void Disconnect(DeviceConnection connection)
    {
    }

    /// <summary>
    /// Conecta con el dispositivo a través del servicio remoto, que abre y cierra la conexión en
    /// cada llamada: conectar es comprobar que el servicio llega al dispositivo.
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>Si se pudo conectar</returns>
    public bool Connect(DeviceConnection connection)
    {
      // Connecting only means asking the remote service to reach the device. An unreachable
      // service throws a BusinessException rather than returning false.
      return TestConnection(connection);
    }

    /// <summary>
    /// El cliente remoto necesita la dirección y el puerto del enlace, que sólo da la
    /// configuración de conexión.
    /// </summary>
    public bool Connect(string ip, int port)
    {
      // Without a DeviceConnection there is no address or port for the service endpoint, so this
      // overload always throws.
      throw new BusinessException("Configuración de dispositivo no definda");
    }

    /// <summary>
    /// Like the address overload, this has no DeviceConnection to build an endpoint from, so it
    /// always throws.
    /// </summary>
    public bool Connect(int comPort, int baudRate)
    {
      throw new BusinessException("Configuración de dispositivo no definda");
    }

    /// <summary>
    /// No endpoint can be built without a DeviceConnection, so this always throws.
    /// </summary>
    public bool Connect()
    {
      throw new BusinessException("Configuración de dispositivo no definda");
    }

    /// <summary>
    /// Los eventos del dispositivo los registra el servicio remoto en su propia sesión.
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    public void RegisterEvents(DeviceConnection connection)
    {
    }

    /// <summary>
    /// Bloquea la huella del usuario
    /// </summary>
    /// <param name="codigo">Código del usuario</param>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>Si bloqueo la huella</returns>
    public bool DisableUser(string codigo, DeviceConnection connection)
    {
      try
      {
        // The client is built first, so a null connection fails with "Configuración de dispositivo
        // no definda" before any parameter is serialized.
        ClientServiceClient service = GetClientService(connection);
        // The connection always goes last in the array, and the JSON array keeps this order. A
        // null codigo makes GetParameter throw "Parámetro incorrecto".
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(codigo),
          this.GetParameter(connection)
        });
        // The assembly, class and method names are sent as plain strings, so renaming the method
        // here without renaming it on the service side breaks the call.
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "DisableUser", data);
        // Any reply other than JSON true/false makes deserialization throw, and the next catch
        // wraps that error.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(value);
      }
      catch (BusinessException ex)
      {
        // BusinessException is passed on unwrapped, so messages such as "Configuración de
        // dispositivo no definda" or "Parámetro incorrecto" reach the caller as they are.
        throw ex;
      }
      catch (Exception ex)
      {
        // Communication errors, service faults and bad JSON replies all end up here as a single
        // BusinessException, with the cause kept as the inner exception.
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Habilita o deshabilita el dispositivo
    /// </summary>
    /// <param name="enable">Habilitar o deshabilitar</param>
    /// <param name="connection">Configuración de conexión</param>
    public void EnableDevice(bool enable, DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        // GetParameter(enable) records System.Boolean as its type and "true" or "false" as its
        // value.
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(enable),
          this.GetParameter(connection)
        });
        // The reply is ignored, so the only failure the caller sees is an exception.
        service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "EnableDevice", data);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Habilita la huella del usuario
    /// </summary>
    /// <param name="codigo">Código del usuario</param>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>Si se habilitó la huella</returns>
    public bool EnableUser(string codigo, DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(codigo),
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "EnableUser", data);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Recupera el tiempo de inactividad del dispositivo
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>El tiempo de inactividad</returns>
    public DeviceTime GetIdleTime(DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "GetIdleTime", data);
        // The reply must be a JSON object that matches DeviceTime, otherwise the error is wrapped
        // below.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceTime>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Recupera el tiempo de reposo del dispositivo
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>El tiempo de reposo</returns>
    public DeviceTime GetOffTime(DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "GetOffTime", data);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceTime>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Recupera el tiempo de restauración del dispositivo
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>El tiempo de restauración</returns>
    public DeviceTime GetResumeTime(DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "GetResumeTime", data);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceTime>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Recupera el número de serie del dispositivo
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>El número de serie</returns>
    public string GetSerialNumber(DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "GetSerialNumber", data);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Recupera el tiempo de suspensión del dispositivo
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>El tiempo de suspensión</returns>
    public DeviceTime GetSleepTime(DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "GetSleepTime", data);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceTime>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Recupera la hora actual del dispositivo
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>La hora actual del dispositivo</returns>
    public DateTime GetTime(DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "GetTime", data);
        // The reply is read with the library's default date handling, and the caller gets whatever
        // kind of DateTime that produces.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DateTime>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Recupera el tiempo de apagado del dispositivo
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>El tiempo de apagado</returns>
    public int GetTurnOffDuration(DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "GetTurnOffDuration", data);
        // A non-numeric reply throws here and is wrapped below instead of becoming 0.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<int>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Recupera la versión de huellas de zkefinger
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>La versión</returns>
    public int GetZKFingerVersion(DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var parameter = this.GetParameter(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          parameter
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "GetZKFingerVersion", data);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<int>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Reinicia el dispositivo
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    public void RestarDevice(DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(connection)
        });
        service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "RestarDevice", data);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Establece el tiempo de inactividad en el dispositivo
    /// </summary>
    /// <param name="time">Tiempo de inactividad</param>
    /// <param name="connection">Configuración de conexión</param>
    public void SetIdleTime(DeviceTime time, DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        // The time goes first and the connection last, the same order as the method's own
        // arguments.
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(time),
          this.GetParameter(connection)
        });
        service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "SetIdleTime", data);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Establece el tiempo de reposo en el dispositivo
    /// </summary>
    /// <param name="time">Tiempo de reposo</param>
    /// <param name="connection">Configuración de conexión</param>
    public void SetOffTime(DeviceTime time, DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(time),
          this.GetParameter(connection)
        });
        service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "SetOffTime", data);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Establece el tiempo de restauración en el dispositivo
    /// </summary>
    /// <param name="time">Tiempo de restauración</param>
    /// <param name="connection">Configuración de conexión</param>
    public void SetResumeTime(DeviceTime time, DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(time),
          this.GetParameter(connection)
        });
        service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "SetResumeTime", data);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Establece el tiempo de suspensión en el dispositivo
    /// </summary>
    /// <param name="time">Tiempo de suspensión</param>
    /// <param name="connection">Configuración de conexión</param>
    public void SetSleepTime(DeviceTime time, DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(time),
          this.GetParameter(connection)
        });
        service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "SetSleepTime", data);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Establece la hora actual en el dispositivo
    /// </summary>
    /// <param name="time">Hora a establecer</param>
    /// <param name="connection">Configuración de conexión</param>
    public void SetTime(DateTime time, DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        // The DateTime travels inside Value as a JSON date string.
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(time),
          this.GetParameter(connection)
        });
        service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "SetTime", data);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Establece el tiempo de apagado en el dispositivo
    /// </summary>
    /// <param name="time">Tiempo de apagado</param>
    /// <param name="connection">Configuración de conexión</param>
    public void SetTurnOffDuration(int time, DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        // GetParameter(time) records System.Int32. For example, 30 gives the Value "30".
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(time),
          this.GetParameter(connection)
        });
        service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "SetTurnOffDuration", data);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Valida si hay conexión con el dispositivo
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>Si se pudo conectar</returns>
    public bool TestConnection(DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] 
        {
          this.GetParameter(connection)
        });
        // The reply is read with TryParse rather than JSON deserialization.
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "TestConnection", data);
        bool result = false;
        // A null reply, or anything other than "true" or "false" (case ignored), leaves result
        // false instead of throwing.
        bool.TryParse(value, out result);
        return result;
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Importa el registo de usuarios
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>La lista de usuarios del dispositivo</returns>
    public List<UserDeviceInfo> ImportUsers(DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] 
        {
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "ImportUsers", data);
        // A JSON "null" reply gives a null list, not an empty one.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserDeviceInfo>>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Exporta el registro de usuarios
    /// </summary>
    /// <param name="users">La lista de usuarios</param>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>Si se exportó el registro</returns>
    public bool ExportUserInfo(List<UserDeviceInfo> users, DeviceConnection connection)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        // The whole list becomes one parameter. NameType is its generic type name, and Value is
        // the JSON array of users.
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] {
          this.GetParameter(users),
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "ExportUserInfo", data);
        bool result = false;
        // As in TestConnection, an unexpected reply reads as false rather than as an error.
        bool.TryParse(value, out result);
        return result;
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Recupera las transacciones almacenadas en el dispositivo
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>La lista de transacciones</returns>
    public List<TransaccionInfo> ReadTransactons(DeviceConnection connection = null)
    {
      try
      {
        // The connection parameter defaults to null, but GetClientService rejects null, so callers
        // must still pass one.
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] 
        {
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "ReadTransactons", data);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<List<TransaccionInfo>>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Recupara la lista de patrones de los usuarios del dispositivo
    /// </summary>
    /// <param name="codigo">Código del usuario</param>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>La lista de patrones</returns>
    public List<UserFingerInfo> ReadTemplates(string codigo, DeviceConnection connection = null)
    {
      try
      {
        // A null connection is rejected here even though the signature makes it optional.
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] 
        {
          this.GetParameter(codigo),
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "ReadTemplates", data);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserFingerInfo>>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Guarda un patrón en el dispositivo
    /// </summary>
    /// <param name="fingers">El patrón a guardar</param>
    /// <param name="connection">Configuración de conexión</param>
    public void SaveTemplates(List<UserFingerInfo> fingers, DeviceConnection connection = null)
    {
      try
      {
        // The connection parameter is optional in the signature, but a null value throws before
        // anything is sent.
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] 
        {
          this.GetParameter(fingers),
          this.GetParameter(connection)
        });
        service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "SaveTemplates", data);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Valida si un usuarios existe o no
    /// </summary>
    /// <param name="codigo">Código del usuario</param>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>Si el usuario existe</returns>
    public bool UserExists(string codigo, DeviceConnection connection = null)
    {
      try
      {
        // The call throws when connection is null, despite its default.
        ClientServiceClient service = GetClientService(connection);
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] 
        {
          this.GetParameter(codigo),
          this.GetParameter(connection)
        });
        var value = service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "UserExists", data);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(value);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Elimina un usuario
    /// </summary>
    /// <param name="codigoUsuario">Código del usuario</param>
    /// <param name="backupNumber">Indice de huella de usuario</param>
    /// <param name="connection">Configuración de conexión</param>
    public void DeleteUser(string codigoUsuario, int backupNumber = 12, DeviceConnection connection = null)
    {
      try
      {
        ClientServiceClient service = GetClientService(connection);
        // backupNumber is sent between the user code and the connection. When it is omitted, 12 is
        // sent.
        var data = Newtonsoft.Json.JsonConvert.SerializeObject(new ParameterInfo[] 
        {
          this.GetParameter(codigoUsuario),
          this.GetParameter(backupNumber),
          this.GetParameter(connection)
        });
        service.ExecuteMethod("Miratix.RH", "Miratix.Business.RH.ZKDevice", "DeleteUser", data);
      }
      catch (BusinessException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Error al interacturar con el dispositivo", ex);
      }
    }

    /// <summary>
    /// Recupear las opciones de los servicios wcf
    /// </summary>
    /// <param name="url">Url de conexión</param>
    private Binding GetServiceBindings(string url)
    {
      // Every call builds a new binding, so these limits apply to each client independently.
      var binding = new BasicHttpBinding();
      // In buffered mode, BasicHttpBinding requires MaxBufferSize to equal MaxReceivedMessageSize.
      // Change both or neither.
      binding.MaxBufferSize = int.MaxValue;
      // Maximum reader quotas let long JSON strings, such as user or template lists, through the
      // XML message without hitting the default limits.
      binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
      binding.MaxReceivedMessageSize = int.MaxValue;
      // Cookies set by the service are resent only by this client instance. Each call creates a
      // new client, so cookies do not carry over between calls.
      binding.AllowCookies = true;
      // The check is a substring test on the whole address, not a scheme comparison.
      if (url.Contains("https"))
      {
        // Transport mode requires the endpoint address to use https.
        binding.Security.Mode = BasicHttpSecurityMode.Transport;
      }
      return binding;
    }

    /// <summary>
    /// Recuera el cliente del servicio segun la configuración
    /// </summary>
    /// <param name="connection">Configuración de conexión</param>
    /// <returns>El cliente</returns>
    public ClientServiceClient GetClientService(DeviceConnection connection)
    {
      // Every remote method depends on this check for a missing configuration, including the ones
      // whose connection argument defaults to null.
      if (connection == null)
        throw new BusinessException("Configuración de dispositivo no definda");
      var address = @"http://@IP:@Puerto/ClientService".Replace("@IP", connection.DireccionEnlace)
                                                       .Replace("@Puerto", connection.PuertoEnlace.ToString());
      // EndpointAddress throws on an address that is not a valid URI, such as an empty
      // DireccionEnlace. The callers wrap that error as a device error.
      var endpoint = new EndpointAddress(address);
      var binding = GetServiceBindings(address);
      // A new client is created on every call, and no state is shared between calls.
      return new ClientServiceClient(binding, endpoint);
    }

    /// <summary>
    /// Recupera la información en forma de paramétro válido para el assembly
    /// </summary>
    /// <typeparam name="T">Tipo de objeto a trasnferir</typeparam>
    /// <param name="info">Objeto a trasnferir</param>
    /// <returns>El objeto como paramétro de consumo de la bibliotecas remotas</returns>
    private ParameterInfo GetParameter<T>(T info)
    {
      // Any failure here, including a null info, surfaces as "Parámetro incorrecto".
      try
      {
        ParameterInfo parameter = new ParameterInfo();
        // The runtime type is recorded, not T. A derived object is therefore sent under its own
        // type name, and a null info throws here.
        Type type = info.GetType();
        // The full assembly name lets the receiver load the type with Assembly.Load. That assembly
        // must be loadable there.
        parameter.Assembly = type.Assembly.FullName;
        parameter.NameType = type.FullName;
        // Value is JSON text that is itself embedded as a string in the outer JSON array. For
        // example, the code "A1" becomes the Value "\"A1\"".
        parameter.Value = Newtonsoft.Json.JsonConvert.SerializeObject(info);
        return parameter;
      }
      catch (Exception ex)
      {
        throw new BusinessException("Parámetro incorrecto", ex);
      }
    }
  }

  /// <summary>
  /// This is the wire form of one argument: an assembly name, a type name and the JSON of the
  /// value.
  /// </summary>
  public class ParameterInfo
  {
    /// <summary>
    /// The library ignores non-public fields by default, so these internal fields never travel.
    /// Only Assembly, NameType and Value are serialized.
    /// </summary>
    internal string _Value;
    /// <summary>
    /// Data caches the object deserialized from Value.
    /// </summary>
    internal object Data;

    /// <summary>
    /// Ensamado (librería dll)
    /// </summary>
    public string Assembly { get; set; }

    /// <summary>
    /// Nombre de la clase en la librería
    /// </summary>
    public string NameType { get; set; }

    /// <summary>
    /// Cadena Json con los datos asignados
    /// </summary>
    public string Value
    {
      get
      {
        return _Value;
      }
      set
      {
        _Value = value;
        // Clearing the cache makes the next GetValue deserialize the new JSON. Changing Assembly
        // or NameType does not clear it.
        this.Data = null;
      }
    }

    /// <summary>
    /// Recupera la clase a partir de los datos
    /// </summary>
    /// <returns>La clase recuperada</returns>
    public object GetValue()
    {
      // When Value is JSON "null", Data stays null, so every call loads the assembly and
      // deserializes again.
      if (this.Data == null)
      {
        // Assembly.Load throws if the named assembly cannot be found in this process.
        var assembly = System.Reflection.Assembly.Load(Assembly);
        // GetType returns null when NameType is not found in that assembly.
        Type type = assembly.GetType(NameType);
        this.Data = Newtonsoft.Json.JsonConvert.DeserializeObject(Value, type);
      }
      return this.Data;
    }
  }
}
