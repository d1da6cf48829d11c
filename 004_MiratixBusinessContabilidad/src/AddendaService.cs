using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using System;
using System.Data;

namespace Miratix.Business.Contabilidad
{
	/// <summary>
	/// Proporciona los métodos necesarios para mantener los datos de la tabla Addendas
	/// </summary>
	public class AddendaService : CatalogService<AddendaInfo>
	{

		/// <summary>
		/// Loads the addenda of one company into a new table. It runs on the connection only,
		/// without the service's transaction, and throws BusinessException on failure.
		/// </summary>
		public DataTable AddendaList(int IdEmpresa)
		{
			DataTable information = new DataTable();
			try
			{
				FunctionSQL fDocumentosList = new FunctionSQL("Accounting", "fxAddendasCBO", this.Connection);
				fDocumentosList.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
				// Fill creates the columns in the empty table the first time it runs.
				fDocumentosList.Fill(information);
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al obtener la lista de envios para comprobantes.", ex);
			}
			return information;
		}


		/// <summary>
		/// Inicializa una nueva instancia de la clase AddendaService.
		/// </summary>
		/// <param name="sessionID">Id de la sesión</param>
		/// <param name="connection">Conexión a la DB</param>
		/// <param name="transaction">Transacción a ejecutar</param>
		public AddendaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "Addendas", sessionID)
		{
			// The Accounting.Addendas table is kept through the base catalog procedures on this
			// connection and transaction.
			this.Connection = connection;
			this.Transaction = transaction;
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase AddendaService.
		/// </summary>
		/// <param name="sessionID">Id de la sesión</param>
		/// <param name="connection">Conexión a la DB</param>
		public AddendaService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase AddendaService.
		/// </summary>
		/// <param name="sessionID">Id de la sesión</param>
		public AddendaService(Guid sessionID)
			: this(sessionID, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase AddendaService (método interno usado por el AddendaFacade).
		/// </summary>
		internal AddendaService()
			: this(Guid.Empty)
		{
		}
		#region Metodos de lectura
		/// <summary>
		/// Consulta los datos de la Addenda.
		/// </summary>
		/// <param name="idAddenda">Id de la addenda</param>
		/// <param name="addenda">Addenda que contendrá el resultado de la operación</param>
		public override void GetDetail(int idAddenda, AddendaInfo addenda, bool checkStatus)
		{
			base.GetDetail(idAddenda, addenda, checkStatus);

			// ToString turns a DBNull name into an empty string.
			addenda.Nombre = this.ItemInfo["Nombre"].ToString();
		}
		#endregion

		#region Métodos de Actualización
		/// <summary>
		/// Actualiza los datos de una addenda determinada
		/// </summary>
		/// <param name="addenda">Datos de la addenda (con los cambios listos para salvar)</param>
		public override AddendaInfo Update(AddendaInfo addenda)
		{
			// @Nombre must be added before base.Update runs SPUpdate.
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = addenda.Nombre;
			return base.Update(addenda);
		}

		#endregion

		#region Métodos de validación
		/// <summary>
		/// Realiza las validaciones de la información de la addenda
		/// </summary>
		/// <param name="addenda">Datos de la addenda a validar</param>
		/// <returns>True si validación fue satisfactoria; de lo contrario False. Un false normalmente se generará por la disparación de una excepción respectiva.</returns>
		protected override bool ValidateInfo(AddendaInfo addenda)
		{
			// No checks are made beyond the base ones, so an empty Nombre is accepted here.
			return base.ValidateInfo(addenda);
		}
		#endregion

		public override AddendaInfo Create()
		{
			return new AddendaInfo();
		}
	}
}
