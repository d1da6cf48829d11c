using System;
using System.Data;

using FI = Miratix.Kernel.Business.CatalogInfo;
using Miratix.Data;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Responsabilidades del servicio de tipo depositos
    /// </summary>
    public class DepositoTipoService : Miratix.Kernel.Business.CatalogService<DepositoTipoInfo>
    {
        /// <summary>
        /// Cargar la lista de depositos
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            DataTable dtDepositos = new DataTable();

            // The list is filtered by the session user and the given branch, and it runs on the
            // connection without any transaction.
            try
            {
                //Cargar el catalogo de tipos de deposito
                FunctionSQL sCajas = new FunctionSQL(_CatalogSchema, "fxDepositosTiposCBO", Connection);

                //Parametros de entrada de la consulta
                sCajas.Parameters.Add("@IdUsuario", System.Data.DbType.Int32).Value = this.Session.User.Identity;
                // The user comes from the service session, so this needs a session with a user.
                // Only the branch is chosen by the caller.
                sCajas.Parameters.Add("@IdSucursal", System.Data.DbType.Int32).Value = idSucursal;
              
                //Ejecuta la consulta
                dtDepositos = sCajas.GetTable();

            }
            catch (Exception ex)
            {
                throw new Kernel.Business.BusinessException("Error al cargar la lista de tipos de deposito", ex);
            }

            return dtDepositos;
        }

        #region Constructores
        /// <summary>
        /// 	Inicializa una instancia de <see cref="DepositoTipoService"/>
        /// </summary>
        /// <param name="connection">coneccion de base de datos</param>
        /// <param name="transaction">transaccion </param>
        /// <param name="sessionID">indentificador de la session en el server</param>
        public DepositoTipoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Credit", "DepositosTipos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        ///  Inicializa una instancia de <see cref="DepositoTipoService"/>
        /// </summary>
        /// <param name="connection">coneccion de base de datos</param>
        /// <param name="sessionID">indentificador de la session en la base de datos</param>
        public DepositoTipoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {

        }

        /// <summary>
        /// Inicializa una nueva instancia de <see cref="DepositoTipoService"/>
        /// </summary>
        /// <param name="sessionID">indetificador de la session en el server</param>
        public DepositoTipoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de <see cref="DepositoTipoService"/>
        /// </summary>
        internal DepositoTipoService()
            : this(Guid.Empty)
        {
        }

        #endregion

        /// <summary>
        /// Obtiene la información de un objeto.
        /// </summary>
        /// <param name="idDepositoTipo">identificador del objeto</param>
        /// <param name="depositoTipo">Agente para guardar el resultado</param>
        /// <param name="checkStatus">Comprueba los datos</param>
        public override void GetDetail(int idDepositoTipo, DepositoTipoInfo depositoTipo, bool checkStatus)
        {
            // base.GetDetail fills ItemInfo. IdCuenta must be a non-null int column, or the cast
            // throws InvalidCastException.
            base.GetDetail(idDepositoTipo, depositoTipo, checkStatus);

            // Informacion del tipo de deposito
            depositoTipo.Nombre = ItemInfo["Nombre"].ToString();
            depositoTipo.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        /// <summary>
        /// Guarda la informacion del objeto en la base de datos.
        /// </summary>
        /// <param name="depositoTipo">Objeto del tipo DepositoTipoInfo</param>
        /// <returns></returns>
        public override DepositoTipoInfo Update(DepositoTipoInfo depositoTipo)
        {
            //Parametros de actualizacion
            SPUpdate.Parameters.Add("@Nombre", System.Data.DbType.String).Value = depositoTipo.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", System.Data.DbType.Int32).Value = depositoTipo.IdCuenta;

            return base.Update(depositoTipo);
        }

        /// <summary>
        /// Valida la informacion antes de guardarse.
        /// </summary>
        /// <param name="depositoTipo">objeto DepositoTipoInfo</param>
        /// <returns></returns>
        protected override bool ValidateInfo(DepositoTipoInfo depositoTipo)
        {
            // Only an exactly empty name is rejected here. A null or whitespace-only name passes
            // this check and reaches the base validation.
            if (depositoTipo.Nombre == string.Empty)
            {
                throw new Kernel.Business.BusinessException("No se ha asigando un nombre para el tipo de deposito");
            }

            // Type-specific checks run before the base ones, so an empty name is reported first.
            return base.ValidateInfo(depositoTipo);
        }

        public override DepositoTipoInfo Create()
        {
            return new DepositoTipoInfo();
        }

    }
}
