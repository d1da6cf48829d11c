/*
 * Holds the data shapes for turnos and for devices: a turno with its weekday flags and horario
 * rows, device connection settings, a packed device time, punch transactions, device users and
 * fingerprint records. TurnoInfo and TurnoHorarioItem serialize every public member through
 * Newtonsoft.Json's OptOut mode. TurnoInfo also decides which weekdays allow an action. DeviceTime
 * converts between a TimeSpan and an integer holding hours times 256 plus minutes. UserDeviceInfo
 * maps its numeric IdTipo onto a UserTypeDevice value.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    /// <summary>
    /// One horario slot of a turno, keyed by Ciclo and Dia. Horario is filled only when IdHorario
    /// is above 0, and the State used when saving comes from TrackableItem.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class TurnoHorarioItem : TrackableItem
    {
        public int ID { get; set; }

        /// <summary>
        /// Weekday number from 1 (Sunday) to 7 for weekly turnos, or the day of the month
        /// otherwise, as GetCalendarioHorario matches it.
        /// </summary>
        public int Dia { get; set; }

        public int Ciclo { get; set; }

        public int IdHorario { get; set; }

        public HorarioInfo Horario { get; set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class TurnoInfo : CatalogInfo
    {
        public string Nombre { get; set; }

        public string Tipo { get; set; }

        public string TipoPeriodo { get; set; }

        public int Ciclo { get; set; }

        public int Retardos { get; set; }

        public int PeriodoDias { get; set; }

        public string Accion { get; set; }

        public int DiasAccion { get; set; }

        public int IdCuenta { get; set; }

        public bool Nocturno { get; set; }

        public int IdJornada { get; set; }

        public bool Lun { get; set; }

        public bool Mar { get; set; }

        public bool Mie { get; set; }

        public bool Jue { get; set; }

        public bool Vie { get; set; }

        public bool Sab { get; set; }

        public bool Dom { get; set; }

        
        /// <summary>
        /// True when at least one weekday flag is set.
        /// </summary>
        public bool DiaAccionDefinido
        {
            get { return this.Lun || this.Mar || this.Mie || this.Jue || this.Vie || this.Sab || this.Dom; }
        }

        public List<TurnoHorarioItem> Horarios { get; set; }

        #region Constructors

        public TurnoInfo()
        {
            this.Nombre = string.Empty;
            // Horarios starts as an empty list, so Update and the calendar code can enumerate a
            // new instance straight away.
            this.Horarios = new List<TurnoHorarioItem>();
        }

        #endregion

        #region Public Methods

        public bool IsDiaAccionPermitido(DateTime fecha)
        {
            // With no weekday flags set, every date is allowed; otherwise only dates whose weekday
            // flag is true are allowed.
            if (!this.DiaAccionDefinido)
                return true;

            switch (fecha.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return this.Lun;

                case DayOfWeek.Tuesday:
                    return this.Mar;

                case DayOfWeek.Wednesday:
                    return this.Mie;

                case DayOfWeek.Thursday:
                    return this.Jue;

                case DayOfWeek.Friday:
                    return this.Vie;

                case DayOfWeek.Saturday:
                    return this.Sab;

                case DayOfWeek.Sunday:
                    return this.Dom;
            }

            return false;
        }

        #endregion
    }


    public class DeviceConnection
    {
        public string ID { get; set; }

        public bool Connected { get; set; }

        public int MachineNumber { get; set; }

        public string IP { get; set; }

        public int Port { get; set; }

        public int ComPort { get; set; }

        public int BaudRate { get; set; }

        public bool EnlaceRemoto { get; set; }

        public string DireccionEnlace { get; set; }

        public int PuertoEnlace { get; set; }

        public DeviceTypeConnection TypeConnection { get; set; }

        public DeviceConnection()
        {
            // Each instance gets a fresh GUID string as its ID.
            this.ID = Guid.NewGuid().ToString();
        }
    }


    //Clase para convertir la fecha a un valor para Horarios en ZK
    public class DeviceTime
    {
        #region Fields

        /// <summary>
        /// Packed time: hours times 256 plus minutes.
        /// </summary>
        internal int _Value;
        internal TimeSpan _Time;

        #endregion

        #region Public Properies

        public int Value
        {
            get { return _Value; }
        }

        public TimeSpan Time
        {
            get { return _Time; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Time is set only when the value is valid; otherwise it stays TimeSpan.Zero. Example:
        /// 2078 gives h = 8 and m = 2078 − 2048 = 30, so 08:30.
        /// </summary>
        public DeviceTime(int value)
        {
            this._Value = value;

            if (this.IsValid())
            {
                int h = value / 256;
                int m = value - (h * 256);

                this._Time = new TimeSpan(h, m, 0);
            }
        }

        #endregion

        #region Public Methods

        public bool IsValid()
        {
            // Floor keeps negative values negative, e.g. −1 gives h = −1 and fails the check. A
            // low part of 60–255 also fails, e.g. 60 gives h 0 and m 60.
            int h = Convert.ToInt32(Math.Floor(_Value / (Decimal)256));
            int m = _Value - (h * 256);

            return h <= 23 && h >= 0 && m <= 59 && m >= 0;
        }

        public int GetTime()
        {
            // Rebuilds the packed value from Time, e.g. 08:30 becomes 8 × 256 + 30 = 2078; an
            // invalid DeviceTime gives 0.
            var value = Time.Hours * 256;
            value += Time.Minutes;

            return value;
        }

        #endregion
    }

    public class TransaccionInfo
    {
        #region Public Properties

        //Usuario del sistema
        public string UserId { get; set; }

        //Indica la forma en que checó el usuario
        //Checchada por tarjeta, huella dactilar, password, etc
        public int VerifyMode { get; set; }

        //Numero de la máquina
        public int MachineNumber { get; set; }

        //Fecha y hora
        public DateTime TransDate { get; set; }

        //Indica el tipo de evento 
        //Entrada, salida, inicio de descanso, fin de descanso, inicio de horas extras y fin de horas extras
        public int inOutMode { get; set; }

        #endregion
    }

    public class UserDeviceInfo
    {
        #region Public Properties

        public string CodigoChecador { get; set; }

        public string NombreCorto { get; set; }

        public string Password { get; set; }

        public bool Habilitado { get; set; }

        public int IdTipo { get; set; }

        public UserTypeDevice Tipo
        {
            get
            {
                // IdTipo 1, 2 and 3 map to Grabador, Administrador and Supervisor; any other
                // number, including 0, gives Normal.
                switch (this.IdTipo)
                {
                    case 1:
                        return UserTypeDevice.Grabador;

                    case 2:
                        return UserTypeDevice.Administrador;

                    case 3:
                        return UserTypeDevice.Supervisor;

                    default:
                        return UserTypeDevice.Normal;
                }
            }
        }

        #endregion
    }


    public class UserFingerInfo
    {
        #region Public Properties

        public string CodigoUsuario { get; set; }

        public int IdDedo { get; set; }

        public string Huella { get; set; }

        #endregion
    }

}
