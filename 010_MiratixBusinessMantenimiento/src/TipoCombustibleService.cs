/*
 * Reads and writes one catalog table through the CatalogService base, which receives the schema
 * "Maintenance" and the table "TiposCombustible". LoadList returns the combo items from a database
 * function. GetDetail copies columns of the loaded ItemInfo into the info object, and Update adds
 * the record's own fields to SPUpdate before handing off to the base. The caller supplies the
 * connection, and optionally a transaction, through the constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;

using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;


namespace Miratix.Business.Mantenimiento
{
    public class TipoCombustibleService : CatalogService<TipoCombustibleInfo>
    {
        public List<TipoCombustibleItem> LoadList()
        {
            List<TipoCombustibleItem> list = new List<TipoCombustibleItem>();
            try
            {
                DataTable dataTable = new DataTable();
                // Runs on Connection alone, without Transaction. Any failure here or in the row
                // mapping is rethrown as a BusinessException that wraps the cause.
                FunctionSQL fn = new FunctionSQL("Maintenance", "fxTiposCombustibleCBO", this.Connection);
                fn.Fill(dataTable);

                list = dataTable.ToList<TipoCombustibleItem>();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los Tipos de Combustible.", ex);
            }
            return list;
        }

        public TipoCombustibleService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "TiposCombustible", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public TipoCombustibleService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }
        public TipoCombustibleService(Guid sessionID)
            : this(sessionID, null)
        {

        }

        /// <summary>
        /// Builds a service with Guid.Empty and no connection; TipoCombustibleFacade's constructor
        /// passes one like this to its base.
        /// </summary>
        internal TipoCombustibleService() : this(Guid.Empty)
        { }

        public override void GetDetail(int idTipoCombustible, TipoCombustibleInfo tipoCombustible, bool checkStatus)
        {
            base.GetDetail(idTipoCombustible, tipoCombustible, checkStatus);

            tipoCombustible.Nombre = ItemInfo["Nombre"].ToString();
            // Unboxing to int throws if the column holds DBNull or a non-int value.
            tipoCombustible.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override TipoCombustibleInfo Update(TipoCombustibleInfo tipoCombustible)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = tipoCombustible.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = tipoCombustible.IdCuenta;

            return base.Update(tipoCombustible);
        }

        protected override bool ValidateInfo(TipoCombustibleInfo tipoCombustible)
        {
            return base.ValidateInfo(tipoCombustible);
        }

        public override TipoCombustibleInfo Create()
        {
            return new TipoCombustibleInfo();
        }
    }
}
