/*
 * Wraps the rest of the ASP.NET Core pipeline, so any exception that escapes it becomes a JSON
 * body with a single error property holding the exception message.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Miratix.Kernel.Business;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Miratix.Web.Middleware
{
	/// <summary>
	/// Middleware para capturar y manejar errores
	/// </summary>
	public class ErrorHandlingMiddleware
	{

		/// <summary>
		/// The next component in the pipeline, given by ASP.NET Core when the middleware is built.
		/// </summary>
		private readonly RequestDelegate next;

		public ErrorHandlingMiddleware(RequestDelegate next)
		{
			this.next = next;
		}

		public async Task Invoke(HttpContext context)
		{
			try
			{
				await next(context);
			}
			catch (Exception ex)
			{
				await HandleExceptionAsync(context, ex);
			}
		}

		private static Task HandleExceptionAsync(HttpContext context, Exception ex)
		{
			var statusCode = HttpStatusCode.InternalServerError;
			// A BusinessException maps to 400 and every other exception to 500. For example, a
			// BusinessException with message X produces status 400 and the body {"error":"X"}.
			if (ex is BusinessException) statusCode = HttpStatusCode.BadRequest;
			var result = JsonConvert.SerializeObject(new { error = ex.Message });
			context.Response.ContentType = "application/json";
			context.Response.StatusCode = (int)statusCode;
			return context.Response.WriteAsync(result);
		}
	}
}
