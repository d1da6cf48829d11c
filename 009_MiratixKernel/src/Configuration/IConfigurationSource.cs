/*
 * Reads and writes configuration values addressed by a path plus a parameter name, or reads a
 * whole path as a ParameterCollection.
 */
using Miratix.Data;

namespace Miratix.Kernel.Configuration
{
    public interface IConfigurationSource
    {
        string GetValue(string path, string parameterName);
        ParameterCollection GetSection(string parth);
        void SetValue(string path, string key, string value);
        void SetValue(string path, Parameter paramter);
    }
}
