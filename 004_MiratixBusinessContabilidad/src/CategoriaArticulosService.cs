/*
 * Loads and saves article-category records in the "CategoriasArticulos" catalog of the
 * "Accounting" area, adding the Nombre column to the generic catalog behavior of CatalogService.
 * Each shorter constructor chains to the three-argument one, passing null for a missing connection
 * or transaction and Guid.Empty when no session is given.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Utils;
using Miratix.Kernel.General;
using Miratix.Kernel.Common;

namespace Miratix.Business.Contabilidad
{
	public class CategoriaArticulosService: CatalogService<CategoriaArticulosInfo>
	{
		
		#region Constructors
		#region SessionID&Connection&Transaction
		public CategoriaArticulosService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "CategoriasArticulos", sessionID)
		{
			this.Connection = connection;
			this.Transaction = transaction;
		}
		#endregion
		#region SessionID&Connection
		public CategoriaArticulosService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null)
		{ }
		#endregion
		#region SessionID
		public CategoriaArticulosService(Guid sessionID)
			: this(sessionID, null)
		{ }
		#endregion
		#region Internal
		internal CategoriaArticulosService()
			: this(Guid.Empty)
		{ }
		#endregion
		#endregion
		
		/// <summary>
		/// Runs the base detail load first, then copies Nombre from ItemInfo through ToString, so a
		/// DBNull column arrives as an empty string.
		/// </summary>
		public override void GetDetail(int idCategoriaArticulos, CategoriaArticulosInfo categoriaArticulos, bool checkStatus)
		{
			base.GetDetail(idCategoriaArticulos, categoriaArticulos, checkStatus);
			categoriaArticulos.Nombre = ItemInfo["Nombre"].ToString();
		}
		
		public override CategoriaArticulosInfo Update(CategoriaArticulosInfo categoriaArticulos)
		{
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = categoriaArticulos.Nombre;
			return base.Update(categoriaArticulos);
		}
		
		protected override bool ValidateInfo(CategoriaArticulosInfo categoriaArticulos)
		{
			return base.ValidateInfo(categoriaArticulos);
		}
		
		public override CategoriaArticulosInfo Create()
		{
			return new CategoriaArticulosInfo();
		}
	}
}
