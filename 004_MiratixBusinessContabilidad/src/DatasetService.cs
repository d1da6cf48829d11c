/*
 * Catalog service for the accounting database's Datasets table, where each row holds a name, a
 * schema ID, an assembly ID and a class name. GetDetail reads these four fields from the row the
 * base loaded into ItemInfo, and Update adds the same four to SPUpdate before delegating.
 * Validation and Create add nothing beyond the base and a new empty DatasetInfo.
 */
using System;
using System.Data;

using Miratix.Kernel.Business;

using AZU = Miratix.Utils;
using AZUC = Miratix.Utils.Constants;
using AZKBA = Miratix.Kernel.Business;
using AZD = Miratix.Data;
using Newtonsoft.Json.Linq;
using System.Xml.Schema;

namespace Miratix.Business.Contabilidad
{
	public class DatasetService : CatalogService<DatasetInfo>
	{
		public DatasetService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base(AZUC.DBNames.Accounting, "Datasets", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}
		public DatasetService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
		public DatasetService(Guid sessionID) : this(sessionID, null) { }
		internal DatasetService() : this(Guid.Empty) { }
		/// <summary>
		/// IdEsquema and IdEnsamblado are cast directly, so those columns must be non-null
		/// integers.
		/// </summary>
		public override void GetDetail(int idDataset, DatasetInfo dataset, bool checkStatus)
		{
			base.GetDetail(idDataset, dataset, checkStatus);
			dataset.Nombre = ItemInfo["Nombre"].ToString();
			dataset.IdEsquema = (int)ItemInfo["IdEsquema"];
			dataset.IdEnsamblado = (int)ItemInfo["IdEnsamblado"];
			dataset.Clase = ItemInfo["Clase"].ToString();
		}

		public override DatasetInfo Update(DatasetInfo dataset)
		{

			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = dataset.Nombre;
			SPUpdate.Parameters.Add("@IdEsquema", DbType.Int32).Value = dataset.IdEsquema;
			SPUpdate.Parameters.Add("@IdEnsamblado", DbType.Int32).Value = dataset.IdEnsamblado;
			SPUpdate.Parameters.Add("@Clase", DbType.String).Value = dataset.Clase;

			return base.Update(dataset); ;
		}

		protected override bool ValidateInfo(DatasetInfo dataset)
		{
			return base.ValidateInfo(dataset);
		}

		public override DatasetInfo Create()
		{
			return new DatasetInfo();
		}
	}
}
