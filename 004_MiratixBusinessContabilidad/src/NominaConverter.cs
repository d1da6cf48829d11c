using System.Xml;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
	/// Clase base para convertir Complementos Nomina a la estructura de la aplicación.
    /// </summary>
    public abstract class NominaConverter
    {
        /// <summary>
        /// Namespace
        /// </summary>
        protected System.Xml.XmlNamespaceManager NamespaceManager;
        
        /// <summary>
        /// Carga el complemento de nómina del comprobante.
        /// </summary>
        /// <param name="nomina">Nómina destino.</param>
        /// <param name="xmlComprobante">Documento XML del comprobante.</param>
        public abstract void CargarComplementoNomina(Nomina.NominaInfo nomina, XmlDocument xmlComprobante);

        /// <summary>
        /// Initializes a new instance of the <see cref="NominaConverter" /> class.
        /// </summary>
        /// <param name="nsManager">The ns manager.</param>
        public NominaConverter(XmlNamespaceManager nsManager)
        {
            // The manager is kept as given, and derived converters add their own prefixes to it.
            NamespaceManager = nsManager;
        }
    }
}
