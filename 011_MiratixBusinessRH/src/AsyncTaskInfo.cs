/*
 * Holds the state of one background task as plain data: id, date, start and end times, a
 * reference, completed/running/error flags, error text and a result string.
 */
using Newtonsoft.Json;
using System;

namespace Miratix.Business.RH
{
	[JsonObject(MemberSerialization.OptOut)]
	public class AsyncTaskInfo
	{
		public int IdTask { get; set; }

		public DateTime Fecha { get; set; }

		public DateTime HoraInicio { get; set; }

		public DateTime HoraFin { get; set; }

		public string Referencia { get; set; }

		public bool Completo { get; set; }

		public bool Ejecutando { get; set; }

		public bool Error { get; set; }

		public string ErrorEjecucion { get; set; }

		public string Result { get; set; }

		/// <summary>
		/// The three strings start empty rather than null; the DateTime members keep their default
		/// value until set.
		/// </summary>
		public AsyncTaskInfo()
		{
			Referencia = string.Empty;
			ErrorEjecucion = string.Empty;
			Result = string.Empty;
		}
	}
}
