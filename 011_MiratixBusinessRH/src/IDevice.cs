/*
 * Declares the operations a biometric device wrapper must offer: several ways to connect, device
 * enabling and restart, clock and power-schedule settings, user enable, disable, import, export
 * and deletion, fingerprint template transfer, and reading transactions. Apart from the Connect
 * overloads, every operation takes an optional DeviceConnection that defaults to null, so callers
 * may leave it out. What a null connection means is left to each implementation. Only the Connect
 * overloads and a few user and test operations report success as a bool; the other setters return
 * nothing.
 */
using System;
using System.Collections.Generic;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Provee los servicios para manipular un dispositivo biometrico   
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// The Connect overloads cover an IP address with a port, a COM port with a baud rate, a
        /// parameterless form and a DeviceConnection object.
        /// </summary>
        bool Connect(string ip, int port);

        bool Connect(int comPort, int baudRate);

        bool Connect();

        bool Connect(DeviceConnection connection);

        void Disconnect(DeviceConnection connection = null);

        void EnableDevice(bool enable, DeviceConnection connection = null);

        string GetSerialNumber(DeviceConnection connection = null);

        void SetTime(DateTime time, DeviceConnection connection = null);

        DateTime GetTime(DeviceConnection connection = null);

        void RestarDevice(DeviceConnection connection = null);

        /// <summary>
        /// Sleep, idle, off and resume times are read and written as DeviceTime pairs, while the
        /// turn-off duration uses a plain int.
        /// </summary>
        DeviceTime GetSleepTime(DeviceConnection connection = null);

        void SetSleepTime(DeviceTime time, DeviceConnection connection = null);

        DeviceTime GetIdleTime(DeviceConnection connection = null);

        void SetIdleTime(DeviceTime time, DeviceConnection connection = null);

        DeviceTime GetOffTime(DeviceConnection connection = null);

        void SetOffTime(DeviceTime time, DeviceConnection connection = null);

        DeviceTime GetResumeTime(DeviceConnection connection = null);

        void SetResumeTime(DeviceTime time, DeviceConnection connection = null);

        int GetTurnOffDuration(DeviceConnection connection = null);

        void SetTurnOffDuration(int time, DeviceConnection connection = null);

        void RegisterEvents(DeviceConnection connection = null);

        int GetZKFingerVersion(DeviceConnection connection = null);

        bool EnableUser(string codigo, DeviceConnection connection = null);

        bool DisableUser(string codigo, DeviceConnection connection = null);

        bool TestConnection(DeviceConnection connection = null);

        List<UserDeviceInfo> ImportUsers(DeviceConnection connection = null);

        bool ExportUserInfo(List<UserDeviceInfo> users, DeviceConnection connection = null);

        List<TransaccionInfo> ReadTransactons(DeviceConnection connection = null);

        List<UserFingerInfo> ReadTemplates(string codigo, DeviceConnection connection = null);

        void SaveTemplates(List<UserFingerInfo> fingers, DeviceConnection connection = null);

        bool UserExists(string codigo, DeviceConnection connection = null);

        /// <summary>
        /// When no backupNumber is given, 12 is passed.
        /// </summary>
        void DeleteUser(string codigoUsuario, int backupNumber = 12, DeviceConnection connection = null);
    }
}
