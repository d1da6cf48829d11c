/*
 * Reads and writes schedules in the RH "Horarios" catalog through the base CatalogService.
 * GetDetail maps the row the base class loads into ItemInfo onto a HorarioInfo. Update puts the
 * same fields into SPUpdate before the base class runs it. LoadList reads a separate list table
 * from a SQL function. Every call uses the Connection and Transaction given at construction.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Data;

namespace Miratix.Business.RH
{
	public class HorarioService : CatalogService<HorarioInfo>
	{
		/// <summary>
		/// Used by HorarioFacade's base constructor: no session and no connection. The facade
		/// builds a connected service per call instead.
		/// </summary>
		internal HorarioService() : this(Guid.Empty)
		{
		}

		public HorarioService(Guid sessionID) : this(sessionID, null)
		{
		}

		public HorarioService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
		{
		}

		/// <summary>
		/// Every constructor ends here. Connection and Transaction may be null, and then nothing
		/// that queries the database can run.
		/// </summary>
		public HorarioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "Horarios", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}

		/// <summary>
		/// Returns the table from RH.fxHorariosCBO. Any failure, whatever its type, is wrapped in a
		/// BusinessException with the original as inner exception.
		/// </summary>
		public DataTable LoadList()
		{
			try
			{
				return new FunctionSQL("RH", "fxHorariosCBO", Connection, Transaction).GetTable();
			}
			catch (Exception exception)
			{
				throw new BusinessException("Error al cargar la lista de horarios.", exception);
			}
		}

        /// <summary>
        /// base.GetDetail must run first because it loads the row into ItemInfo. Nombre goes
        /// through ToString, so a DBNull gives an empty string. Every other field is a direct cast
        /// and throws InvalidCastException if its column is DBNull or of another type. Several
        /// column names are shorter than the properties they fill, such as ToleranciaRet for
        /// ToleranciaRetardo.
        /// </summary>
        public override void GetDetail(int idHorario, HorarioInfo horario, bool checkStatus = false)
        {
            base.GetDetail(idHorario, horario, checkStatus);
            horario.Nombre = ItemInfo["Nombre"].ToString();
            horario.TipoHorario = (string)ItemInfo["TipoHorario"];
            horario.Jornada = (decimal)ItemInfo["Jornada"];
            horario.HoraEntrada = (DateTime)ItemInfo["HoraEntrada"];
            horario.HoraSalida = (DateTime)ItemInfo["HoraSalida"];
            horario.DiasHorario = (int)ItemInfo["DiasHorario"];
            horario.SalidaComer = (bool)ItemInfo["SalidaComer"];
            horario.HoraComida = (DateTime)ItemInfo["HoraComida"];
            horario.DuracionComida = (int)ItemInfo["DuracionComida"];
            horario.ToleranciaComida = (int)ItemInfo["ToleranciaComida"];
            horario.ToleranciaRetardo = (int)ItemInfo["ToleranciaRet"];
            horario.ToleranciaFalta = (int)ItemInfo["ToleranciaFalta"];
            horario.ToleranciaAntesEntrada = (int)ItemInfo["TolAntesEnt"];
            horario.ToleranciaAntesSalida = (int)ItemInfo["TolAntesSal"];
            horario.ToleranciaDespuesSalida = (int)ItemInfo["TolDespuesSal"];
            horario.InicioHoraExtra = (int)ItemInfo["InicioHrExtra"];
            horario.TipoEvaluacion = (string)ItemInfo["TipoEvaluacion"];
        }

        /// <summary>
        /// The parameters must be in SPUpdate before base.Update executes it. Their names must
        /// match the procedure and use the same short forms as the columns read in GetDetail. A
        /// renamed parameter breaks the save, not the compile.
        /// </summary>
        public override HorarioInfo Update(HorarioInfo horario)
		{
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = horario.Nombre;
			SPUpdate.Parameters.Add("@TipoHorario", DbType.String).Value = horario.TipoHorario;
			SPUpdate.Parameters.Add("@Jornada", DbType.Decimal).Value = horario.Jornada;
			SPUpdate.Parameters.Add("@HoraEntrada", DbType.DateTime).Value = horario.HoraEntrada;
			SPUpdate.Parameters.Add("@HoraSalida", DbType.DateTime).Value = horario.HoraSalida;
			SPUpdate.Parameters.Add("@DiasHorario", DbType.Int32).Value = horario.DiasHorario;
			SPUpdate.Parameters.Add("@SalidaComer", DbType.Boolean).Value = horario.SalidaComer;
			SPUpdate.Parameters.Add("@HoraComida", DbType.DateTime).Value = horario.HoraComida;
			SPUpdate.Parameters.Add("@DuracionComida", DbType.Int32).Value = horario.DuracionComida;
			SPUpdate.Parameters.Add("@ToleranciaComida", DbType.Int32).Value = horario.ToleranciaComida;
			SPUpdate.Parameters.Add("@ToleranciaRet", DbType.Int32).Value = horario.ToleranciaRetardo;
			SPUpdate.Parameters.Add("@ToleranciaFalta", DbType.Int32).Value = horario.ToleranciaFalta;
			SPUpdate.Parameters.Add("@TolAntesEnt", DbType.Int32).Value = horario.ToleranciaAntesEntrada;
			SPUpdate.Parameters.Add("@TolAntesSal", DbType.Int32).Value = horario.ToleranciaAntesSalida;
			SPUpdate.Parameters.Add("@TolDespuesSal", DbType.Int32).Value = horario.ToleranciaDespuesSalida;
			SPUpdate.Parameters.Add("@InicioHrExtra", DbType.Int32).Value = horario.InicioHoraExtra;
			SPUpdate.Parameters.Add("@TipoEvaluacion", DbType.String).Value = horario.TipoEvaluacion;
			return base.Update(horario);
		}

		/// <summary>
		/// Returns a new HorarioInfo with empty strings and default times.
		/// </summary>
		public override HorarioInfo Create()
		{
			return new HorarioInfo();
		}
	}
}
