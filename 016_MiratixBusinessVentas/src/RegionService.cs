/*
 * Reads and writes region records in the Sales catalog "Regiones". The list comes from the
 * fxRegionesCBO SQL function for one company. GetDetail copies Nombre and IdCuenta from the row
 * the base class loads, and Update adds both as parameters before the base class saves. Every
 * constructor chains down to the one that stores the connection and transaction, so shorter forms
 * leave these null.
 */
using System;
using Miratix.Data;
using System.Data;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;

namespace Miratix.Business.Ventas { 
    public class RegionService : CatalogService<RegionInfo> 
    { 
        public DataTable LoadList(int idEmpresa)
        {
            try
            {
                FunctionSQL fun = new FunctionSQL("Sales", "fxRegionesCBO", this.Connection, this.Transaction);
                fun.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
                DataTable table = fun.GetTable();
                return table;
            }
            catch(Exception ex)
            {
                // Any failure is rethrown under a Spanish message, with the original exception
                // kept as the inner one.
                throw new BusinessException("Error al cargar la lista de regiones.", ex);
            }
        }

        public RegionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : 
            base("Sales", "Regiones", sessionID) 
        { 
            this.Connection = connection; 
            this.Transaction = transaction; 
        } 
        
        public RegionService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) 
        { 
        } 
        
        public RegionService(Guid sessionID) : this(sessionID, null) 
        { 
        } 
        
        internal RegionService() : this(Guid.Empty) 
        { 
        }

        public override void GetDetail(int idRegion, RegionInfo region, bool checkStatus)
        {
            base.GetDetail(idRegion, region, checkStatus);
            region.Nombre = ItemInfo["Nombre"].ToString();
            // Unboxing cast: it throws if the column holds DBNull or anything other than a boxed
            // int.
            region.IdCuenta = (int)ItemInfo["IdCuenta"];
        }

        public override RegionInfo Update(RegionInfo region) 
        {
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = region.Nombre;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = region.IdCuenta;
            return base.Update(region); 
        }
        
        protected override bool ValidateInfo(RegionInfo region)
        { 
            return base.ValidateInfo(region); 
        }

        public override RegionInfo Create()
        {
            return new RegionInfo();
        }
    } 
}
