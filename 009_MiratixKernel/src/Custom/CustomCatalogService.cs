/*
 * Reads and writes per-company catalog options in the database and keeps each company's list in
 * Server.Cache under "CustomCatalogs_" plus the company ID. Load maps every row of a database
 * function into CatalogOptions. LoadFromCache returns the cached list, or loads it and stores it.
 * Update writes each option with a stored procedure on the service's connection and transaction,
 * then evicts the cached list. GetOptions picks one entity from the cached list. Failures come
 * back as BusinessException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Custom
{
	public class CustomCatalogService : Service
	{
		// Fields
		private const string CACHE_KEY = "CustomCatalogs";

		public CustomCatalogService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base(sessionID, connection, transaction)
		{
		}

		public List<CatalogOptions> Load(int idEmpresa)
		{
			DataTable table = null;
			List<CatalogOptions> list = new List<CatalogOptions>();

			try
			{
				FunctionSQL function = new FunctionSQL("dbo", "fxCatalogosCustom", this.Connection, this.Transaction);
				function.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				table = function.GetTable();

				foreach (DataRow row in table.Rows)
				{
					CatalogOptions item = new CatalogOptions();
					item.Entidad = row["Entidad"].ToString();
					// The direct casts need non-null columns of exactly these types; a DBNull or
					// another type throws InvalidCastException, which is rethrown as
					// BusinessException.
					item.IdEnsamblado = (int)row["IdEnsamblado"];
					item.Ensamblado = row["Ensamblado"].ToString();
					item.ClaseAcciones = row["ClaseAcciones"].ToString();
					item.CodigoAutogenerado = (bool)row["CodigoAutogenerado"];
					item.BusquedasServidor = (bool)row["BusquedasServidor"];
					item.TamanioPagina = (int)row["TamanioPagina"];
					item.UtilizarCache = (bool)row["UtilizarCache"];
					item.DuracionCache = (int)row["DuracionCache"];
					item.LogCambios = (bool)row["LogCambios"];
					item.TipoSincronizacion = row["TipoSincronizacion"].ToString();
					list.Add(item);
				}
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la configuración de personalización de catálogos", ex);
			}

			return list;
		}

		public List<CatalogOptions> LoadFromCache(int idEmpresa)
		{
			string key = "CustomCatalogs_" + idEmpresa.ToString();
			List<CatalogOptions> list = null;

			try
			{
				if (Server.Cache.Contains(key))
				{
					list = (List<CatalogOptions>)Server.Cache[key];
				}
				else
				{
					list = this.Load(idEmpresa);
					// Stored with a one-day TimeSpan; later calls for this company skip the
					// database until the entry is gone.
					Server.Cache.Add(key, list, TimeSpan.FromDays(1.0));
				}
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la configuración de personalización del caché.", ex);
			}

			return list;
		}

		public void Update(int idEmpresa, List<CatalogOptions> optionsList)
		{
			try
			{
				foreach (CatalogOptions options in optionsList)
				{
					// A new procedure object per option; each one runs on the caller's connection
					// and transaction.
					StoredProcedure sp = new StoredProcedure("dbo", "CatalogosCustomUPD", this.Connection, this.Transaction);
					sp.Parameters.Add("@Entidad", DbType.String).Value = options.Entidad;
					sp.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
					sp.Parameters.Add("@IdEnsamblado", DbType.Int32).Value = options.IdEnsamblado;
					sp.Parameters.Add("@ClaseAcciones", DbType.String).Value = options.ClaseAcciones;
					sp.Parameters.Add("@CodigoAutogenerado", DbType.Boolean).Value = options.CodigoAutogenerado;
					sp.Parameters.Add("@BusquedasServidor", DbType.Boolean).Value = options.BusquedasServidor;
					sp.Parameters.Add("@TamanioPagina", DbType.Int32).Value = options.TamanioPagina;
					sp.Parameters.Add("@UtilizarCache", DbType.Boolean).Value = options.UtilizarCache;
					sp.Parameters.Add("@LogCambios", DbType.Boolean).Value = options.LogCambios;
					sp.Parameters.Add("@DuracionCache", DbType.Int32).Value = options.DuracionCache;
					sp.Parameters.Add("@TipoSincronizacion", DbType.String).Value = options.TipoSincronizacion;
					sp.Execute();
					// The removal repeats once per item; the next LoadFromCache then reloads this
					// company's list from the database.
					Server.Cache.Remove(CACHE_KEY + "_" + idEmpresa.ToString());
				}
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al guardar la configuración de personalización de catálogos", ex);
			}
		}

		public CatalogOptions GetOptions(int idEmpresa, string entidad)
		{
			List<CatalogOptions> options = this.LoadFromCache(idEmpresa);
			// Goes through LoadFromCache, so the first call per company hits the database. Find
			// uses an ordinal, case-sensitive comparison and returns null when no Entidad matches.
			return options.Find(option => option.Entidad == entidad);
		}

	}
}
