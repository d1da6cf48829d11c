using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration;

namespace Miratix.Kernel.Configuration
{
    /// <summary>
    /// Provee funcionalidad común a todos los orígenes de configuración de parámetros.
    /// </summary>
    public abstract class ConfigurationSource : IConfigurationSource
    {
        #region Declarations

        /// <summary>
        /// This is a prefix that derived sources may put in front of paths and that is reported in
        /// error messages.
        /// </summary>
        protected string Source = string.Empty;        
        /// <summary>
        /// This cache is per instance. Each source decides its own key format and whether it reads
        /// the cache at all.
        /// </summary>
        protected Dictionary<string, string> Cache;

        #endregion

        #region Constructors

        public ConfigurationSource()
        {
            Cache = new Dictionary<string, string>();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Transforma la excepción especificada en una instancia de ConfigurationException.
        /// </summary>
        /// <param name="message">Mensaje de error</param>
        /// <param name="path">Ruta del registro</param>
        /// <param name="key">Llave de un valor</param>
        /// <param name="value">Valor de la llave</param>
        /// <param name="ex">Excepción fuente</param>
        protected void HandleException(string message, string path, string key, string value, Exception ex)
        {
            // This method always throws, so callers never continue after calling it. The value
            // argument is not included in the message.
            StringBuilder builder = new StringBuilder();
            builder.Append(message);
            builder.Append("Información Adicional: \n");
            builder.Append("Ruta: " + path + "\n");
            builder.Append("Llave: " + key + "\n");
            builder.Append("Origen: " + Source + "\n");
            throw new ConfigurationException(builder.ToString(), ex);
        }

        #endregion


        #region IConfigurationSource Members

        public abstract string GetValue(string path, string parameterName);

        public abstract ParameterCollection GetSection(string parth);

        public abstract void SetValue(string path, string key, string value);
        public abstract void SetValue(string path, Parameter paramter);

        #endregion
    }
}
