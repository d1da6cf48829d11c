using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Miratix.Kernel.Common;

namespace Miratix.Business.Compras
{
	/// <summary>
	/// Clase de negocios para Empresa
	/// </summary>
	public class EmpresaService : Miratix.Kernel.Business.CatalogService<EmpresaInfo>
	{
        #region [ Methods - Correo SFTP ]
        /// <summary>
        /// Obtiene la información del buzón SFTP
        /// </summary>
		public DataTable GetInfoBuzon()
        {
            // There is no try/catch here, so database errors reach the caller unwrapped. The
            // function is called without the service transaction.
            FunctionSQL func = new FunctionSQL("Purchasing", "fxGetInfoBuzonEmpresa", this.Connection);
            return func.GetTable();
        }
        #endregion [ Methods - Correo SFTP ]

        #region Constructors
        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="EmpresaService"/>.
        /// </summary>
        /// <param name="sessionID">Session ID</param>
        /// <param name="connection">Conexión a la base de datos</param>
        /// <param name="transaction">Transacción para el grupo de ejecuciones</param>
        public EmpresaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Purchasing", "Empresas", sessionID) 
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="EmpresaService"/>.
		/// </summary>
		/// <param name="sessionID">Session ID</param>
		/// <param name="connection">Conexión a la base de datos</param>
		public EmpresaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="EmpresaService"/>.
		/// </summary>
		/// <param name="sessionID">Session ID</param>
		public EmpresaService(Guid sessionID) : this(sessionID, null)
		{
		}

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="EmpresaService"/>.
		/// </summary>
		internal EmpresaService() : this(Guid.Empty)
		{
		}
		#endregion Constructors

		/// <summary>
		/// Consultar la información detallada del objeto especificado
		/// </summary>
		/// <param name="idEmpresa">ID del objeto a consultar</param>
		/// <param name="empresa">Entidad de negocio donde se guardará la información</param>
		/// <param name="checkStatus">Indica si se quiere mostrar el mensaje cuando el registro esté cancelado</param>
		public override void GetDetail(int idEmpresa, EmpresaInfo empresa, bool checkStatus)
		{
			//Si la empresa de O.C. Existe 
			//Almacenar la informacion extra y mandarla a llamar la informacion base de la empresa
			if (Exists(idEmpresa))
			{				
				// This branch runs only when a purchasing record exists. base.GetDetail fills
				// ItemInfo, which every read below uses.
				base.GetDetail(idEmpresa, empresa, checkStatus);
				// Direct casts require non-null integer columns. A DBNull in any of them throws.
				empresa.IdRemitentePortal = (int)ItemInfo["IdRemitentePortal"];
				empresa.IdRemitenteOrdenes = (int)ItemInfo["IdRemitenteOrdenes"];
				empresa.CorreoRecepcionCFD = ItemInfo["CorreoRecepcionCFD"].ToString();
				empresa.ServidorPopCFD = ItemInfo["ServidorPopCFD"].ToString();
				empresa.PuertoPopCFD = (int)ItemInfo["PuertoPopCFD"];
				empresa.PasswordPopCFD = ItemInfo["PasswordPopCFD"].ToString();				

				empresa.IdFormatoPresupuesto = (int)ItemInfo["IdFormatoPresupuesto"];
				empresa.IdFormatoOrden = (int)ItemInfo["IdFormatoOrden"];
				empresa.IdEjercicioTipo = (int)ItemInfo["IdEjercicioTipo"];
				empresa.IdWorkflowStepRequisicionOrdenar = (int)ItemInfo["IdWorkflowStepRequisicionOrdenar"];
				empresa.IdWorkflowStepOrdenRecibir = (int)ItemInfo["IdWorkflowStepOrdenRecibir"];
				empresa.IdCuenta = (int)ItemInfo["IdCuenta"];
				
				//Consultar la información de la empresa base.
				Miratix.Kernel.Security.EmpresaService EmpresaBaseService = new Miratix.Kernel.Security.EmpresaService(this.SessionID, this.Connection, this.Transaction);
				// The base company is looked up by empresa.Identity, set by base.GetDetail above.
				// checkStatus is always true for the base record, whatever the caller passed.
				EmpresaBaseService.GetDetail(empresa.Identity, empresa.EmpresaBase, true);
      		}
			else // La empresa no existe en O.C. consulta la informacion minima necesaria de la empresa base y se inicializa el código
			{
				//Consultar la información de la empresa base.
				Miratix.Kernel.Security.EmpresaService EmpresaBaseService = new Miratix.Kernel.Security.EmpresaService(this.SessionID, this.Connection, this.Transaction);
				// With no purchasing record, only the base company is loaded. Purchasing-specific
				// fields keep the values the entity already had.
				EmpresaBaseService.GetDetail(idEmpresa, empresa.EmpresaBase, true);
				// The base company's code is copied so the entity shows a code even though no
				// purchasing row exists yet.
				empresa.Code = empresa.EmpresaBase.Code;
			}
		}

		/// <summary>
		/// Guarda un objeto determinado
		/// </summary>
		/// <param name="empresa">entidad para guardar</param>
        /// <returns></returns>
        public override EmpresaInfo Update(EmpresaInfo empresa)
        {
			//Actualizar la empresa base
			Miratix.Kernel.Security.EmpresaService EmpresaBaseService = new Miratix.Kernel.Security.EmpresaService(this.SessionID, this.Connection, this.Transaction);
			// The base company is saved first, in the same connection and transaction, so its
			// IdCompany and Code are available for the purchasing record below.
			empresa.EmpresaBase = EmpresaBaseService.Update(empresa.EmpresaBase);
			empresa.IdCompany = empresa.EmpresaBase.IdCompany;
			// The purchasing company record is always saved with IdBranch 0, whatever the entity
			// held.
			empresa.IdBranch = 0;
			// Code is taken from the saved base company so both records carry the same code.
			empresa.Code = empresa.EmpresaBase.Code;
            
			//parametros de salida, entrada y entrada/salida se hereda de la transacción principal
			SPUpdate.Parameters.Add("@IdRemitentePortal", DbType.Int32).Value = empresa.IdRemitentePortal;
            SPUpdate.Parameters.Add("@IdRemitenteOrdenes", DbType.Int32).Value = empresa.IdRemitenteOrdenes;
			SPUpdate.Parameters.Add("@CorreoRecepcionCFD", DbType.String).Value = empresa.CorreoRecepcionCFD;
			SPUpdate.Parameters.Add("@ServidorPopCFD", DbType.String).Value = empresa.ServidorPopCFD;
			SPUpdate.Parameters.Add("@PuertoPopCFD", DbType.Int32).Value = empresa.PuertoPopCFD;
			SPUpdate.Parameters.Add("@PasswordPopCFD", DbType.String).Value = empresa.PasswordPopCFD;
			SPUpdate.Parameters.Add("@IdFormatoOrden", DbType.Int32).Value = empresa.IdFormatoOrden;
			SPUpdate.Parameters.Add("@IdFormatoPresupuesto", DbType.Int32).Value = empresa.IdFormatoPresupuesto;            
            SPUpdate.Parameters.Add("@IdEjercicioTipo", DbType.Int32).Value = empresa.IdEjercicioTipo;
            SPUpdate.Parameters.Add("@IdWorkflowStepRequisicionOrdenar", DbType.Int32).Value = empresa.IdWorkflowStepRequisicionOrdenar;
            SPUpdate.Parameters.Add("@IdWorkflowStepOrdenRecibir", DbType.Int32).Value = empresa.IdWorkflowStepOrdenRecibir;
			SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = empresa.IdCuenta;            
			// base.Update executes SPUpdate with every parameter added above. They must stay
			// before this call.
			return base.Update(empresa);
		}

		/// <summary>
		/// Validates the Company object
		/// </summary>
		/// <param name="empresa">Entity to be validated</param>
		protected override bool ValidateInfo(EmpresaInfo empresa)
		{
			// No checks beyond the base class are applied.
			return base.ValidateInfo(empresa);
		}
        
        /// <summary>
        /// Inicializar un nuevo objeto
        /// </summary>
        public override EmpresaInfo Create()
        {
            return new EmpresaInfo();
        }
    }
}
