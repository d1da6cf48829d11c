/*
 * Loads and saves brand records through CatalogService. GetDetail copies Nombre and IdCuenta from
 * ItemInfo after the base read. Update passes the same two fields to SPUpdate before the base
 * update. Create(json) fills the same two fields from a JSON object, on top of what base.Create
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Manejo de la entidad Marcas (Sales.Marcas)
    /// </summary>
    public class MarcasService : CatalogService<MarcasInfo>
    {
        #region Constructors
        public MarcasService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Sales", "Marcas", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public MarcasService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public MarcasService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal MarcasService()
            : this(Guid.Empty)
        {
        }
        #endregion

        public override void GetDetail(int itemID, MarcasInfo marca, bool checkStatus)
        {
            // The base call comes first. IdCuenta must be stored as a boxed int for the cast to
            // succeed.
            base.GetDetail(itemID, marca, checkStatus);
            marca.Nombre = ItemInfo["Nombre"].ToString();
            marca.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override MarcasInfo Update(MarcasInfo marca)
        {
            // Both parameters are added before base.Update runs.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = marca.Nombre;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = marca.IdCuenta;
            return base.Update(marca);
        }

        public override MarcasInfo Create()
        {
            return new MarcasInfo();
        }

        public override MarcasInfo Create(string json)
        {
            MarcasInfo info = base.Create(json);
            // The string is parsed again here, separately from base.Create.
            JObject jObject = JObject.Parse(json);
            // A missing key or a JSON null falls back through ??, so {"Nombre":"X"} yields Nombre
            // X and IdCuenta 0. A value of the wrong kind, such as text in IdCuenta, makes the
            // cast throw.
            info.Nombre = (string)jObject["Nombre"] ?? string.Empty;
            info.IdCuenta = (int?)jObject["IdCuenta"] ?? 0;
            return info;
        }
    }
}
