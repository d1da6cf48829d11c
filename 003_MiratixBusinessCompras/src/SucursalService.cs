/*
 * Loads and saves purchasing branch records on the generic catalog base, which is bound to the
 * Purchasing schema and the Sucursales table. Each constructor funnels into the three-argument
 * one, so building the service with fewer arguments leaves the transaction null, the connection
 * null, or the session id empty. Loading a branch also fills its SucursalBase from the security
 * kernel's branch service on the same connection and transaction. A branch with no purchasing
 * record yet takes its Code from that kernel record.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Business.RH;


namespace Miratix.Business.Compras
{
	/// <summary>
	/// Business services used to manipulate the SucursalInfo Collection. Contains methods such as Add, Update, and GetList
	/// </summary>
	public class SucursalService : CatalogService<SucursalInfo>
	{
		#region Initialization
		public SucursalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Purchasing", "Sucursales", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}

		public SucursalService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null)
		{
		}

		public SucursalService(Guid sessionID)
			: this(sessionID, null)
		{
		}

		internal SucursalService()
			: this(Guid.Empty)
		{
		}

		#endregion

		#region Base methods

		/// <summary>
		/// Se sobreescribe el método GetDetail de la Clase Padre.
		/// </summary>
		/// <param name="idSucursal"></param>
		/// <param name="sucursal"></param>
		public override void GetDetail(int idSucursal, SucursalInfo sucursal, bool checkStatus)
		{
                // An id that already exists here loads the purchasing row through the base,
                // honoring checkStatus; any other id gets only kernel data.
                if (Exists(idSucursal)) //Caso EDITAR
                {
                    base.GetDetail(idSucursal, sucursal, checkStatus);
                // The name is fully qualified because, inside this namespace, the bare name
                // SucursalService means this class; the kernel read always passes false for
                // checkStatus.
                Miratix.Kernel.Security.SucursalService oSucursalService = new Miratix.Kernel.Security.SucursalService(this.SessionID, Connection, Transaction);
                oSucursalService.GetDetail(idSucursal, sucursal.SucursalBase, false);
                }
                else //Caso NUEVO
                {
                    Miratix.Kernel.Security.SucursalService oSucursalService = new Miratix.Kernel.Security.SucursalService(this.SessionID, Connection, Transaction);
                    oSucursalService.GetDetail(idSucursal, sucursal.SucursalBase, false);
                // Copies the kernel code so a new purchasing record starts with the same Code as
                // its base branch.
                sucursal.Code = sucursal.SucursalBase.Code;
                }
        }

		public override SucursalInfo Update(SucursalInfo sucursal)
		{
			return base.Update(sucursal);
		}

        protected override bool ValidateInfo(SucursalInfo sucursal)
        {
            return base.ValidateInfo(sucursal);
        }

        public override SucursalInfo Create()
        {
            return new SucursalInfo();
        }
        #endregion
    }


}
