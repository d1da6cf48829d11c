using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Es sistema de configuracion de un ciclo 
    /// </summary>
    internal class CicloLaboralDetail
    {
        public int NumCiclo { get; set; } 
        public int Dias { get; set; }
        /// <summary>
        /// Calcular walks the details sorted by Orden. For a Personalizado calendar, Dias is the
        /// length of each period and NumCiclo is copied onto it.
        /// </summary>
        public int Orden {get;set;}
    }
    /// <summary>
    /// Información del ciclo
    /// </summary>
    public class CicloLaboralFecha
    {
        /// <summary>
        /// Fecha del ciclo
        /// </summary>
        public DateTime Fecha { get; set; }
        /// <summary>
        /// Nuemero de ciclo
        /// </summary>
        public int NumCiclo { get; set; }
        /// <summary>
        /// Dia
        /// </summary>
        public int Dia { get; set; }
        /// <summary>
        /// Horario del día
        /// </summary>
        public int IdHorario { get; set; }
        /// <summary>
        /// Indica que el día es de trabajo
        /// </summary>
        public bool Habil { get; set; }
        /// <summary>
        /// Fecha inicial del periodo
        /// </summary>
        public DateTime FechaIni { get; set; }
        /// <summary>
        /// Fecha final del periodo
        /// </summary>
        public DateTime FechaFin { get; set; }
    }
    /// <summary>
    /// Calendariol laboral
    /// </summary>
    public class CalendarioLaboral
    {
        #region Propiedades
        /// <summary>
        /// Tipo del ciclo
        /// </summary>
        public TipoCalendario Tipo { get; internal set; }
        /// <summary>
        /// Fecha inicio del calendario laboral
        /// </summary>
        public DateTime? FechaInicio { get; set; }
        /// <summary>
        /// Fecha termino del calendario laboral
        /// </summary>
        public DateTime? FechaTermino { get; set; }
        /// <summary>
        /// Primer dia de la semana en caso el ciclo sea semanal
        /// </summary>
        public DayOfWeek FirtsDayOfWeek { get; set; }
        /// <summary>
        /// Ultimo dia de la semana
        /// </summary>
        public DayOfWeek LastDayOfWeek { get; set; }
        /// <summary>
        /// LCultura 
        /// </summary>
        public CultureInfo Culture { get; set; }
        /// <summary>
        /// Ciclos ordenados en un periodo
        /// </summary>
        public List<CicloLaboralInfo> Ciclos { get; internal set; }
        /// <summary>
        /// Detalle de los ciclos
        /// </summary>
        internal List<CicloLaboralDetail> CiclosDetail;
        /// <summary>
        /// Dias inhabiles para el calculo
        /// </summary>
        public List<DateTime> DiasInhabil { get; set; }
        /// <summary>
        /// Informacion del ciclo
        /// </summary>
        public List<CicloLaboralFecha> Fechas { get; set; }
        #endregion
        /// <summary>
        /// Costructor
        /// </summary>
        /// <param name="tipo">Tipo de ciclo</param>
        public CalendarioLaboral(TipoCalendario tipo)
        {
            // Culture's calendar drives the month and day steps in Calcular, so changing Culture
            // changes how periods advance.
            this.Tipo = tipo;
            this.Culture = CultureInfo.CurrentCulture;
            this.Ciclos = new List<CicloLaboralInfo>();
            this.DiasInhabil = new List<DateTime>();
            this.Fechas = new List<CicloLaboralFecha>();
        }
        /// <summary>
        /// Calcular los ciclo con la información seleccionada
        /// </summary>
        public void Calcular()
        {
            // A missing start defaults to January 1 of the current year. A missing end defaults to
            // one year after the start, but never earlier than December 31 of the current year.
            if (!FechaInicio.HasValue)
                FechaInicio = DateTimeHelper.GetFirstDAyOfYear();
            if (!FechaTermino.HasValue)
            {
                FechaTermino = FechaInicio.Value.AddYears(1);
                if (FechaTermino < DateTimeHelper.GetLastDAyOfYear())
                    FechaTermino = DateTimeHelper.GetLastDAyOfYear();
            }
            // Null when AddCicloDetail was never called. Every period then gets NumCiclo 0, and
            // Personalizado periods are one day long.
            var ciclos = this.CiclosDetail?.OrderBy(c => c.Orden).ToList();
            int i = 0;
            int semana = 0;
            // FechaInicio is advanced in place as the cursor, so after this loop it holds a date
            // past FechaTermino instead of the original start.
            while (FechaInicio <= FechaTermino)
            {
                var ciclo = ciclos?.ElementAt(i);
                CicloLaboralInfo periodo = new CicloLaboralInfo();
                periodo.FechaInicio = FechaInicio.Value;
                periodo.NumCiclo = i;
                if (Tipo == TipoCalendario.Semanal)
                {
                    int daysInWeek = 7;
                    // Days until the next FirtsDayOfWeek, always 1 to 7, so the loop always
                    // advances. On a Wednesday (3) with Monday (1) first, (7 - 3 + 1 - 1) % 7 + 1
                    // = 5, which lands on Monday. Starting on a Monday gives 7, a full week.
                    int incDay = (daysInWeek - (int)FechaInicio.Value.DayOfWeek + (int)FirtsDayOfWeek - 1) % daysInWeek + 1;
                    periodo.Numero = ++semana;
                    FechaInicio = FechaInicio.Value.AddDays(incDay);
                }
                if (Tipo == TipoCalendario.Mensual)
                {
                    periodo.Numero = FechaInicio.Value.Month;
                    FechaInicio = Culture.Calendar.AddMonths(FechaInicio.Value, 1);
                }
                if (Tipo == TipoCalendario.Personalizado)
                {
                    FechaInicio = Culture.Calendar.AddDays(FechaInicio.Value, ciclo?.Dias ?? 1);
                }
                periodo.NumCiclo = ciclo?.NumCiclo ?? 0; 
                // Each period ends the day before the next one starts, and the last one is clipped
                // to FechaTermino.
                if (FechaInicio.Value > FechaTermino)
                    periodo.FechaTermino = FechaTermino.Value;
                else
                    periodo.FechaTermino = FechaInicio.Value.AddDays(-1);
                // Non-working days inside the period push its end later, and the next start moves
                // by the same count so periods stay back to back.
                int diasInhabilesCorridos = ValidateDiaInhabil(periodo);
                FechaInicio = FechaInicio.Value.AddDays(diasInhabilesCorridos);
                // The shift above can carry the end past FechaTermino, so it is clipped again.
                if (periodo.FechaTermino > FechaTermino)
                    periodo.FechaTermino = FechaTermino.Value;

                this.Ciclos.Add(periodo);
                // Cycles through the ordered details and wraps to the first after the last. With
                // no details i stays 0.
                i = ((ciclos?.Count ?? 0) > (i + 1)) ? i + 1 : 0;
            }
        }

        /// <summary>
        /// Walks each date of the period and extends FechaTermino by the length of every run of
        /// consecutive dates found in DiasInhabil. A Monday to Sunday period with only Wednesday
        /// listed ends the next Monday and returns 1.
        /// </summary>
        private int ValidateDiaInhabil(CicloLaboralInfo ciclo)
        {
            DateTime startDate = ciclo.FechaInicio;
            int diasInhabilitados = 0;
            do
            {
                int Dias = 0;
                // Exact DateTime equality, so listed dates only match when their time of day is
                // the same.
                while(DiasInhabil.Exists(dia=>dia == startDate.AddDays(Dias)))
                {
                    Dias++;
                    diasInhabilitados++;
                }
                if (Dias > 0)
                    ciclo.FechaTermino = ciclo.FechaTermino.AddDays(Dias);
                startDate = startDate.AddDays(Dias);

            } while ((startDate = startDate.AddDays(1)) <= ciclo.FechaTermino);
            return diasInhabilitados;
        }

        /// <summary>
        /// Agregar detalle al ciclo
        /// </summary>
        /// <param name="numCiclo">Número de ciclo</param>
        /// <param name="dias">Número de días que se configura dentro del ciclo</param>
        /// <param name="orden">Orden en que se configura el día dentro del ciclo</param>
        public void AddCicloDetail(int numCiclo, int dias, int orden)
        {
            if (CiclosDetail == null) CiclosDetail = new List<CicloLaboralDetail>();
            this.CiclosDetail.Add(new CicloLaboralDetail
            {
                NumCiclo = numCiclo,
                Dias = dias,
                Orden = orden
            });
        }
        /// <summary>
        /// Obtiene el ciclo laboral por la fecha seleccionada
        /// </summary>
        /// <param name="fecha">Fecha a evaluar</param>
        /// <returns>Informacion del ciclo laboral</returns>
        public CicloLaboralInfo GetCiclo(DateTime fecha)
        {
            // Periods are computed lazily on the first lookup.
            if (Ciclos.Count == 0)
                Calcular();
            // Takes the first period ending on or after fecha, which relies on Ciclos being in
            // date order. A date before the first period returns the first one, and a date after
            // the last returns null.
            return Ciclos?.Where(d => fecha <= d.FechaTermino ).FirstOrDefault();
        }
        /// <summary>
        /// Obtiene la fecha inicio si es mayor a un año ajusta a la fecha menor
        /// </summary>
        public void LoadDefaultDate()
        {
            // Same defaults as Calcular when both dates are missing.
            FechaInicio = DateTimeHelper.GetFirstDAyOfYear();
            FechaTermino = FechaInicio.Value.AddYears(1);
            if (FechaTermino < DateTimeHelper.GetLastDAyOfYear())
                FechaTermino = DateTimeHelper.GetLastDAyOfYear();
        }
    }
}
