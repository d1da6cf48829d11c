/*
 * Serializable catalog record for a schedule: entry, exit and meal times, a working day value, a
 * set of integer tolerances and an overtime start.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;

namespace Miratix.Business.RH
{
	[Serializable]
	public class HorarioInfo : CatalogInfo
	{
		public string Nombre { get; set; }

		public string TipoHorario { get; set; }

		public decimal Jornada { get; set; }

		public DateTime HoraEntrada { get; set; }

		public DateTime HoraSalida { get; set; }

		public int DiasHorario { get; set; }

		public bool SalidaComer { get; set; }

		public DateTime HoraComida { get; set; }

		public int DuracionComida { get; set; }

		public int ToleranciaComida { get; set; }

		public int ToleranciaRetardo { get; set; }

		public int ToleranciaFalta { get; set; }

		public int ToleranciaAntesEntrada { get; set; }

		public int ToleranciaAntesSalida { get; set; }

		public int ToleranciaDespuesSalida { get; set; }

		public int InicioHoraExtra { get; set; }

		public string TipoEvaluacion { get; set; }

		/// <summary>
		/// Only the three strings are initialized; the DateTime members hold DateTime.MinValue and
		/// the numbers zero until HorarioService.GetDetail fills them from the database.
		/// </summary>
		public HorarioInfo()
		{
			Nombre = string.Empty;
			TipoHorario = string.Empty;
			TipoEvaluacion = string.Empty;
		}
	}
}
