/*
 * Catalog service bound to table "Ensamblados" in schema "dbo". It extends CatalogService with
 * assembly fields in GetDetail, Update and ValidateInfo, and adds a DataTable list and a lookup by
 * code. Each constructor chains down to the one that stores the given connection and transaction.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Custom
{
	public class EnsambladoService : CatalogService<EnsambladoInfo>
	{
		#region Methods

		/// <summary>
		/// Obtiene la lista de ensamblados registrados en la base de datos.
		/// </summary>
		/// <returns>Lista de ensamblados</returns>
		public DataTable LoadList()
		{
			DataTable table = null;

			try
			{
				Data.FunctionSQL function = new Data.FunctionSQL("dbo", "fxEnsambladosCBO", this.Connection, this.Transaction);
				table = function.GetTable();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la lista de ensamblados.", ex);
			}

			return table;
		}

		public EnsambladoInfo GetDetailFromCache(string codigo)
		{
			try
			{
				// Turns the code into an ID and reuses the cached lookup by ID; any failure is
				// wrapped with the code in the message.
				int id = this.CodeToID(codigo, 0);
				EnsambladoInfo ensamblado = this.GetDetailFromCache(id);
				return ensamblado;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar el ensamblado: " + codigo, ex);
			}
		}

		#endregion


		#region Constructores

		public EnsambladoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("dbo", "Ensamblados", sessionID)
		{
			this.Connection = connection;
			this.Transaction = transaction;
		}


		public EnsambladoService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null)
		{
		}

		public EnsambladoService(Guid sessionID)
			: this(sessionID, null)
		{
		}

		/// <summary>
		/// Empty session and no connection; EnsambladoFacade passes this instance to its base.
		/// </summary>
		internal EnsambladoService()
			: this(Guid.Empty)
		{
		}
		#endregion

		#region Service Methods

		public override void GetDetail(int idEnsamblado, EnsambladoInfo ensamblado, bool checkStatus)
		{
			base.GetDetail(idEnsamblado, ensamblado, checkStatus);
			// Reads ItemInfo only after base.GetDetail has run; the column "Ensamblado" fills
			// AssemblyName.
			ensamblado.Nombre = ItemInfo["Nombre"].ToString();
			ensamblado.AssemblyName = ItemInfo["Ensamblado"].ToString();
		}

		public override EnsambladoInfo Update(EnsambladoInfo ensamblado)
		{
			// The two extra parameters go onto SPUpdate before base.Update is called.
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = ensamblado.Nombre;
			SPUpdate.Parameters.Add("@Ensamblado", DbType.String).Value = ensamblado.AssemblyName;
			return base.Update(ensamblado);

		}

		protected override bool ValidateInfo(EnsambladoInfo ensamblado)
		{
			// Only an exact empty string is rejected; a null value passes both checks and goes on
			// to base.ValidateInfo.
			if (ensamblado.Nombre == string.Empty)
				throw new BusinessException("El nombre del ensamblado no puede estar vacío.");

			if (ensamblado.AssemblyName == string.Empty)
				throw new BusinessException("Debe especificar el nombre del ensamblado.");

			return base.ValidateInfo(ensamblado);
		}

		public override EnsambladoInfo Create()
		{
			return new EnsambladoInfo();
		}





		#endregion




	}
}
