/*
 * Catalog service for the "Accounting"/"Sucursales" table, layered over the security-module
 * SucursalService that owns the base branch data. Reads merge two sources: the accounting row,
 * when one exists, supplies the series and segment ids, and the security service fills
 * SucursalBase. Writes run in a fixed order: the security record is saved first, and its identity
 * and code are copied onto the accounting record before that row is saved. Every nested security
 * service is built on this service's SessionID, Connection and Transaction, so all the work shares
 * one connection and transaction.
 */
using System;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

using DbCommand = Miratix.Data.DbCommand;
using StoredProcedure = Miratix.Data.StoredProcedure;

namespace Miratix.Business.Contabilidad
{
    public class SucursalService : CatalogService<SucursalInfo>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SucursalService"/> class.
        /// </summary>
        /// <param name="sessionID">El ID de la sesion</param>
        /// <param name="connection">La conexion del servicio.</param>
        /// <param name="transaction">La transaccion actual de base de datos del servicio.</param>
        public SucursalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : 
                base("Accounting", "Sucursales", sessionID)
        {
            // The base constructor receives only the schema, table and session; the connection and
            // transaction are assigned afterwards, so every later call runs on whatever the caller
            // passed in, including null.
            Connection = connection;
            Transaction = transaction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SucursalService"/> class.
        /// </summary>
        /// <param name="sessionID">El ID de la sesion</param>
        /// <param name="connection">La conexion del servicio.</param>
        public SucursalService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SucursalService"/> class.
        /// </summary>
        /// <param name="sessionID">El ID de la sesion</param>
        public SucursalService(Guid sessionID) : this(sessionID, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SucursalService"/> class.
        /// </summary>
        internal SucursalService() : this(Guid.Empty)
        {
        }

        #endregion

        #region Methods
        public int CodeToId(string Codigo, int IdEmpresa)
        {
            // Public wrapper that forwards both arguments unchanged to the inherited CodeToID.
            return this.CodeToID(Codigo, IdEmpresa);
        }

        public override void GetDetail(int idSucursal, SucursalInfo sucursal, bool checkStatus)
        {
            
            // Two paths. When an accounting row exists, the base loads the common fields, the six
            // extra columns are read, and SucursalBase is loaded with checkStatus true. Otherwise
            // only the security branch is loaded, and the accounting-only ids keep their defaults
            // of 0.
            if (this.Exists(idSucursal))
            {
                base.GetDetail(idSucursal, sucursal, checkStatus);

                // ItemInfo is read only after base.GetDetail has run for this id. Each (int) cast
                // throws InvalidCastException if its column holds DBNull.
                sucursal.IdSerieIngreso = (int)ItemInfo["IdSerieIngreso"];
                sucursal.IdSerieCargo = (int)ItemInfo["IdSerieCargo"];
                sucursal.IdSerieCredito = (int)ItemInfo["IdSerieCredito"];
                sucursal.IdSeriePago = (int)ItemInfo["IdSeriePago"];
                sucursal.IdSerieNomina = (int)ItemInfo["IdSerieNomina"];
                sucursal.IdSegmentoNegocio = (int)ItemInfo["IdSegmentoNegocio"];

                Miratix.Kernel.Security.SucursalService service = new Kernel.Security.SucursalService(this.SessionID, this.Connection, this.Transaction);

                // The security lookup is keyed by sucursal.Identity, not by the idSucursal
                // argument.
                service.GetDetail(sucursal.Identity, sucursal.SucursalBase, true);
            }
            else
            {
                // Checamos si existe como sucursal de seguridad.
                Miratix.Kernel.Security.SucursalService service = new Kernel.Security.SucursalService(this.SessionID, this.Connection, this.Transaction);

                // checkStatus is false here, so the security branch is loaded without the status
                // check that the first path requests.
                service.GetDetail(idSucursal, sucursal.SucursalBase, false);

                // The Code is copied from the security branch so that a branch without an
                // accounting row still shows its code.
                sucursal.Code = sucursal.SucursalBase.Code;
            }
        }

        /// <summary>
        /// The order matters. The security record is updated first, and the object it returns
        /// replaces SucursalBase. IdCompany, IdBranch and Code are then copied from it, so the
        /// accounting row is saved with the security branch's company, identity and code.
        /// </summary>
        public override SucursalInfo Update(SucursalInfo sucursal)
        {
            Miratix.Kernel.Security.SucursalService serviceSucursal;
           

            serviceSucursal = new Kernel.Security.SucursalService(this.SessionID, this.Connection, this.Transaction);

            sucursal.SucursalBase = serviceSucursal.Update(sucursal.SucursalBase);

            sucursal.IdCompany = sucursal.SucursalBase.IdCompany;
            // IdBranch takes the security record's Identity, which is what ties the accounting row
            // to the base branch.
            sucursal.IdBranch = sucursal.SucursalBase.Identity;
            sucursal.Code = sucursal.SucursalBase.Code;

            // The six extra values are added to the inherited SPUpdate command before base.Update
            // is called.
            this.SPUpdate.Parameters.Add("@IdSerieIngreso", DbType.Int32).Value = sucursal.IdSerieIngreso;
            this.SPUpdate.Parameters.Add("@IdSerieCargo", DbType.Int32).Value = sucursal.IdSerieCargo;
            this.SPUpdate.Parameters.Add("@IdSerieCredito", DbType.Int32).Value = sucursal.IdSerieCredito;
            this.SPUpdate.Parameters.Add("@IdSeriePago", DbType.Int32).Value = sucursal.IdSeriePago;
            this.SPUpdate.Parameters.Add("@IdSerieNomina", DbType.Int32).Value = sucursal.IdSerieNomina;
            this.SPUpdate.Parameters.Add("@IdSegmentoNegocio", DbType.Int32).Value = sucursal.IdSegmentoNegocio;

            return base.Update(sucursal);
        }

        /// <summary>
        /// Adds no checks beyond the base validation.
        /// </summary>
        protected override bool ValidateInfo(SucursalInfo sucursal)
        {
            return base.ValidateInfo(sucursal);
        }

        public override SucursalInfo Create()
        {
            // The SucursalInfo constructor already creates an empty SucursalBase.
            return new SucursalInfo();
        }

        /// <summary>
        /// The base builds the accounting record from the whole JSON, and the same JSON is then
        /// parsed again to extract the nested "SucursalBase" object for the security service. If
        /// that key is missing, obj["SucursalBase"] is null and ToString throws
        /// NullReferenceException.
        /// </summary>
        public override SucursalInfo Create(string json)
        {
            Newtonsoft.Json.Linq.JObject obj;
            SucursalInfo sucursal;
            Miratix.Kernel.Security.SucursalService sucursalService;

            sucursal = base.Create(json);

            obj = Newtonsoft.Json.Linq.JObject.Parse(json);

            sucursalService = new Kernel.Security.SucursalService(this.SessionID, this.Connection, this.Transaction);

            // The branch built by the security service replaces the SucursalBase that the base
            // Create produced.
            sucursal.SucursalBase = sucursalService.Create(obj["SucursalBase"].ToString());

            return sucursal;
        }

        
        #endregion
    }
}
