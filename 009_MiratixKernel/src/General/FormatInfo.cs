/*
 * Holds one format record as plain data: internal fields back public properties, and only code in
 * the same assembly can assign the identifier, since IdFormato has no setter.
 */
using System;

namespace Miratix.Kernel.General
{
	/// <summary>
	/// Serializable, so runtime serialization also carries the setter-less identifier field.
	/// </summary>
	[Serializable()]
    public class FormatInfo
    {
        // ************************************************************
        #region "Miembros de clase"
        internal int _IdFormato;
        internal string _Nombre;
        internal int _IdFormatoTipo;
        internal string _Formato;
        #endregion


        // ************************************************************
        #region "Miembros de propiedad"
        public int IdFormato { get { return _IdFormato; } }
        public string Nombre { get { return _Nombre; } set { _Nombre = value; } }
        public int IdFormatoTipo { get { return _IdFormatoTipo; } set { _IdFormatoTipo = value; } }
        public string Formato { get { return _Formato; } set { _Formato = value; } }
        #endregion

    }
}
