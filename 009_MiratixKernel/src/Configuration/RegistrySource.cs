/*
 * Keeps configuration parameters as named values under the current user's registry hive, turning
 * slash-separated paths into registry subkey paths prefixed with Source. GetValue caches each
 * lookup, hits and misses alike, in the inherited Cache under the converted path plus "/" plus the
 * name. GetSection stores what it reads under the bare value name. Both SetValue overloads write
 * straight to the registry, creating the subkey when needed, and leave Cache unchanged. Failures
 * become ConfigurationException through HandleException.
 */
using System;
using Microsoft.Win32;

namespace Miratix.Kernel.Configuration
{
    /// <summary>
    /// Representa un origen de las configuraciones de una aplicación el registro de windows.
    /// </summary>
    class RegistrySource : ConfigurationSource
    {
        #region Declarations

        /// <summary>
        /// HKEY_CURRENT_USER, so each Windows user reads and writes a separate set of values.
        /// </summary>
        private RegistryKey CurrentUserKey = Registry.CurrentUser;

        #endregion

        #region Private methods

        /// <summary>
        /// Example: Source "App/" and path "Config/Db" become "App\Config\Db", the separator the
        /// registry API expects.
        /// </summary>
        private string TransformPath(string path)
        {
            path = this.Source + path;
            return path.Replace("/", "\\");
        }

        #endregion


        /// <summary>
        /// Metodo para obtener una sección de parámetros de algún origen de la configuración con
        /// la ruta especificada.
        /// </summary>
        /// <param name="path">Ruta del primer nivel al último.</param>
        /// <returns>Sección de parámetros</returns>
        public override ParameterCollection GetSection(string path)
        {
            path = TransformPath(path);
            ParameterCollection paramters = new ParameterCollection();
            
            try
            {
                // OpenSubKey returns null for a missing subkey; GetValueNames then throws, so a
                // missing section is reported as a ConfigurationException, not as an empty
                // collection.
                RegistryKey currentKey = CurrentUserKey.OpenSubKey(path, false);
                string[] keys = currentKey.GetValueNames();
                foreach (string valueName in keys)
                {
                    // Values of any registry kind are kept as their ToString text, so numbers
                    // arrive as strings.
                    Parameter param = new Parameter(valueName, currentKey.GetValue(valueName).ToString());
                    paramters.Add(param);
                    Cache[param.Name] = param.Value;
                }
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener seccion de configuracion del registro de windows.", path, string.Empty, string.Empty, ex);
            }
                        
            return paramters;
        }

        public override string GetValue(string path, string parameterName)
        {
            path = TransformPath(path);
            string value = string.Empty;
            
            try
            {
                // Because the cache key includes the converted path, the same name under different
                // sections is cached separately.
                if (Cache.ContainsKey(path + "/" + parameterName))
                {
                    value = Cache[path + "/" + parameterName];
                }
                else
                {
                    RegistryKey currentKey = CurrentUserKey.OpenSubKey(path, false);
                    if (currentKey != null)
                    {
                        // A missing value name makes GetValue return null and ToString throw,
                        // which is reported through HandleException; a missing subkey instead
                        // yields an empty string below.
                        value = currentKey.GetValue(parameterName).ToString();
                    }
                    else
                    {
                        value = string.Empty;
                    }
                    // Misses are cached as empty strings, so later calls for the same path and
                    // name return the stored string without reading the registry.
                    Cache.Add(path + "/" + parameterName, value);
                }
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener seccion de configuracion del registro de windows.", path, string.Empty, string.Empty, ex);
            }

            return value;
        }

        public override void SetValue(string path, Parameter param)
        {
            path = TransformPath(path);
            try
            {
                // Opened with write access so SetValue is allowed on it.
                RegistryKey currentKey = CurrentUserKey.OpenSubKey(path, true);
                if (currentKey != null)
                {
                    currentKey.SetValue(param.Name, param.Value);
                }
                else
                {
                    // CreateSubKey makes every missing level of the path; the key is then reopened
                    // for writing to store the value.
                    CurrentUserKey.CreateSubKey(path);
                    currentKey = CurrentUserKey.OpenSubKey(path, true);
                    currentKey.SetValue(param.Name, param.Value);
                }
            }
            catch (Exception ex)
            {
                HandleException("Error al establecer el valor de un parámetro.", path, string.Empty, string.Empty, ex);
            }
        }

        /// <summary>
        /// Same write as the Parameter overload, with name and value passed separately.
        /// </summary>
        public override void SetValue(string path, string parameterName, string value)
        {
            path = TransformPath(path);
            try
            {
                RegistryKey currentKey = CurrentUserKey.OpenSubKey(path, true);
                if (currentKey != null)
                {
                    currentKey.SetValue(parameterName, value);
                }
                else
                {
                    CurrentUserKey.CreateSubKey(path);
                    currentKey = CurrentUserKey.OpenSubKey(path, true);
                    currentKey.SetValue(parameterName, value);
                }
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener seccion de configuracion del registro de windows.", path, string.Empty, string.Empty, ex);
            }
        }
    }
}
