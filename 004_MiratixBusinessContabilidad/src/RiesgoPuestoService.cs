/*
 * Reads and saves job risk records, each with a name, description, fiscal code and account id, and
 * lists them for a combo box. GetDetail copies the columns from ItemInfo after the base load, and
 * Update adds them as SPUpdate parameters before the base save.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Data;

namespace Miratix.Business.Contabilidad
{
	public class RiesgoPuestoService : CatalogService<RiesgoPuestoInfo>
	{

        /// <summary>
        /// The list depends on both the branch passed in and the signed-in user, whose identity
        /// comes from the session. A BusinessException passes through unchanged, and other errors
        /// are wrapped.
        /// </summary>
        public DataTable GetRiesgoPuestoCBO(int idSucursal)
        {
            try
            {
                FunctionSQL sp = new FunctionSQL(base.ModuleName, "fxRiesgosPuestosCBO", base.Connection, base.Transaction);
                // Reading Session.User needs a session that resolves to a user.
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
                sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

                var da = sp.GetTable();

                return da;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los riesgos de puestos", ex);
            }
        }

        public RiesgoPuestoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "RiesgosPuestos", sessionID)
		{
			base.Connection = connection;
			base.Transaction = transaction;
		}

		public RiesgoPuestoService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null) { }

		public RiesgoPuestoService(Guid sessionID)
			: this(sessionID, null) { }

		internal RiesgoPuestoService()
			: this(Guid.Empty) { }

		public override void GetDetail(int idRiesgoPuesto, RiesgoPuestoInfo riesgoPuesto, bool checkStatus)
		{
			// Must come before the ItemInfo reads below.
			base.GetDetail(idRiesgoPuesto, riesgoPuesto, checkStatus);

			riesgoPuesto.Nombre = this.ItemInfo["Nombre"].ToString();
			riesgoPuesto.Descripcion = this.ItemInfo["Descripcion"].ToString();
			riesgoPuesto.CodigoFiscal = this.ItemInfo["CodigoFiscal"].ToString();
			// The cast throws if IdCuenta is DBNull.
			riesgoPuesto.IdCuenta = (int) this.ItemInfo["IdCuenta"];
		}

		public override RiesgoPuestoInfo Update(RiesgoPuestoInfo riesgoPuesto)
		{
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = riesgoPuesto.Nombre;
			this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = riesgoPuesto.Descripcion;
			this.SPUpdate.Parameters.Add("@CodigoFiscal", DbType.String).Value = riesgoPuesto.CodigoFiscal;
			this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = riesgoPuesto.IdCuenta;

			return base.Update(riesgoPuesto);
		}

		protected override bool ValidateInfo(RiesgoPuestoInfo riesgoPuesto)
		{
			return base.ValidateInfo(riesgoPuesto);
		}


		public override RiesgoPuestoInfo Create()
		{
			return new RiesgoPuestoInfo();
		}
	}
}
