/*
 * Stores and reads the document formats attached to a format type, using the connection and
 * transaction its caller supplies, and adds Nombre to the generic catalog handling of
 * dbo.FormatosTipos. Saving first stores the file through a FileService on the same connection and
 * transaction, then records the returned file's ID against the format type with FormatosUPD.
 * Loading by code resolves the code to an id with the base CodeToID and reuses the id-based load.
 * Most operations wrap failures in a BusinessException.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.General
{
	public class FormatoTipoService : CatalogService<FormatoTipoInfo>
	{
		public void SaveFormato(int idFormatoTipo, string Nombre, FileInfo FormatoFile)
		{
            try
            {
				FileService Files = new FileService(SessionID, Connection, Transaction);
				// The ID sent below is read from the object Save returns, not from the one passed
				// in.
				FormatoFile = Files.Save(FormatoFile);

                StoredProcedure sp = new StoredProcedure("dbo", "FormatosUPD", Connection, Transaction);

                sp.Parameters.Add("@IdFormatoTipo", DbType.Int32).Value = idFormatoTipo;
                // The file reference goes to the procedure as the ID's string form in a string
                // parameter.
                sp.Parameters.Add("@Formato", DbType.String).Value = FormatoFile.ID.ToString();
                sp.Parameters.Add("@Nombre", DbType.String).Value = Nombre;

                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el formato", ex);
            }
		}

		public void DeleteFormato(int idFormatoTipo, int idFormato)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("dbo", "FormatosDEL", Connection, Transaction);

                sp.Parameters.Add("@IdFormatoTipo", DbType.Int32).Value = idFormatoTipo;
                sp.Parameters.Add("@IdFormato", DbType.Int32).Value = idFormato;

                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al remover el formato", ex);
            }
        }

		public List<FormatoItem> LoadFormatos(int idTipoFormato, int idEmpresa)
        {
			List<FormatoItem> lstFormatos = null;

			try
			{
				// Unlike the other queries in this class, this function is given no transaction.
				FunctionSQL fx = new FunctionSQL("dbo", "fxFormatosTiposDetail", Connection);
				fx.Parameters.Add("@IdFormatoTipo", DbType.Int32).Value = idTipoFormato;
				fx.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				DataTable table = fx.GetTable();

				lstFormatos = table.ToList<FormatoItem>();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar los formatos" + ex);
			}

			return lstFormatos;
        }

		public List<FormatoItem> LoadFormatos(string codigoTipoFormato, int idEmpresa)
		{
			// This overload has no try/catch, so any exception from CodeToID reaches the caller
			// unwrapped.
			int idTipoFormato = CodeToID(codigoTipoFormato, idEmpresa);
			return LoadFormatos(idTipoFormato, idEmpresa);
		}

		public DataTable LoadList()
        {
			try
			{
				FunctionSQL fx = new FunctionSQL("dbo", "fxFormatosTipoCBO", Connection, Transaction);

				DataTable table = fx.GetTable();

				return table;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la lista de Tipos de Formatos.", ex);
			}
		}

		public DataTable LoadSpooler(int IdFormatoTipo, DateTime FechaIni, DateTime FechaFin)
		{
			try
			{
				FunctionSQL fx = new FunctionSQL("dbo", "fxFormatosTipoSpoolerList", Connection, Transaction);

				fx.Parameters.Add("@IdFormatoTipo", DbType.Int32).Value = IdFormatoTipo;
				// Both bounds are sent as short date strings, so any time of day on FechaIni or
				// FechaFin is dropped.
				fx.Parameters.Add("@FechaIni", DbType.DateTime).Value = FechaIni.ToShortDateString();
				fx.Parameters.Add("@FechaFin", DbType.DateTime).Value = FechaFin.ToShortDateString();
				// The current session's user identity goes to the function as @IdUsuario alongside
				// the type and date range.
				fx.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;

				DataTable table = fx.GetTable();

				return table;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la lista de Tipos de Formatos.", ex);
			}
		}


		#region constructor

		/// <summary>
		/// All constructors reach this one, binding the base catalog service to schema dbo and
		/// table FormatosTipos.
		/// </summary>
		public FormatoTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("dbo", "FormatosTipos", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}

		public FormatoTipoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
		public FormatoTipoService(Guid sessionID): this(sessionID, null) {}
		
		/// <summary>
		/// Default service for the facade's constructor, with an empty session and no connection.
		/// </summary>
		internal FormatoTipoService() : this(Guid.Empty) {}

		#endregion constructor
		
		/// <summary>
		/// Nombre is read from ItemInfo only after the base call returns.
		/// </summary>
		public override void GetDetail(int idFormatoTipo, FormatoTipoInfo formatoTipo, bool checkStatus)
		{
			base.GetDetail(idFormatoTipo, formatoTipo, checkStatus);
			
			formatoTipo.Nombre = ItemInfo["Nombre"].ToString();
		}

		public override FormatoTipoInfo Update(FormatoTipoInfo formatoTipo)
		{
			// Added before base.Update is called so the parameter is present when the update runs.
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = formatoTipo.Nombre;

			return base.Update(formatoTipo);
		}

		/// <summary>
		/// Adds no checks of its own, so an empty Nombre is not rejected here as it is for
		/// calendars.
		/// </summary>
		protected override bool ValidateInfo(FormatoTipoInfo formatoTipo)
		{
			return base.ValidateInfo(formatoTipo);
		}
		
		public override FormatoTipoInfo Create()
		{
			return new FormatoTipoInfo();
		}
	}
}
