/*
 * Base class for facades. As a MarshalByRefObject, instances can be reached by reference across
 * application domains. It holds connection, transaction and session state for subclasses, logs and
 * rethrows exceptions, checks sessions, and builds WCF client channels.
 */
using Miratix.Kernel.Security;
using Miratix.Kernel.Tracing;
using System;
using System.Data;
using System.ServiceModel;

namespace Miratix.Kernel
{
	public class Facade : MarshalByRefObject
	{
		protected IDbConnection Connection { get; set; }
		protected IDbTransaction Transaction { get; set; }
		protected SessionInfo Session { get; set; }

		protected void HandlException(Exception ex)
		{
			EventLog.LogException(ex);
			throw ex;
		}

		protected void ValidateSession(Guid sessionID)
		{
			Server.Sessions.Validate(sessionID);
			// Renewal runs only after Validate returns.
			Server.Sessions.Renew(sessionID);
		}

		protected static Contract CreateChannel<Contract>(string url)
		{
			try
			{
				// The address is the client's server address, a slash, then the relative url; each
				// call builds a new factory.
				EndpointAddress address = new EndpointAddress(Client.ServerAddress + "/" + url);
				ChannelFactory<Contract> factory = new ChannelFactory<Contract>(Client.ConnectionBinding, address);
				Contract channel = factory.CreateChannel();
				return channel;
			}
			catch (Exception ex)
			{
				throw (new Exception("Error al crear el objeto facade.", ex));
			}
		}
	}
}
