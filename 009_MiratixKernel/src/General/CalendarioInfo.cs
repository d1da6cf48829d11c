/*
 * Carries a calendar's name and date range for the catalog layer, plus FechaItem, the per-date row
 * that the calendar list queries return.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Kernel.General
{
	/// <summary>
	/// With OptOut, Json.NET serializes every public member unless it is marked to be ignored.
	/// </summary>
	[JsonObject( MemberSerialization.OptOut )]
	public class CalendarioInfo : CatalogInfo
	{
		public CalendarioInfo()
		{
			Nombre = String.Empty;
		}

		public string Nombre { get; set; }
		public DateTime FechaIni { get; set; }
		public DateTime FechaFin { get; set; }
		
	}

	public class FechaItem
	{
		public DateTime Fecha;
		public string Notas;
		public DateTime FechaHabil;
		public DateTime FechaEstadistica;
		public bool Habil;
		public bool Festivo;

		public FechaItem()
		{}
	}
}
