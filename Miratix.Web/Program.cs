// Arranque de Miratix (no existe en el primer commit): los pasos de "The start" en ARCHITECTURE.md.
using System;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Queue;
using Miratix.Web.Middleware;

namespace Miratix.Web
{
    public class Program
    {
        public static void Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            IConfiguration config = builder.Configuration;

            // 1. Orígenes de datos de la configuración; el primero es el predeterminado.
            foreach (IConfigurationSection origen in config.GetSection("DataSources").GetChildren())
                DataServices.AddDataSource(origen["Name"], origen["ConnectionString"], origen["Provider"] ?? "Sql");

            // 3. Controladores de Miratix.Web.Controllers y de las partes custom, con JSON de Newtonsoft.
            IMvcBuilder mvc = builder.Services.AddControllers().AddNewtonsoftJson();
            foreach (string parte in config.GetSection("Partes").Get<string[]>() ?? new string[0])
                mvc.AddApplicationPart(Assembly.Load(parte));

            // 5. Escucha sólo en 127.0.0.1, en el puerto de la configuración.
            builder.WebHost.UseUrls("http://127.0.0.1:" + (config["Puerto"] ?? "5080"));

            WebApplication app = builder.Build();

            // 2. Inicializa el servidor (inicia la sesión del usuario "system"). Las carpetas relativas
            //    se toman desde la raíz del contenido.
            ServerConfiguration serverConfig = config.GetSection("Server").Get<ServerConfiguration>() ?? new ServerConfiguration();
            serverConfig.ApplicationDataFolder = Path.GetFullPath(serverConfig.ApplicationDataFolder, app.Environment.ContentRootPath);
            serverConfig.FileServerPath = Path.GetFullPath(serverConfig.FileServerPath, app.Environment.ContentRootPath);
            Directory.CreateDirectory(serverConfig.FileServerPath);
            // Temporales del servidor de archivos (JobImprimirCheques escribe ahí sin crearla).
            Directory.CreateDirectory(Path.Combine(serverConfig.FileServerPath, "_temp_"));
            Server.Initialize(serverConfig);

            // 4. Lo que el kernel deja a su anfitrión: el ejecutor de la cola (IQueueable, schedules), que se
            //    detiene con la aplicación. "Cola:IntervaloSegundos" cambia la espera entre revisiones.
            QueueRunner queueRunner = new QueueRunner();
            if (config["Cola:IntervaloSegundos"] != null)
                queueRunner.Interval = TimeSpan.FromSeconds(config.GetValue<double>("Cola:IntervaloSegundos"));
            queueRunner.Start();
            app.Lifetime.ApplicationStopping.Register(queueRunner.Stop);

            app.UseMiddleware<ErrorHandlingMiddleware>();
            // Map quitaría el prefijo de Request.Path, que el middleware busca completo.
            app.MapWhen(c => c.Request.Path.StartsWithSegments("/file-server"), a => a.UseFileServerHandler());
            app.MapControllers();

            app.Run();
        }
    }
}
