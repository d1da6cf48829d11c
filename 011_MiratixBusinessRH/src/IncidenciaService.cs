using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
	/// <summary>
	/// Define un tipo de incidencia.
	/// </summary>
	/// <remarks>Esta clase proporciona elementos para acceder a datos de los tipos de incidencias registrados en el sistema.</remarks>
	/// <seealso cref="CatalogService{IncidenciaInfo}"/>
    public class IncidenciaService : CatalogService<IncidenciaInfo>
    {
        #region Constructors
		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="IncidenciaService"/> utilizando el identificador de sesión, conexión y transacción.
		/// </summary>
		/// <param name="sessionID">El identificador de la sesión del usuario.</param>
		/// <param name="connection">La conexión con la base de datos.</param>
		/// <param name="transaction">La transacción a la base de datos.</param>
		/// <exception cref="AzDbArgumentException">Uno de los argumentos esta en blanco o es inválido.</exception>
		public IncidenciaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("RH", "Incidencias", sessionID)
        {
            // Connection and transaction may be null; the caller must set them before any database
            // call.
            Connection = connection;
            Transaction = transaction;
        }

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="IncidenciaService"/> utilizando el identificador de sesión y conexión.
		/// </summary>
		/// <param name="sessionID">El identificador de la sesión del usuario.</param>
		/// <param name="connection">La conexión con la base de datos.</param>
		/// <exception cref="AzDbArgumentException">Uno de los argumentos esta en blanco o es inválido.</exception>
        public IncidenciaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { } 

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="IncidenciaService"/> utilizando el identificador de sesión.
		/// </summary>
		/// <param name="sessionID">El identificador de la sesión del usuario.</param>
		/// <exception cref="AzDbArgumentException">Uno de los argumentos esta en blanco o es inválido.</exception>
        public IncidenciaService(Guid sessionID)
            : this(sessionID, null) { } 

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="IncidenciaService"/>.
		/// </summary>
        internal IncidenciaService()
            : this(Guid.Empty) { } 
        #endregion
        #region Overriden Methods

		///<summary>
		///Obtiene un objeto <see cref="IncidenciaInfo"/> que contiene los datos de un tipo de incidencia específico existente en la base de datos.
		///</summary>
        ///<param name="idIncidencia">El identificador del elemento que se desea obtener.</param>
        ///<exception cref="AzDbSuperNotFoundException">El sistema no pudo encontrar el elemento.</exception>
        public override void GetDetail(int idIncidencia, IncidenciaInfo incidencia, bool checkStatus)
        {
            // The base class fills ItemInfo and the common fields, so the extra columns are read
            // after it returns.
            base.GetDetail(idIncidencia, incidencia, checkStatus);
            // A DBNull column becomes an empty string through ToString, so these text fields are
            // never null after loading.
            incidencia.Nombre = this.ItemInfo["Nombre"].ToString();
            incidencia.Estatus = this.ItemInfo["Estatus"].ToString();
            incidencia.Descripcion = this.ItemInfo["Descripcion"].ToString();
        }

        ///<summary>
        ///Actualiza la informacion de un tipo de incidencia a su repositorio.
        ///</summary>
        ///<seealso cref="CatalogService{IncidenciaInfo}.Update(IncidenciaInfo)"/>
        ///<param name="incidencia">El objeto <see cref="IncidenciaInfo"/> del cual se desea actualizar la información en el repositorio.</param>
        ///<exception cref="AzDbException">Ocurrió un error al intentar actualizar la información.</exception>
        public override IncidenciaInfo Update(IncidenciaInfo incidencia)
        {
            // These parameters must be added before base.Update runs the stored procedure.
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = incidencia.Nombre;
			this.SPUpdate.Parameters.Add("@Estatus", DbType.String).Value = incidencia.Estatus;
			this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = incidencia.Descripcion;

            return base.Update(incidencia);
        }

        ///<summary>
        ///Valida los datos del objeto <see cref="IncidenciaInfo"/> antes de efectuar operaciones de inserción o actualización.
        ///</summary>
        ///<seealso cref="CatalogService{IncidenciaInfo}.ValidateInfo(IncidenciaInfo)"/>
        ///<param name="incidencia">La incidencia a validar.</param>
        ///<exception cref="AzDbArgumentException"><paramref name="incidencia"/> es inválido.</exception>
        protected override bool ValidateInfo(IncidenciaInfo incidencia)
        {
            // Adds no checks beyond the base validation.
            return base.ValidateInfo(incidencia);
        }

		/// <summary>
		/// Crea una nueva instancia de la clase <see cref="IncidenciaInfo"/>.
		/// </summary>
		public override IncidenciaInfo Create()
        {
            return new IncidenciaInfo();
        }
        #endregion
    }
}
