/*
 * Reads and writes profit-center records in the "CentrosBeneficios" catalog of the "Accounting"
 * area, mapping Nombre, Abreviatura, Tipo and SerieBanxico between the database row and
 * CentroBeneficioInfo. GetDetail and Update mirror each other column for column, so a new field
 * must be added to both, and as a parameter of SPUpdate. Constructors chain down to the
 * three-argument form, filling missing arguments with null or Guid.Empty.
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
	public class CentroBeneficioService: CatalogService<CentroBeneficioInfo>
	{
		
		#region Constructors
		#region SessionID&Connection&Transaction
		public CentroBeneficioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "CentrosBeneficios", sessionID)
		{
			this.Connection = connection;
			this.Transaction = transaction;
		}
		#endregion
		#region SessionID&Connection
		public CentroBeneficioService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null)
		{ }
		#endregion
		#region SessionID
		public CentroBeneficioService(Guid sessionID)
			: this(sessionID, null)
		{ }
		#endregion
		#region Internal
		internal CentroBeneficioService()
			: this(Guid.Empty)
		{ }
		#endregion
		#endregion
		
		/// <summary>
		/// After the base load, copies the four text columns from ItemInfo with ToString, so a
		/// DBNull value arrives as an empty string.
		/// </summary>
		public override void GetDetail(int idCentroBeneficio, CentroBeneficioInfo centroBeneficio, bool checkStatus)
		{
			base.GetDetail(idCentroBeneficio, centroBeneficio, checkStatus);
			centroBeneficio.Nombre = ItemInfo["Nombre"].ToString();
			centroBeneficio.Abreviatura = ItemInfo["Abreviatura"].ToString();
			centroBeneficio.Tipo = ItemInfo["Tipo"].ToString();
			centroBeneficio.SerieBanxico = ItemInfo["SerieBanxico"].ToString();
		}
		
		/// <summary>
		/// Binds each text field as a DbType.String parameter of SPUpdate, then lets base.Update
		/// perform the save and return the resulting item.
		/// </summary>
		public override CentroBeneficioInfo Update(CentroBeneficioInfo centroBeneficio)
		{
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = centroBeneficio.Nombre;
			SPUpdate.Parameters.Add("@Abreviatura", DbType.String).Value = centroBeneficio.Abreviatura;
			SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = centroBeneficio.Tipo;
			SPUpdate.Parameters.Add("@SerieBanxico", DbType.String).Value = centroBeneficio.SerieBanxico;
			return base.Update(centroBeneficio);
		}
		
		protected override bool ValidateInfo(CentroBeneficioInfo centroBeneficio)
		{
			return base.ValidateInfo(centroBeneficio);
		}
		
		public override CentroBeneficioInfo Create()
		{
			return new CentroBeneficioInfo();
		}
	}
}
