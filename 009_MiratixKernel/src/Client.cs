/*
 * Holds process-wide client connection settings as static state. RunAsLocal or RunAsRemote sets
 * them, and the read-only properties expose them.
 */
using System;
using System.ServiceModel.Channels;

namespace Miratix.Kernel
{
    public sealed class Client
    {
        private Client()
        {
        }

        static String _ServicesUrl = String.Empty;
        static Boolean _RemoteConnections = false;
        static Binding _ConnectionBinding = null;
        static String _ServerAddress = String.Empty;

        public static String ServicesUrl
        {
            get { return _ServicesUrl; }
        }

        public static Boolean RemoteConnections
        {
            get { return _RemoteConnections; }
        }

        public static Binding ConnectionBinding
        {
            get { return _ConnectionBinding; }
        }

        public static String ServerAddress
        {
            get { return _ServerAddress; }
        }

        /// <summary>
        /// Only the mode flag and the URL change here, so ConnectionBinding and ServerAddress keep
        /// whatever an earlier RunAsRemote set.
        /// </summary>
        public static void RunAsLocal(String servicesUrl)
        {
            _RemoteConnections = false;
            _ServicesUrl = servicesUrl;
        }

        /// <summary>
        /// Switches to remote mode and stores the binding and server address that the getters then
        /// return.
        /// </summary>
        public static void RunAsRemote(Binding binding, String serverAddress, String servicesUrl)
        {
            _RemoteConnections = true;
            _ConnectionBinding = binding;
            _ServerAddress = serverAddress;
            _ServicesUrl = servicesUrl;
        }
    }
}
