/*
 * Catalog service for currencies in the accounting database's Divisas table, extended with
 * exchange-rate queries and storage. Currency details come from the base catalog or its cache,
 * looked up by code or by company. Rates are read per company as lists, as history, or for a
 * single origin-destination pair, and are written through TiposCambioHistUPD stamped with the
 * session user. Each database helper wraps failures in a BusinessException whose message names the
 * operation.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;

using AZU = Miratix.Utils;
using AZUC = Miratix.Utils.Constants;
using AZKBA = Miratix.Kernel.Business;
using AZD = Miratix.Data;
using Newtonsoft.Json.Linq;
using System.Xml.Schema;

namespace Miratix.Business.Contabilidad
{
	public class DivisaService : CatalogService<DivisaInfo>
	{
		/// <summary>
		/// Converts the code to an ID through the base's CodeToID, then uses the cached ID
		/// overload. Any failure is reported as a BusinessException that names the code.
		/// </summary>
		public DivisaInfo GetDetailFromCache(string code)
		{
			try
			{
				int IdDivisa = CodeToID(code, 0);
				return GetDetailFromCache(IdDivisa);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la información de la divisa: " + code, ex);
			}
		}

		/// <summary>
		/// Calls fxDivisasCBO filtered by company and returns the table from inside the try.
		/// </summary>
		public DataTable LoadList(int idEmpresa)
		{
			try
			{
				AZD.FunctionSQL function = new AZD.FunctionSQL(AZUC.DBNames.Accounting, "fxDivisasCBO", Connection, Transaction);
				function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				DataTable table = function.GetTable();
				return table;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la lista de divisas.", ex);
			}
		}

		public DataTable LoadTiposCambioLST(int idEmpresa)
		{
			try
			{
				AZD.FunctionSQL function = new AZD.FunctionSQL(AZUC.DBNames.Accounting, "fxTiposCambioLST", Connection, Transaction);
				function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				DataTable table = function.GetTable();
				return table;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la lista de tipos de cambio.", ex);
			}
		}

		/// <summary>
		/// LoadTiposCambio and HistoricoTipoCambioList take the same two parameters; they differ
		/// only in the function called (fxTiposCambioSEL or fxTipoCambioHist) and in the error
		/// message.
		/// </summary>
		public DataTable LoadTiposCambio(int idDivisa, int idEmpresa)
		{
			try
			{
				AZD.FunctionSQL function = new AZD.FunctionSQL(AZUC.DBNames.Accounting, "fxTiposCambioSEL", Connection, Transaction);
				function.Parameters.Add("@IdDivisa", DbType.Int32).Value = idDivisa;
				function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				DataTable table = function.GetTable();
				return table;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la lista de tipos de cambio.", ex);
			}
		}

		public DataTable HistoricoTipoCambioList(int idDivisa, int idEmpresa)
		{
			try
			{
				AZD.FunctionSQL function = new AZD.FunctionSQL(AZUC.DBNames.Accounting, "fxTipoCambioHist", Connection, Transaction);
				function.Parameters.Add("@IdDivisa", DbType.Int32).Value = idDivisa;
				function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				DataTable table = function.GetTable();
				return table;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar el historico de tipos de cambio.", ex);
			}
		}

		public bool SaveTipoCambio(int idEmpresa, int idDivisaOrigen, int idDivisaDestino, decimal precioCompra, decimal precioVenta, decimal precioOtro)
		{
			try
			{
				AZD.StoredProcedure sp = new AZD.StoredProcedure(AZUC.DBNames.Accounting, "TiposCambioHistUPD", Connection, Transaction);
				sp.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				sp.Parameters.Add("@IdDivisaOrigen", DbType.Int32).Value = idDivisaOrigen;
				sp.Parameters.Add("@IdDivisaDestino", DbType.Int32).Value = idDivisaDestino;
				sp.Parameters.Add("@PrecioCompra", DbType.Decimal).Value = precioCompra;
				sp.Parameters.Add("@PrecioVenta", DbType.Decimal).Value = precioVenta;
				sp.Parameters.Add("@PrecioOtro", DbType.Decimal).Value = precioOtro;
				sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;

				sp.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al guardar el tipo de cambio.", ex);
			}
			return true;
		}

		/// <summary>
		/// fxDivisaByEmpresa returns the company's currency ID as a scalar. A null or non-int
		/// result fails the cast and is reported as a BusinessException naming the company, before
		/// the cached detail is looked up.
		/// </summary>
		public DivisaInfo GetDetailByEmpresa(int idEmpresa)
		{
			try
			{
				AZD.FunctionSQL function = new AZD.FunctionSQL(AZUC.DBNames.Accounting, "fxDivisaByEmpresa", Connection, Transaction);
				function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				int idDivisa = (int)function.GetScalar();
				DivisaInfo divisa = GetDetailFromCache(idDivisa);
				return divisa;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al obtener los datos de la divisa asignada a la empresa: " + idEmpresa.ToString(), ex);
			}
		}

		/// <summary>
		/// Only the first row of fxTipoCambio is read. With no row, all three prices default to 1,
		/// so an origin-destination pair with no stored rate acts as one-to-one: multiplying an
		/// amount by any of the prices leaves it unchanged.
		/// </summary>
		public TipoCambioInfo LoadTipoCambio(int idDivisaOrigen, int idDivisaDestino, int idEmpresa)
		{
			TipoCambioInfo tipoCambio = new TipoCambioInfo();
			tipoCambio.IdDivisaOrigen = idDivisaOrigen;
			tipoCambio.IdDivisaDestino = idDivisaDestino;
			tipoCambio.IdEmpresa = idEmpresa;

			try
			{
				AZD.FunctionSQL function = new AZD.FunctionSQL(AZUC.DBNames.Accounting, "fxTipoCambio", Connection, Transaction);
				function.Parameters.Add("@IdDivisaOrigen", DbType.Int32).Value = idDivisaOrigen;
				function.Parameters.Add("@IdDivisaDestino", DbType.Int32).Value = idDivisaDestino;
				function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				DataTable result = function.GetTable();
				if (result.Rows.Count > 0)
				{
					DataRow itemInfo = result.Rows[0];

					// The decimal casts require the price columns to be non-null decimal values.
					tipoCambio.PrecioCompra = (decimal)itemInfo["PrecioCompra"];
					tipoCambio.PrecioVenta = (decimal)itemInfo["PrecioVenta"];
					tipoCambio.PrecioOtro = (decimal)itemInfo["PrecioOtro"];
				}
				else
				{
					tipoCambio.PrecioCompra = 1;
					tipoCambio.PrecioVenta = 1;
					tipoCambio.PrecioOtro = 1;
				}
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar el tipo de cambio. Origen: " + idDivisaOrigen.ToString() + ", Destino: " + idDivisaDestino.ToString(), ex);
			}
			return tipoCambio;
		}



		/// <summary>
		/// Binds to the accounting database and the Divisas table; the shorter overloads pass a
		/// null transaction, then a null connection.
		/// </summary>
		public DivisaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base(AZUC.DBNames.Accounting, "Divisas", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}
		public DivisaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
		public DivisaService(Guid sessionID) : this(sessionID, null) { }
		internal DivisaService() : this(Guid.Empty) { }
		/// <summary>
		/// The PorcVariacion column maps to PorcentajeVariacion. Decimales and PorcVariacion are
		/// cast directly and must be non-null.
		/// </summary>
		public override void GetDetail(int idDivisa, DivisaInfo divisa, bool checkStatus)
		{
			base.GetDetail(idDivisa, divisa, checkStatus);
			divisa.Nombre = ItemInfo["Nombre"].ToString();
			divisa.Decimales = (int)ItemInfo["Decimales"];
			divisa.PorcentajeVariacion = (decimal)ItemInfo["PorcVariacion"];
		}

		/// <summary>
		/// Uses the same column names as GetDetail, added to SPUpdate before base.Update runs.
		/// </summary>
		public override DivisaInfo Update(DivisaInfo divisa)
		{

			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = divisa.Nombre;
			SPUpdate.Parameters.Add("@Decimales", DbType.Int32).Value = divisa.Decimales;
			SPUpdate.Parameters.Add("@PorcVariacion", DbType.Decimal).Value = divisa.PorcentajeVariacion;

			return base.Update(divisa); ;
		}

		protected override bool ValidateInfo(DivisaInfo divisa)
		{
			return base.ValidateInfo(divisa);
		}

		public override DivisaInfo Create()
		{
			return new DivisaInfo();
		}

	}
}
