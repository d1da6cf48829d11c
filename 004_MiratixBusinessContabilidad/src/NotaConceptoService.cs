/*
 * Reads and saves note concepts together with their tax assignments. GetDetail loads the header
 * columns, the taxes and the linked article category. Update saves the header through the base,
 * then applies the pending tax changes and reloads the taxes from the database. Tax entries carry
 * a State string, and only "DELETED", "ADDED" and "MODIFIED" entries cause writes. Helper services
 * reuse this instance's session, connection and transaction.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System.Data;

namespace Miratix.Business.Contabilidad
{
	public class NotaConceptoService : CatalogService<NotaConceptoInfo>
	{
		public NotaConceptoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "NotasConceptos", sessionID)
		{
			base.Connection = connection;
			base.Transaction = transaction;
		}

		public NotaConceptoService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null) { }

		public NotaConceptoService(Guid sessionID)
			: this(sessionID, null) { }

		internal NotaConceptoService()
			: this(Guid.Empty) { }

		public override void GetDetail(int idNotaConcepto, NotaConceptoInfo notaConcepto, bool checkStatus)
		{
			base.GetDetail(idNotaConcepto, notaConcepto, checkStatus);

			notaConcepto.Nombre = this.ItemInfo["Nombre"].ToString();
			notaConcepto.IdCuenta = (int)this.ItemInfo["IdCuenta"];
			notaConcepto.ConceptoLibre = (bool)this.ItemInfo["ConceptoLibre"];
			notaConcepto.IdCategoriaArticulo = (int)this.ItemInfo["IdCategoriaArticulo"];
			// Taxes are loaded before the category, so both are filled when GetDetail returns.
			LoadImpuestos(idNotaConcepto, notaConcepto);

			var cs = new CategoriaArticulosService(base.SessionID, base.Connection, base.Transaction);
			// Fills the CategoriaArticulo object already held by notaConcepto, with the status
			// check turned off.
			cs.GetDetail(notaConcepto.IdCategoriaArticulo, notaConcepto.CategoriaArticulo, false);
		}

		public override NotaConceptoInfo Update(NotaConceptoInfo notaConcepto)
		{
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = notaConcepto.Nombre;
			this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = notaConcepto.IdCuenta;
			this.SPUpdate.Parameters.Add("@ConceptoLibre", DbType.Boolean).Value = notaConcepto.ConceptoLibre;
			this.SPUpdate.Parameters.Add("@IdCategoriaArticulo", DbType.Int32).Value = notaConcepto.IdCategoriaArticulo;
			// The header is saved first because the tax calls need the identity it returns.
			var Result = base.Update(notaConcepto);
			UpdateImpuestos(Result.Identity, notaConcepto);
			// Reloading replaces the edited list, so the State flags set by the caller are gone
			// after a save.
			LoadImpuestos(Result.Identity, notaConcepto);
			return Result;
		}
		#region Impuestos
		/// <summary>
		/// Deletions run before additions and changes. For example, entries DELETED with ID 5,
		/// ADDED, and one unchanged give one delete call and one update call; a DELETED entry with
		/// ID 0 or less makes no call. Any error is wrapped with the concept id in the message.
		/// </summary>
		public void UpdateImpuestos(int IdNotaConcepto, NotaConceptoInfo NotaConcepto)
		{
			try
			{
				NotaConcepto.Impuestos.FindAll(i => i.State == "DELETED" && i.ID > 0).ForEach(i =>
				{
					var sp = new StoredProcedure(this.ModuleName, "NotasConceptosImpuestosDEL", this.Connection, this.Transaction);

					sp.Parameters.Add("@IdNotaConcepto", DbType.Int32).Value = IdNotaConcepto;
					sp.Parameters.Add("@idImpuesto", DbType.Int32).Value = i.ID;

					sp.Execute();
				});


				// One procedure serves both added and modified entries.
				NotaConcepto.Impuestos.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED").ForEach(i =>
				{
					var sp = new StoredProcedure(this.ModuleName, "NotasConceptosImpuestosUPD", this.Connection, this.Transaction);

					sp.Parameters.Add("@IdNotaConcepto", DbType.Int32).Value = IdNotaConcepto;
					sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.IdImpuesto;
					sp.Parameters.Add("@TasaOCuota", DbType.Decimal).Value = i.TasaOCuota;
					sp.Parameters.Add("@TipoCalculo", DbType.String).Value = i.TipoCalculo;
					sp.Parameters.Add("@OrdenCalculo", DbType.Int32).Value = i.OrdenCalculo;
					sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
					sp.Parameters.Add("@Base", DbType.String).Value = i.Base;

					sp.Execute();
				});
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al guardar los impuestos del concepto: " + IdNotaConcepto.ToString(), ex);
			}
		}

		/// <summary>
		/// Overwrites NotaConcepto.Impuestos with the current rows and attaches each entry's cached
		/// Impuesto by its IdImpuesto.
		/// </summary>
		private void LoadImpuestos(int IdNotaConcepto, NotaConceptoInfo NotaConcepto)
		{
			DataTable dt = new DataTable();
			try
			{
				var fx = new FunctionSQL(this.ModuleName, "fxNotasConceptosImpuestos", this.Connection, this.Transaction);
				fx.Parameters.Add("@IdNotaConcepto", DbType.Int32).Value = IdNotaConcepto;
				dt = fx.GetTable();
				NotaConcepto.Impuestos = dt.ToList<ImpuestoAsignacionInfo>();
				NotaConcepto.Impuestos.ForEach(i =>
				{
					var s = new ImpuestoService(this.SessionID, this.Connection, this.Transaction);

					i.Impuesto = s.GetDetailFromCache(i.IdImpuesto);
				});

			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al obtener los impuestos del concepto.", ex);
			}
		}


		#endregion
		protected override bool ValidateInfo(NotaConceptoInfo notaConcepto)
		{
			return base.ValidateInfo(notaConcepto);
		}

		public override NotaConceptoInfo Create()
		{
			return new NotaConceptoInfo();
		}
	}
}
