/*
 * Maps the part of a request path after file-server/ to a file under Kernel.Server.FileServerPath
 * and streams it with SendFileAsync, or sets 404 if the file is missing. Invoke never calls a next
 * component, so it ends the pipeline for every request it handles, and UseFileServerHandler
 * registers it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Miratix.Web.Middleware
{
	/// <summary>
	/// Middleware para servir los archivos del servidor de archivos
	/// </summary>
	/// 
	public class FileServerMiddleware
	{

		public FileServerMiddleware(RequestDelegate next)
		{
		}

		public async Task Invoke(HttpContext context)
		{
			var path = context.Request.Path.ToString();
			// 12 is the length of file-server/. For /api/file-server/docs/a.pdf, idFile lands on
			// the d, so retPath is docs/a.pdf.
			var idFile = path.IndexOf("file-server/") + 12;
			var publicFile = path.Substring(idFile, path.IndexOf("/", idFile) - idFile).ToLower();
			var retPath = path.Substring(idFile, path.Length-idFile);
			var fname = Kernel.Server.FileServerPath + Path.DirectorySeparatorChar + retPath.Replace('/', Path.DirectorySeparatorChar);

			if (System.IO.File.Exists(fname))
			{
				// APK files also send byte-range support, an explicit length and the Android
				// package MIME type.
				if (fname?.ToLower()?.EndsWith("apk") == true)
				{
					var fileInfo = new System.IO.FileInfo(fname);

					context.Response.Headers.Add("Accept-Ranges", "bytes");
					context.Response.ContentLength = fileInfo.Length;
					context.Response.ContentType = "application/vnd.android.package-archive";
				}

				await context.Response.SendFileAsync(fname);
			}
			else
			{
				context.Response.StatusCode = 404;
			}

		}
	}
	/// <summary>
	/// Extension para simplificar la carga de la aplicaciòn web 
	/// </summary>
	/// 
	public static class FileServerExtensions
	{
		public static IApplicationBuilder UseFileServerHandler(this IApplicationBuilder builder)
			=> builder.UseMiddleware<FileServerMiddleware>();

	}
}
