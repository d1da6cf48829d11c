namespace Miratix.Kernel.Configuration
{
    /// <summary>
    /// Representa un valor de configuración de una aplicación.
    /// </summary>
    public class Parameter
    {
        /// <summary>
        /// Name and value are set only in the constructor. Instances are read-only.
        /// </summary>
        private string _Name;
        private string _Value;
        /// <summary>
        /// Obtiene el nombre del parámetro de configuración.
        /// </summary>
        public string Name
        {
            get { return this._Name; }
        }
        /// <summary>
        /// Obtiene el valor del parámetro de configuración.
        /// </summary>
        public string Value
        {
            get { return this._Value; }
        }

        /// <summary>
        /// Inicializa una nueva instancia de Parameter.
        /// </summary>
        /// <param name="name">Nombre del parámetro</param>
        /// <param name="value">Valor del parámetro</param>
        public Parameter(string name, string value)
        {
            _Name = name;
            _Value = value;
        }
    }
}
