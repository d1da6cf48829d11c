/*
 * Reads and saves the records of the PAC catalog: a name, a class and assembly name, user
 * credentials, an account id and a set of service URLs. GetDetail copies these columns out of
 * ItemInfo after the base load. Update adds the same values as parameters before the base save.
 * ValidateInfo rejects records without a name, class or assembly. LoadList returns the raw rows of
 * a list function.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Data;

namespace Miratix.Business.Contabilidad
{
	public class PACService : CatalogService<PACInfo>
	{

        /// <summary>
        /// Returns the DataTable unchanged; any error is wrapped in a BusinessException.
        /// </summary>
        public DataTable LoadList()
        {
            try
            {
                FunctionSQL sp = new FunctionSQL(base.ModuleName, "fxPACsCBO", base.Connection, base.Transaction);
                DataTable dt = sp.GetTable();

                return dt;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de PACs.", ex);
            }
        }

        public PACService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "PACs", sessionID)
		{
			base.Connection = connection;
			base.Transaction = transaction;
		}

		public PACService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null) { }

		public PACService(Guid sessionID)
			: this(sessionID, null) { }

		internal PACService()
			: this(Guid.Empty) { }

		public override void GetDetail(int idPAC, PACInfo pac, bool checkStatus)
		{
			// Must run first, since the column reads below depend on ItemInfo.
			base.GetDetail(idPAC, pac, checkStatus);

			// String columns go through ToString, so a DBNull value becomes an empty string; the
			// IdCuenta cast throws on DBNull instead.
			pac.Nombre = this.ItemInfo["Nombre"].ToString();
			pac.Clase = this.ItemInfo["Clase"].ToString();
			pac.Ensamblado = this.ItemInfo["Ensamblado"].ToString();
			pac.Usuario = this.ItemInfo["Usuario"].ToString();
			pac.Password = this.ItemInfo["Password"].ToString();
			pac.IdCuenta = (int) this.ItemInfo["IdCuenta"];
            pac.UrlLogin = this.ItemInfo["UrlLogin"].ToString();
            pac.UrlTimbrado = this.ItemInfo["UrlTimbrado"].ToString();
            pac.UrlCancelacion = this.ItemInfo["UrlCancelacion"].ToString();
            pac.UrlConsultaRfc = this.ItemInfo["UrlConsultaRfc"].ToString();
            pac.UrlPeticionPendiente = this.ItemInfo["UrlPeticionPendiente"].ToString();
            pac.UrlAceptacionRechazo = this.ItemInfo["UrlAceptacionRechazo"].ToString();
            pac.UrlConsultaRelacionado = this.ItemInfo["UrlConsultaRelacionado"].ToString();
        }

		public override PACInfo Update(PACInfo pac)
		{
			// All thirteen values are added before base.Update, which receives them through
			// SPUpdate.
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = pac.Nombre;
			this.SPUpdate.Parameters.Add("@Clase", DbType.String).Value = pac.Clase;
			this.SPUpdate.Parameters.Add("@Ensamblado", DbType.String).Value = pac.Ensamblado;
			this.SPUpdate.Parameters.Add("@Usuario", DbType.String).Value = pac.Usuario;
			this.SPUpdate.Parameters.Add("@Password", DbType.String).Value = pac.Password;
            this.SPUpdate.Parameters.Add("@UrlLogin", DbType.String).Value = pac.UrlLogin;
            this.SPUpdate.Parameters.Add("@UrlTimbrado", DbType.String).Value = pac.UrlTimbrado;
            this.SPUpdate.Parameters.Add("@UrlCancelacion", DbType.String).Value = pac.UrlCancelacion;
            this.SPUpdate.Parameters.Add("@UrlConsultaRfc", DbType.String).Value = pac.UrlConsultaRfc;
            this.SPUpdate.Parameters.Add("@UrlPeticionPendiente", DbType.String).Value = pac.UrlPeticionPendiente;
            this.SPUpdate.Parameters.Add("@UrlAceptacionRechazo", DbType.String).Value = pac.UrlAceptacionRechazo;
            this.SPUpdate.Parameters.Add("@UrlConsultaRelacionado", DbType.String).Value = pac.UrlConsultaRelacionado;
			this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = pac.IdCuenta;

			return base.Update(pac);
		}

		/// <summary>
		/// Checks run in order and the first empty field throws, so a record missing both name and
		/// class reports only the name. Clase and Ensamblado are trimmed before comparing, so a
		/// value of only spaces counts as empty; Nombre is compared as it stands.
		/// </summary>
		protected override bool ValidateInfo(PACInfo pAC)
		{
			if (pAC.Nombre == string.Empty) throw new BusinessException("El nombre es un campo requerido.");
			if (pAC.Clase.Trim() == string.Empty) throw new BusinessException("La clase es un campo requerido.");
			if (pAC.Ensamblado.Trim() == string.Empty) throw new BusinessException("El ensamblado es un campo requerido.");
			
			return base.ValidateInfo(pAC);
		}


		public override PACInfo Create()
		{
			return new PACInfo();
		}
	}
}
