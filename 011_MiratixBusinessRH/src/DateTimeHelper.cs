using System;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Ayuda en el manejo de fechas
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>
        /// Obtener el primero dia del año
        /// </summary>
        /// <param name="fecha">Fecha</param>
        public static DateTime GetFirstDAyOfYear(DateTime? fecha = null)
        {
            if (fecha.HasValue)

                return new DateTime(fecha.Value.Year, 1, 1);
            // Without a date, the year comes from the local clock.
            return new DateTime(DateTime.Now.Year, 1, 1);
        }
        /// <summary>
        /// Obtener el ultimo dia del año
        /// </summary>
        /// <param name="fecha">Fecha</param>
        public static DateTime GetLastDAyOfYear(DateTime? fecha = null)
        {
            if (fecha.HasValue)

                return new DateTime(fecha.Value.Year, 12, 31);
            return new DateTime(DateTime.Now.Year, 12, 31);
        }
        /// <summary>
        /// Convertir a fecha y hora
        /// </summary>
        /// <param name="fecha">Fecha a convertir</param>
        /// <param name="hour">Hora a convertir </param>
        public static DateTime GetDateTime(DateTime fecha, DateTime hour,bool seconds=false)
        {
            // Keeps the date of fecha and the hour and minute of hour. Seconds are kept only when
            // requested and milliseconds never; Kind is Unspecified.
            return new DateTime(fecha.Year, fecha.Month, fecha.Day, hour.Hour, hour.Minute, seconds? hour.Second : 0);
        }
    }
}
