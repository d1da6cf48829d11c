/*
 * Catalog service for bank accounts in the accounting database's CuentasBancarias table, with
 * per-account user access management. GetDetail and Update map the same eight fields between
 * ItemInfo and SPUpdate. The other methods call database functions and procedures directly: the
 * account list is filtered by the session's current user, and access rows are read, added or
 * removed per account and user pair.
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
	public class CuentaBancariaService : CatalogService<CuentaBancariaInfo>
	{
		/// <summary>
		/// Passes the session user's identity along with the branch ID, so two users asking for the
		/// same branch can get different accounts. The function is built with Connection only,
		/// without Transaction.
		/// </summary>
		public DataTable LoadListByUser(int idSucursal)
		{
			DataTable table = new DataTable();

			try
			{
				AZD.FunctionSQL function = new AZD.FunctionSQL(AZUC.DBNames.Accounting, "fxCuentasBancariasByUser", Connection);
				function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
				function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
				table = function.GetTable();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la lista de cuentas bancarias.", ex);
			}
			return table;
		}

		/// <summary>
		/// Failures here are wrapped in a plain Exception, not a BusinessException, so callers that
		/// catch only BusinessException will not catch them.
		/// </summary>
		public DataTable LoadAccesos(int idCuentaBancaria)
		{
			DataTable table = new DataTable();

			try
			{
				AZD.FunctionSQL function = new AZD.FunctionSQL(AZUC.DBNames.Accounting, "fxCuentasBancariasMembers", Connection);
				function.Parameters.Add("@IdCuentaBancaria", DbType.Int32).Value = idCuentaBancaria;
				table = function.GetTable();
			}
			catch (Exception ex)
			{
				throw new Exception("Error al consultar el acceso de usuarios a la caja ", ex);
			}
			return table;
		}

		/// <summary>
		/// Runs CuentasBancariasAccesosINS on the service's connection and transaction; errors are
		/// rethrown as a plain Exception.
		/// </summary>
		public void InsertarAcceso(int idCuentaBancaria, int idUsuario)
		{
			try
			{
				var sp = new AZD.StoredProcedure(AZUC.DBNames.Accounting, "CuentasBancariasAccesosINS", Connection, Transaction);
				sp.Parameters.Add("@IdCuentaBancaria", DbType.Int32).Value = idCuentaBancaria;
				sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
				sp.Execute();
			}
			catch (Exception ex)
			{
				throw new Exception("Error al insertar el acceso ", ex);
			}
			finally { }
		}

		/// <summary>
		/// Mirror of InsertarAcceso, using CuentasBancariasAccesosDEL.
		/// </summary>
		public void RemoverAcceso(int idCuentaBancaria, int idUsuario)
		{
			try
			{
				var sp = new AZD.StoredProcedure(AZUC.DBNames.Accounting, "CuentasBancariasAccesosDEL", Connection, Transaction);
				sp.Parameters.Add("@IdCuentaBancaria", DbType.Int32).Value = idCuentaBancaria;
				sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
				sp.Execute();
			}
			catch (Exception ex)
			{
				throw new Exception("Error al eliminar el acceso ", ex);
			}
			finally { }
		}

		public CuentaBancariaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base(AZUC.DBNames.Accounting, "CuentasBancarias", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}
		public CuentaBancariaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
		public CuentaBancariaService(Guid sessionID) : this(sessionID, null) { }
		internal CuentaBancariaService() : this(Guid.Empty) { }
		/// <summary>
		/// The int casts require non-null integer columns, and a DBNull value throws
		/// InvalidCastException. For the string fields, DBNull's ToString gives an empty string.
		/// </summary>
		public override void GetDetail(int idCuentaBancaria, CuentaBancariaInfo cuentaBancaria, bool checkStatus)
		{
			base.GetDetail(idCuentaBancaria, cuentaBancaria, checkStatus);
			cuentaBancaria.Nombre = ItemInfo["Nombre"].ToString();
			cuentaBancaria.IdBanco = (int)ItemInfo["IdBanco"];
			cuentaBancaria.Cuenta = ItemInfo["Cuenta"].ToString();
			cuentaBancaria.CLABE = ItemInfo["CLABE"].ToString();
			cuentaBancaria.IdFormato = (int)ItemInfo["IdFormato"];
			cuentaBancaria.FolioCheque = (int)ItemInfo["FolioCheque"];
			cuentaBancaria.FolioTransferencia = (int)ItemInfo["FolioTransferencia"];
			cuentaBancaria.IdCuenta = (int)ItemInfo["IdCuenta"];

		}

		/// <summary>
		/// All eight field parameters go onto SPUpdate before base.Update, which receives it
		/// already filled.
		/// </summary>
		public override CuentaBancariaInfo Update(CuentaBancariaInfo cuentaBancaria)
		{

			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = cuentaBancaria.Nombre;
			SPUpdate.Parameters.Add("@IdBanco", DbType.Int32).Value = cuentaBancaria.IdBanco;
			SPUpdate.Parameters.Add("@Cuenta", DbType.String).Value = cuentaBancaria.Cuenta;
			SPUpdate.Parameters.Add("@CLABE", DbType.String).Value = cuentaBancaria.CLABE;
			SPUpdate.Parameters.Add("@IdFormato", DbType.Int32).Value = cuentaBancaria.IdFormato;
			SPUpdate.Parameters.Add("@FolioCheque", DbType.Int32).Value = cuentaBancaria.FolioCheque;
			SPUpdate.Parameters.Add("@FolioTransferencia", DbType.Int32).Value = cuentaBancaria.FolioTransferencia;
			SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = cuentaBancaria.IdCuenta;

			return base.Update(cuentaBancaria); ;
		}

		protected override bool ValidateInfo(CuentaBancariaInfo cuentaBancaria)
		{
			return base.ValidateInfo(cuentaBancaria);
		}

		public override CuentaBancariaInfo Create()
		{
			return new CuentaBancariaInfo();
		}
	}
}
