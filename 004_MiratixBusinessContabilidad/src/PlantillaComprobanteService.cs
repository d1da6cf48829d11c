/*
 * Manages voucher templates whose file is fetched from a URL. DownloadFile reads the template
 * through the cache, downloads the bytes and stores them as a file. It then points the template's
 * Plantilla at the new file id, logs the download, saves the template and drops the cached entry.
 * GetDetail and Update move the name, file id and URL between ItemInfo, the template object and
 * SPUpdate. LoadExtensiones lists a template's extensions.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System.ServiceModel;
using System.Data;
using System.IO;
using System.Net;
using static Miratix.Kernel.Server;
using FileInfo = Miratix.Kernel.Business.FileInfo;
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad
{
	public class PlantillaComprobanteService : CatalogService<PlantillaComprobanteInfo>
	{
		/// <summary>
		/// The order matters: the file must be saved before its ID can be recorded and logged, and
		/// the cache entry is removed last so the next read reloads the updated record. Any error,
		/// from download to save, is rethrown wrapped in a BusinessException.
		/// </summary>
		public FileInfo DownloadFile(int idPlantillaComprobante)
		{
			try
			{
				PlantillaComprobanteInfo pcinfo = this.GetDetailFromCache(idPlantillaComprobante);
				FileInfo info = null;
				using (WebClient client = new WebClient())
				{
					// The whole file is held in memory before it is saved.
					Byte[] data = client.DownloadData(pcinfo.Url);
					var fs = new FileService(this.SessionID, this.Connection, this.Transaction);

					info = new FileInfo();

					info.Owner = "accounting-plantilla";
					info.ContentType = "xslt";
					// The template code becomes the stored file name, with xslt as both type and
					// extension.
					info.OriginalFileName = pcinfo.Code;
					info.Extension = "xslt";
					info.Content = data;

					info = fs.Save(info);
				}

				pcinfo.Plantilla = info.ID;
				SaveDescarga(pcinfo.Identity, info.ID);
				Update(pcinfo);

				// The cache entry is keyed by the template code.
				Cache.Remove(pcinfo.Code);


				return info;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al descargar la plantilla del comprobante", ex);
			}
		}

		public List<PlantillaExtensionInfo> LoadExtensiones(int idPlantillaComprobante)
		{
			try
			{
				FunctionSQL sp = new FunctionSQL(this.ModuleName, "fxPlantillasExtensionesLST", this.Connection, this.Transaction);

				sp.Parameters.Add("@IdPlantillaComprobante", DbType.Int32).Value = idPlantillaComprobante;

				DataTable dt = sp.GetTable();

				return dt.ToList<PlantillaExtensionInfo>();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar las extensiones de la plantilla del comprobante", ex);
			}
		}


		/// <summary>
		/// Stores the date part of the current local time as Fecha and the full current timestamp
		/// as Hora, so a download at 14:30 records that day at midnight plus 14:30 of that day.
		/// </summary>
		public void SaveDescarga(int idPlantillaComprobante, Guid plantilla)
		{
			try
			{
				StoredProcedure sp = new StoredProcedure(this.ModuleName, "PlantillasDescargasINS", this.Connection, this.Transaction);
				sp.Parameters.Add("@IdPlantillaComprobante", DbType.Int32).Value = idPlantillaComprobante;
				sp.Parameters.Add("@Fecha", DbType.DateTimeOffset).Value = DateTimeOffset.Now.Date;
				sp.Parameters.Add("@Hora", DbType.DateTimeOffset).Value = DateTimeOffset.Now;
				sp.Parameters.Add("@Plantilla", DbType.Guid).Value = plantilla;

				sp.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al registrar la descarga del archivo", ex);
			}
		}
		public PlantillaComprobanteService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("Accounting", "PlantillasComprobantes", sessionID)
		{
			base.Connection = connection;
			base.Transaction = transaction;
		}

		public PlantillaComprobanteService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null) { }

		public PlantillaComprobanteService(Guid sessionID)
			: this(sessionID, null) { }

		internal PlantillaComprobanteService()
			: this(Guid.Empty) { }

		public override void GetDetail(int idPlantillaComprobante, PlantillaComprobanteInfo plantillaComprobante, bool checkStatus)
		{
			base.GetDetail(idPlantillaComprobante, plantillaComprobante, checkStatus);

			plantillaComprobante.Nombre = this.ItemInfo["Nombre"].ToString();
			// Guid.Parse throws if the column text is not a valid GUID.
			plantillaComprobante.Plantilla = Guid.Parse(this.ItemInfo["Plantilla"].ToString());
			plantillaComprobante.Url = this.ItemInfo["Url"].ToString();
		}

		public override PlantillaComprobanteInfo Update(PlantillaComprobanteInfo plantillaComprobante)
		{
			this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = plantillaComprobante.Nombre;
			this.SPUpdate.Parameters.Add("@Plantilla", DbType.Guid).Value = plantillaComprobante.Plantilla;
			this.SPUpdate.Parameters.Add("@Url", DbType.String).Value = plantillaComprobante.Url;

			return base.Update(plantillaComprobante);
		}

		protected override bool ValidateInfo(PlantillaComprobanteInfo plantillaComprobante)
		{
			return base.ValidateInfo(plantillaComprobante);
		}


		public override PlantillaComprobanteInfo Create()
		{
			return new PlantillaComprobanteInfo();
		}
	}
}
