using System.IO;
using System.Reflection;

namespace Miratix.Business.Contabilidad.Properties
{
    /// <summary>
    /// Recursos del ensamblado: esquemas XSD del CFDI y sus complementos, y la hoja XSLT de la cadena original
    /// (archivos de esta carpeta incrustados en el ensamblado).
    /// </summary>
    internal static class Resources
    {
        internal static string cfd_xsd_33 { get { return Read("cfdv33.xsd"); } }

        internal static string cfd_td { get { return Read("tdCFDI.xsd"); } }

        internal static string tfd_xsd_11 { get { return Read("TimbreFiscalDigitalv11.xsd"); } }

        internal static string pagos_xsd_10 { get { return Read("Pagos10.xsd"); } }

        internal static string implocal_XSD { get { return Read("implocal.xsd"); } }

        internal static string nomina_xsd_12 { get { return Read("nomina12.xsd"); } }

        internal static string casa_ley_xsd { get { return Read("casaley.xsd"); } }

        internal static string cadenaoriginal_3_3 { get { return Read("cadenaoriginal_3_3.xslt"); } }

        private static string Read(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("Miratix.Business.Contabilidad.Properties." + name))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
