/*
 * Manages certificate records in the accounting database's CFDCertificados catalog. Each record
 * holds a certificate file, a private key file, the key password, a serial number and validity
 * dates, and the service also offers two table-valued lookups. Create(json) builds an info object
 * whose files are either loaded by ID or created in memory without being saved. ValidateInfo and
 * Update both run CheckCertificate, which parses the certificate with Chilkat's Cert, copies its
 * serial number and dates onto the info, and checks that the private key opens with the password.
 * Update then saves any new files through FileService before binding their IDs to SPUpdate, and
 * GetDetail reads file metadata and content back by ID.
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
using System.Text;
using Chilkat;
using System.Linq;

namespace Miratix.Business.Contabilidad
{
	public class CFDCertificadoService : CatalogService<CFDCertificadoInfo>
	{
		/// <summary>
		/// Runs fxCFDCertificadoSeries for one series ID. Any failure is rethrown as a
		/// BusinessException that keeps the inner exception, so a table is returned only on
		/// success.
		/// </summary>
		public DataTable LoadSeries(int IdCFDSerie)
		{
			DataTable table = null;
			try
			{
				AZD.FunctionSQL spxns =
					new AZD.FunctionSQL(AZUC.DBNames.Accounting, "fxCFDCertificadoSeries", Connection, Transaction);
				spxns.Parameters.Add("@IdCFDSerie", DbType.Int32).Value = IdCFDSerie;
				table = spxns.GetTable();
			}
			catch (Exception ex)
			{
				throw new AZKBA.BusinessException("Error al cargar la lista de series", ex);
			}
			return table;

		}

		/// <summary>
		/// Same pattern as LoadSeries, calling fxCFDCertificadosVigencia filtered by company ID.
		/// </summary>
		public DataTable LoadVigencias(int idEmpresa)
		{
			DataTable table = null;
			try
			{
				AZD.FunctionSQL spxns =
					new AZD.FunctionSQL(AZUC.DBNames.Accounting, "fxCFDCertificadosVigencia", Connection, Transaction);
				spxns.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;
				table = spxns.GetTable();
			}
			catch (Exception ex)
			{
				throw new AZKBA.BusinessException("Error al cargar las vigencias de los certificados CSD.", ex);
			}
			return table;

		}

		/// <summary>
		/// Binds the service to the accounting database and the CFDCertificados table. The
		/// connection and transaction are stored so that every FileService created in this class
		/// shares them.
		/// </summary>
		public CFDCertificadoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base(AZUC.DBNames.Accounting, "CFDCertificados", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}
		/// <summary>
		/// The shorter overloads chain down with a null transaction, then a null connection; the
		/// internal one uses Guid.Empty as the session.
		/// </summary>
		public CFDCertificadoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
		public CFDCertificadoService(Guid sessionID) : this(sessionID, null) { }
		internal CFDCertificadoService() : this(Guid.Empty) { }
		/// <summary>
		/// After the base fills ItemInfo, each file column holds GUID text. Guid.Empty means no
		/// file; otherwise the file record is loaded and its bytes are fetched in a second call.
		/// Guid.Parse throws if the text is not a GUID.
		/// </summary>
		public override void GetDetail(int IdCFDCertificado, CFDCertificadoInfo certificado, bool checkStatus)
		{
			base.GetDetail(IdCFDCertificado, certificado, checkStatus);
			certificado.Nombre = ItemInfo["Nombre"].ToString();

			if (Guid.Parse(ItemInfo["LlavePrivada"].ToString()) != Guid.Empty)
			{
				FileService fileService =
					new FileService(SessionID, Connection, Transaction);
				certificado.LlavePrivada = fileService.Load(Guid.Parse(ItemInfo["LlavePrivada"].ToString()));
				certificado.LlavePrivada.Content =
					fileService.GetContent(Guid.Parse(ItemInfo["LlavePrivada"].ToString()));
			}

			certificado.PasswordPK = ItemInfo["PasswordPK"].ToString();

			if (Guid.Parse(ItemInfo["Certificado"].ToString()) != Guid.Empty)
			{
				FileService fileService =
					new FileService(SessionID, Connection, Transaction);
				certificado.Certificado = fileService.Load(Guid.Parse(ItemInfo["Certificado"].ToString()));
				certificado.Certificado.Content =
					fileService.GetContent(Guid.Parse(ItemInfo["Certificado"].ToString()));
			}
			certificado.NumeroSerie = ItemInfo["NumSerie"].ToString();
			// Direct casts require these columns to hold DateTimeOffset values; DBNull would throw
			// InvalidCastException.
			certificado.ValidFrom = (DateTimeOffset)ItemInfo["ValidFrom"];
			certificado.ValidTo = (DateTimeOffset)ItemInfo["ValidTo"];

		}

		/// <summary>
		/// Order matters here. The certificate is re-read first so the serial and dates are
		/// current, new files are saved so they have IDs, and every parameter is added to SPUpdate
		/// before base.Update runs.
		/// </summary>
		public override CFDCertificadoInfo Update(CFDCertificadoInfo certificado)
		{
			CheckCertificate(certificado);

			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = certificado.Nombre.ToString();

			// A file that IsNew exists only in memory; Save returns the stored file, whose ID is
			// then bound.
			if (certificado.LlavePrivada.IsNew())
			{
				FileService fileService =
					new FileService(SessionID, Connection, Transaction);
				certificado.LlavePrivada.Owner = "Certificados";
				certificado.LlavePrivada = fileService.Save(certificado.LlavePrivada);
			}

			SPUpdate.Parameters.Add("@LlavePrivada", DbType.Guid).Value = certificado.LlavePrivada.ID;
			SPUpdate.Parameters.Add("@PasswordPK", DbType.String).Value = certificado.PasswordPK;

			if (certificado.Certificado.IsNew())
			{
				FileService fileService =
					new FileService(SessionID, Connection, Transaction);
				certificado.Certificado.Owner = "Certificados";
				certificado.Certificado = fileService.Save(certificado.Certificado);
			}

			SPUpdate.Parameters.Add("@Certificado", DbType.Guid).Value = certificado.Certificado.ID;

			SPUpdate.Parameters.Add("@NumSerie", DbType.String).Value = certificado.NumeroSerie;
			SPUpdate.Parameters.Add("@ValidFrom", DbType.DateTimeOffset).Value = certificado.ValidFrom;
			SPUpdate.Parameters.Add("@ValidTo", DbType.DateTimeOffset).Value = certificado.ValidTo;

			CFDCertificadoInfo ret;

			ret = base.Update(certificado);

			return ret;
		}

		/// <summary>
		/// A blank or whitespace-only name or password throws instead of returning false. Only a
		/// false from CheckCertificate stops before the base validation.
		/// </summary>
		protected override bool ValidateInfo(CFDCertificadoInfo info)
		{
			if (string.IsNullOrEmpty(info.Nombre) || string.IsNullOrWhiteSpace(info.Nombre))
				throw new BusinessException("Nombre del certificado es requerido.");
			if (string.IsNullOrEmpty(info.PasswordPK) || string.IsNullOrWhiteSpace(info.PasswordPK))
				throw new BusinessException("El password del certificado es incorrecto. No puede estar vacío o con únicamente espacios en blanco.");
			
			if (!CheckCertificate(info))
				return false;
			
			return base.ValidateInfo(info);
		}

		public override CFDCertificadoInfo Create()
		{
			return new CFDCertificadoInfo();
		}

		/// <summary>
		/// Base fields come from base.Create. NumeroSerie accepts either the NumeroSerie or the
		/// NumSerie key and stays null if both are absent, while missing Nombre or PasswordPK keys
		/// throw NullReferenceException.
		/// </summary>
		public override CFDCertificadoInfo Create(string json)
		{
			var certificado = base.Create(json);
			var certificadoJson = JObject.Parse(json);
			certificado.Nombre = certificadoJson["Nombre"].ToString();
			certificado.PasswordPK = certificadoJson["PasswordPK"].ToString();
			certificado.NumeroSerie = (certificadoJson["NumeroSerie"] ?? certificadoJson["NumSerie"])?.ToString();

			var fileService = new FileService(SessionID, Connection, Transaction);

			//Certificado
			var certificadoFileJson = JObject.Parse(certificadoJson["Certificado"].ToString());

			// A non-empty _ID reuses the stored file. An empty one creates an unsaved file from
			// the text of the Certificado token, owned by the accounting database name plus
			// -Certificados. The private key below follows the same rule.
			if (Guid.Parse(certificadoFileJson["_ID"].ToString()) != Guid.Empty)
			{
				certificado.Certificado = fileService.Load(Guid.Parse(certificadoFileJson["_ID"].ToString()));
			
			}else{
				var certificadoBase64 = certificadoJson["Certificado"].ToString();
				certificado.Certificado = fileService.Create(certificadoBase64);
				certificado.Certificado.ContentType = "binary";
				certificado.Certificado.Owner =
					string.Concat(AZU.Constants.DBNames.Accounting, "-", "Certificados");
			}
			
			//llave privada
			var certificadoKey = JObject.Parse(certificadoJson["LlavePrivada"].ToString());

			if (Guid.Parse(certificadoKey["_ID"].ToString()) != Guid.Empty)
			{
				certificado.LlavePrivada = fileService.Load(Guid.Parse(certificadoKey["_ID"].ToString()));
			
			}else{
				var llavePrivadaBase64 = certificadoJson["LlavePrivada"].ToString();
				certificado.LlavePrivada = fileService.Create(llavePrivadaBase64);
				certificado.LlavePrivada.ContentType = "binary";
				certificado.LlavePrivada.Owner =
					string.Concat(AZU.Constants.DBNames.Accounting, "-", "Certificados");
			}
			
			return certificado;
		}
		
		/// <summary>
		/// Parses each pair of hex digits into one byte, so "4142" becomes { 0x41, 0x42 }. With an
		/// odd length, the last Substring runs past the end and throws.
		/// </summary>
		private static byte[] StringToByteArray(string hex) {
			return Enumerable.Range(0, hex.Length)
			                 .Where(x => x % 2 == 0)
			                 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
			                 .ToArray();
		}
		//checa el certificado para corroborar que sea valido - asigna la fecha de inicio y termino de la vigencia del archivo.csd
		private bool CheckCertificate(CFDCertificadoInfo certificado) {
			bool success = true;
			// An unsaved certificate is parsed from its in-memory Content and must load, or a
			// BusinessException is thrown.
			if (
				certificado.Certificado.ID == Guid.Empty
			  ){
				Cert cert = new Cert();
				success = cert.LoadFromBinary(certificado.Certificado.Content);
				if (!success)
                {
					throw new BusinessException ("Error al cargar el archivo del certificado. Archivo corrupto o no válido.");
				}
				// SerialNumber comes back as hex, and its bytes are read as ASCII text, so hex
				// 3132 gives the serial "12".
				certificado.NumeroSerie = Encoding.ASCII.GetString(StringToByteArray(cert.SerialNumber));
				certificado.ValidFrom = new DateTimeOffset(cert.ValidFrom);
				certificado.ValidTo = new DateTimeOffset(cert.ValidTo);
			}
			
			
			// A stored certificate is re-read through FileService. If it fails to load, nothing is
			// thrown and the info keeps its previous serial and dates.
			if (
				certificado.Certificado.ID != Guid.Empty
			   ){
				Cert cert = new Cert();
				FileService fileService =
					new FileService(SessionID, Connection, Transaction);

				byte[] certContent = fileService.GetContent(certificado.Certificado.ID);
				   
				success = cert.LoadFromBinary(certContent);
				   
				if(success){
					certificado.NumeroSerie = Encoding.ASCII.GetString(StringToByteArray(cert.SerialNumber));
					certificado.ValidFrom = new DateTimeOffset(cert.ValidFrom);
					certificado.ValidTo = new DateTimeOffset(cert.ValidTo);	
				}
				   
			}
			
			// The key is tested only while unsaved, by opening its PKCS#8 encrypted content with
			// PasswordPK; a failure throws.
			if (certificado.LlavePrivada.ID == Guid.Empty
			   ) {
				PrivateKey key = new PrivateKey();

				success = key.LoadPkcs8Encrypted(certificado.LlavePrivada.Content, certificado.PasswordPK);

				if (!success)
				{
					throw new BusinessException("Error al cargar el archivo de la llave privada. Password incorrecto o archivo no válido.");
				}
			}
			// success holds the result of the last check that ran. It is false only when a stored
			// certificate failed to load and the key was already saved, because a passing key
			// check overwrites it with true.
			return success;
		}

	}
}
