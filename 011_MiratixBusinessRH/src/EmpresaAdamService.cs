/*
 * Reads and writes EmpresaAdam catalog records under RH/EmpresasAdam, using a connection and
 * optional transaction supplied by the caller. It extends the generic catalog service by mapping
 * Nombre, CadenaConexion and Banco to and from the loaded row and the update command. It also adds
 * two lookups through SQL functions.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Data;

namespace Miratix.Business.RH
{
    public class EmpresaAdamService : CatalogService<EmpresaAdamInfo>
    {      
        /// <summary>
        /// Runs fxEmpresasAdamCBO with the session user's id and the branch. Any failure is
        /// rethrown as a BusinessException carrying the original as its inner exception.
        /// </summary>
        public DataTable LoadEmpresasCbo(Int32 idSucursal)
        {
            DataTable result = new DataTable();
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxEmpresasAdamCBO", this.Connection, this.Transaction);
                function.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                result = function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar las empresas", ex);
            }

            return result;
        }

        /// <summary>
        /// Resolves the EmpresaAdam id linked to a company, then loads its full detail with status
        /// checking. The scalar must come back as a boxed Int32, and an id of zero or less raises
        /// BusinessException.
        /// </summary>
        public EmpresaAdamInfo LoadEmpresaByCompania(Int32 idCompania)
        {
            FunctionSQL funcion = new FunctionSQL("RH", "fxEmpresaAdamByCompania", this.Connection, this.Transaction);
            funcion.Parameters.Add("@IdCompania", DbType.Int32).Value = idCompania;

            Int32 idEmpresaAdam = (Int32)funcion.GetScalar();

            if (idEmpresaAdam > 0)
            {
                EmpresaAdamInfo result = this.Create();

                this.GetDetail(idEmpresaAdam, result, true);

                return result;
            }
            else
                throw new BusinessException("Empresa adam no encontrada");
        }

        #region Constructors
        public EmpresaAdamService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("RH", "EmpresasAdam", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// The shorter constructors chain down, first with a null transaction and then with a null
        /// connection. The internal parameterless one uses Guid.Empty and serves the facade's base
        /// constructor.
        /// </summary>
        public EmpresaAdamService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public EmpresaAdamService(Guid sessionID) : this(sessionID, null) { }

        internal EmpresaAdamService() : this(Guid.Empty) { }
        #endregion

        #region Protected methods
        /// <summary>
        /// The base call fills ItemInfo with the row, and it must run before the three extra
        /// columns are read from it. Banco must be stored as an int for the cast to succeed.
        /// </summary>
        public override void GetDetail(int idEmpresaAdam, EmpresaAdamInfo empresaAdam, bool checkStatus)
        {
            base.GetDetail(idEmpresaAdam, empresaAdam, checkStatus);

            empresaAdam.Nombre = this.ItemInfo["Nombre"].ToString();
            empresaAdam.CadenaConexion = this.ItemInfo["CadenaConexion"].ToString();
            empresaAdam.Banco = ((Int32)this.ItemInfo["Banco"]);
        }

        public override EmpresaAdamInfo Update(EmpresaAdamInfo empresaAdam)
        {
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = empresaAdam.Nombre;
            this.SPUpdate.Parameters.Add("@CadenaConexion", DbType.String).Value = empresaAdam.CadenaConexion;
            this.SPUpdate.Parameters.Add("@Banco", DbType.Int32).Value = empresaAdam.Banco;

            return base.Update(empresaAdam);
        }

        protected override Boolean ValidateInfo(EmpresaAdamInfo empresaAdam)
        {
            return base.ValidateInfo(empresaAdam);
        }

        public override EmpresaAdamInfo Create()
        {
            return new EmpresaAdamInfo();
        }
        #endregion
    }
}
