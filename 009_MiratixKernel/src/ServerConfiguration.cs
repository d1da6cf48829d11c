/*
 * Server settings whose constructor gives defaults: local hosting on localhost port 8080, tracing
 * off, exception logging on, multiple sessions allowed and in-memory session storage. The folder
 * paths start empty, SessionTimeout starts at 0, and ValidateLogin stays null until a callback is
 * assigned.
 */
using Miratix.Kernel.Security;
using System;

namespace Miratix.Kernel
{
	public class ServerConfiguration
	{
		public String ServerName { get; set; }
		public String HostingUrl { get; set; }
		public String HostingType { get; set; }
		public Boolean TraceEnabled { get; set; }
		public Boolean LogExceptions { get; set; }
		public String FileServerPath { get; set; }
		public String ApplicationFolder { get; set; }
		public String ApplicationDataFolder { get; set; }
		public Boolean AllowMultipleSessions { get; set; }
		public Int32 SessionTimeout { get; set; }
		public String SessionStorage { get; set; }
		public Action<string, UsuarioInfo> ValidateLogin { get; set; }

		public ServerConfiguration()
		{
			ServerName = "Miratix Server";
			HostingUrl = "http://localhost:8080";
			HostingType = "local";
			TraceEnabled = false;
			LogExceptions = true;
			FileServerPath = string.Empty;
			ApplicationDataFolder = string.Empty;
			ApplicationFolder = string.Empty;
			AllowMultipleSessions = true;
			SessionTimeout = 0;
			SessionStorage = "memory";
		}
	}
}
