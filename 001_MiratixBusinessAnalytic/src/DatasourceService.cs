/*
 * Reads and writes data source records through the CatalogService base, adding the name,
 * connection string and type id columns to its detail load and update. LoadList returns a table
 * for one @IdSucursal value from a database function. Every constructor chains down to the
 * three-argument one, so all instances share the same base setup.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Miratix.Business.Analytic
{
    public class DatasourceService : CatalogService<DatasourceInfo>
    {
        public DataTable LoadList(int idSucursal)
        {
            //Cargar los Datasources
            try
            {
                // The function runs on this service's own Connection and Transaction, so a list
                // load can share an open transaction with other calls.
                FunctionSQL function = new FunctionSQL("Analytic", "fxDatasourcesCBO", Connection, Transaction);

                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;

                return function.GetTable();
            }
            catch (Exception ex)
            {
                // Any failure, including one during parameter setup, is rethrown as
                // BusinessException with the original kept as the inner exception.
                throw new BusinessException("Error al cargar los DataSourceType.", ex);
            }
        }

		public DatasourceService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Analytic", "Datasources", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}
		
		public DatasourceService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
		{
		}
		
		public DatasourceService(Guid sessionID) : this(sessionID, null)
		{			
		}
		
		/// <summary>
		/// The parameterless form ends with a Guid.Empty session, a null connection and a null
		/// transaction.
		/// </summary>
		internal DatasourceService() : this(Guid.Empty)
		{
		}
		
		public override void GetDetail(int idDatasource, DatasourceInfo datasource, bool checkStatus)
		{
		    base.GetDetail(idDatasource, datasource, checkStatus);

            datasource.Nombre = ItemInfo["Nombre"].ToString();
			datasource.CadenaConexion = ItemInfo["CadenaConexion"].ToString();
			// The cast unboxes directly, so a DBNull or non-Int32 column value throws
			// InvalidCastException.
			datasource.IdDatasourceType = (int)ItemInfo["IdDatasourceType"];
		}
		
		public override DatasourceInfo Update(DatasourceInfo datasource)
		{
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = datasource.Nombre;
			SPUpdate.Parameters.Add("@CadenaConexion", DbType.String).Value = datasource.CadenaConexion;
			SPUpdate.Parameters.Add("@IdDatasourceType", DbType.Int32).Value = datasource.IdDatasourceType;
			
			return base.Update(datasource);
		}
		
		protected override bool ValidateInfo(DatasourceInfo datasource) 
		{
		  return base.ValidateInfo(datasource); 
		}

		public override DatasourceInfo Create()
		{
			return new DatasourceInfo();
		}
	}
}
