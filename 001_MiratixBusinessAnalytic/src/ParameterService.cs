/*
 * Loads and saves parameter records through the CatalogService base, mapping six columns in both
 * directions. On a detail load it also resolves the linked parameter type through a second service
 * that shares this one's session, connection and transaction. Every constructor chains to the
 * three-argument form.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Miratix.Business.Analytic
{
	public class ParameterService : CatalogService<ParameterInfo>
	{
		public ParameterService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Analytic", "Parameters", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}
		
		public ParameterService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
		{
		}
		
		public ParameterService(Guid sessionID) : this(sessionID, null)
		{			
		}
		
		internal ParameterService() : this(Guid.Empty)
		{
		}
		
		public override void GetDetail(int idParameter, ParameterInfo parameter, bool checkStatus)
		{
		    base.GetDetail(idParameter, parameter, checkStatus);

            parameter.Nombre = ItemInfo["Nombre"].ToString();
			parameter.Label = ItemInfo["Label"].ToString();
			parameter.Tag = ItemInfo["Tag"].ToString();
			parameter.DefaultValue = ItemInfo["DefaultValue"].ToString();
			parameter.IdParameterType = (int)ItemInfo["IdParameterType"];
			// Both id casts unbox directly, so a DBNull value in either column throws
			// InvalidCastException.
			parameter.IdQuery = (int)ItemInfo["IdQuery"];

            // Only a positive type id triggers the lookup: 3 loads that type, while 0 leaves
            // ParameterType as it was on the object passed in.
            if (parameter.IdParameterType > 0)
            {
                ParameterTypeService srv = new ParameterTypeService(SessionID, Connection, Transaction);
                // Sharing Connection and Transaction keeps the type read inside the same
                // transaction as this detail load.
                parameter.ParameterType = srv.GetDetailFromCache(parameter.IdParameterType);
            }
        }
		
		public override ParameterInfo Update(ParameterInfo parameter)
		{
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = parameter.Nombre;
			SPUpdate.Parameters.Add("@Label", DbType.String).Value = parameter.Label;
			SPUpdate.Parameters.Add("@Tag", DbType.String).Value = parameter.Tag;
			SPUpdate.Parameters.Add("@DefaultValue", DbType.String).Value = parameter.DefaultValue;
			SPUpdate.Parameters.Add("@IdParameterType", DbType.Int32).Value = parameter.IdParameterType;
			// All six values go onto SPUpdate before the call is handed off to base.Update.
			SPUpdate.Parameters.Add("@IdQuery", DbType.Int32).Value = parameter.IdQuery;
			
			return base.Update(parameter);
		}
		
		protected override bool ValidateInfo(ParameterInfo parameter) 
		{
		  return base.ValidateInfo(parameter); 
		}

		public override ParameterInfo Create()
		{
			return new ParameterInfo();
		}
	}
}
