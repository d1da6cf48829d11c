/*
 * Catalog service for unit-of-measure categories in the accounting database's
 * CategoriasUnidadesMedida table, whose only extra field is Nombre. GetDetail copies Nombre from
 * the row the base loaded into ItemInfo. Update adds it to SPUpdate before delegating to the base,
 * and validation adds nothing of its own.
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
	public class CategoriaUnidadesMedidaService : CatalogService<CategoriaUnidadesMedidaInfo>
	{
		public CategoriaUnidadesMedidaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base(AZUC.DBNames.Accounting, "CategoriasUnidadesMedida", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}
		public CategoriaUnidadesMedidaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
		public CategoriaUnidadesMedidaService(Guid sessionID) : this(sessionID, null) { }
		/// <summary>
		/// The internal parameterless form uses Guid.Empty as the session, with no connection or
		/// transaction.
		/// </summary>
		internal CategoriaUnidadesMedidaService() : this(Guid.Empty) { }
		public override void GetDetail(int idCategoriaUnidadesMedida, CategoriaUnidadesMedidaInfo categoriaUnidadesMedida, bool checkStatus)
		{

			base.GetDetail(idCategoriaUnidadesMedida, categoriaUnidadesMedida, checkStatus);
			categoriaUnidadesMedida.Nombre = ItemInfo["Nombre"].ToString();
		}

		public override CategoriaUnidadesMedidaInfo Update(CategoriaUnidadesMedidaInfo categoriaUnidadesMedida)
		{

			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = categoriaUnidadesMedida.Nombre;

			return base.Update(categoriaUnidadesMedida); ;
		}

		protected override bool ValidateInfo(CategoriaUnidadesMedidaInfo categoriaUnidadesMedida)
		{
			return base.ValidateInfo(categoriaUnidadesMedida);
		}

		public override CategoriaUnidadesMedidaInfo Create()
		{
			return new CategoriaUnidadesMedidaInfo();
		}
	}
}
