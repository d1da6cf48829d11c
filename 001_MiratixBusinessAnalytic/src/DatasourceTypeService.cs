/*
 * Follows the same catalog pattern as the data source service, but for data source type records,
 * which carry only a name beyond what the base handles. LoadList calls a database function with an
 * @IdSucursal value and returns its table, wrapping failures in BusinessException.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Miratix.Business.Analytic
{
    public class DatasourceTypeService : CatalogService<DatasourceTypeInfo>
    {
        public DataTable LoadList(int idSucursal)
        {
            //Cargar los DataSourceType
            try
            {
                FunctionSQL function = new FunctionSQL("Analytic", "fxDatasourcesTypesCBO", Connection, Transaction);

                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los DataSourceType.", ex);
            }
        }

		/// <summary>
		/// Connection and transaction are assigned after the base constructor runs, so they are
		/// still unset while the base constructor executes.
		/// </summary>
		public DatasourceTypeService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Analytic", "DatasourcesTypes", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}
		
		public DatasourceTypeService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
		{
		}
		
		public DatasourceTypeService(Guid sessionID) : this(sessionID, null)
		{			
		}
		
		internal DatasourceTypeService() : this(Guid.Empty)
		{
		}
		
		public override void GetDetail(int idDatasourceType, DatasourceTypeInfo datasourceType, bool checkStatus)
		{
		    // The base detail load runs first, and the name below is read from ItemInfo only after
		    // it returns.
		    base.GetDetail(idDatasourceType, datasourceType, checkStatus);

            datasourceType.Nombre = ItemInfo["Nombre"].ToString();
		}
		
		public override DatasourceTypeInfo Update(DatasourceTypeInfo datasourceType)
		{
			// @Nombre is added to SPUpdate before base.Update is called, and the object returned
			// is whatever the base returns.
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = datasourceType.Nombre;
			
			return base.Update(datasourceType);
		}
		
		protected override bool ValidateInfo(DatasourceTypeInfo datasourceType) 
		{
		  return base.ValidateInfo(datasourceType); 
		}

		public override DatasourceTypeInfo Create()
		{
			return new DatasourceTypeInfo();
		}
	}
}
