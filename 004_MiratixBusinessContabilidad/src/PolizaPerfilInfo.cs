/*
 * Carries one poliza profile's catalog data. The constructor sets Nombre to empty, Modalidad to
 * "D" and Variante to false. Pivote and IdDocumentoTipo are read-only to outside callers and can
 * be set only through their internal fields within this assembly.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Encapsula las propiedades básicas de un EntityInfo
    /// </summary>
    public class PolizaPerfilInfo : CatalogInfo
    {
        internal string _Pivote;
        /// <summary>
        /// Stays at 0 until code in this assembly assigns it.
        /// </summary>
        internal int _IdDocumentoTipo = 0;
        public PolizaPerfilInfo()
        {
            this.Nombre = string.Empty;
            this.Modalidad = "D";
            this.Variante = false;
        }

        #region Propiedades
        public string Nombre { get; set; }
        public int IdPolizaTipo { get; set; }
        public int IdVistaContable { get; set; }
        public string Modalidad { get; set; }
        public bool Variante { get; set; }
        public int IdWorkflowStep { get; set; }
        public string Rango { get; set; }
        public int IdRacFijo { get; set; }
        public string Pivote { get { return _Pivote; } }
        public int IdDocumentoTipo { get { return _IdDocumentoTipo; } }


        #endregion

    }
}
