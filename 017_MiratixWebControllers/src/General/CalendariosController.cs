/*
 * Exposes calendar endpoints on top of the generic catalog controller. They cover generating a
 * calendar for a date range, reading its dates, holidays and working days, and adjusting
 * individual dates. Each action passes the request's SessionID and its arguments to a
 * CalendarioFacade, and sends any exception to the inherited HandleException with a Spanish
 * message. Most actions create a new CalendarioFacade for the call, while AddDiasFestivos uses the
 * base Facade property. Read actions start from null, so if HandleException returns after a
 * failure, the client receives null.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.General;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.General
{
	[Route("api/kernel/general/calendarios")]
	public class CalendariosController : CatalogController<CalendarioFacade, CalendarioService, CalendarioInfo>
	{
		public CalendariosController()
			: base(new CalendarioFacade())
		{ }

		[HttpPost]
		[Route("create-calendar")]
		public bool CrearCalendario(int idCalendario, DateTime fechaIni, DateTime fechaFin, bool sabadoLaborable, bool domingoLaborable)
		{
			try
			{
				var f = new CalendarioFacade();
				f.CrearCalendario(SessionID, idCalendario, fechaIni, fechaFin, sabadoLaborable, domingoLaborable);
				return true;
			}
			catch(Exception ex)
			{
				HandleException("Problemas al generar el calendario.", ex);
			}
			return false;
		}

		[HttpGet]
		[Route("get-fechas")]
		public List<FechaItem> GetFechas(int idCalendario)
		{
			List<FechaItem> list = null;
			try
			{
				var f = new CalendarioFacade();
				list = f.GetFechas(SessionID, idCalendario);
			}
			catch (Exception ex)
			{
				HandleException("Problemas al obtener las fechas del calendario.", ex);
			}
			return list;
		}

		[HttpPost]
		[Route("add-dias-festivos")]
		public void AddDiasFestivos(int IdCalendario, [FromBody] List<FechaItem> DiasFestivos)
		{
			try
			{
				// Each holiday is added by its own facade call, in list order. An exception stops
				// the loop, so earlier items stay added and later ones are skipped. A null body
				// throws on ForEach and reaches the same handler.
				DiasFestivos.ForEach(delegate (FechaItem dia)
				{
					Facade.AddDiaFestivo(SessionID, IdCalendario, dia.Fecha, dia.Notas, dia.Habil);
				});
			}
			catch( Exception ex )
			{
				HandleException("Error al agregar los dias festivos.", ex);
			}
		}

		[HttpGet]
		[Route("get-dias-festivos")]
		public List<FechaItem> GetDiasFestivos(int idCalendario)
		{
			List<FechaItem> list = null;
			try
			{
				var f = new CalendarioFacade();
				list = f.GetDiasFestivos(SessionID, idCalendario);
			}
			catch (Exception ex)
			{
				HandleException("Problemas al obtener los dias festivos.", ex);
			}
			return list;
		}

		[HttpDelete]
		[Route("remove-dia-festivo")]
		public void RemoveDiaFestivo(int idCalendario, DateTime fecha)
		{
			try
			{
				var f = new CalendarioFacade();
				f.RemoveDiaFestivo(SessionID, idCalendario, fecha);
			}
			catch (Exception ex)
			{
				HandleException("Problemas al eliminar el dia festivo.", ex);
			}
		}

		[HttpGet]
		[Route("get-dias-habiles")]
		public List<FechaItem> GetDiasHabiles(int idCalendario)
		{
			List<FechaItem> list = null;
			try
			{
				var f = new CalendarioFacade();
				list = f.GetDiasHabiles(SessionID, idCalendario);
			}
			catch (Exception ex)
			{
				HandleException("Problemas al obtener los dias festivos.", ex);
			}
			return list;
		}

		[HttpDelete]
		[Route("set-dia-habil")]
		public void SetDiaHabil(int idCalendario, DateTime fecha, bool habilitar)
		{
			try
			{
				var f = new CalendarioFacade();
				f.SetDiaHabil(SessionID, idCalendario, fecha, habilitar);
			}
			catch (Exception ex)
			{
				HandleException("Problemas al establecer el dia hábil.", ex);
			}
		}

		[HttpDelete]
		[Route("set-fecha-habil")]
		public void SetFechaHabil(int idCalendario, DateTime Fecha, DateTime FechaHabil)
		{
			try
			{
				var f = new CalendarioFacade();
				f.SetFechaHabil(SessionID, idCalendario, Fecha, FechaHabil);
			}
			catch (Exception ex)
			{
				HandleException("Problemas al establecer las fecha habil.", ex);
			}
		}

		[HttpDelete]
		[Route("set-fecha-estadistica")]
		public void SetFechaEstadistica(int idCalendario, DateTime Fecha, DateTime FechaEstadistica)
		{
			try
			{
				var f = new CalendarioFacade();
				f.SetFechaEstadistica(SessionID, idCalendario, Fecha, FechaEstadistica);
			}
			catch (Exception ex)
			{
				HandleException("Problemas al establecer las fecha estadistica.", ex);
			}
		}

	}
}
