/*
 * Row linking a note type to a note concept, holding the code and name of each side next to their
 * ids.
 */
namespace Miratix.Business.Credito
{
    public class NotaTipoConcepto
    {
        #region IdNotaTipoConcepto
        /// <summary>
        /// Id of the link row itself, distinct from IdNotaTipo and IdNotaConcepto.
        /// </summary>
        public int IdNotaTipoConcepto { get; set; }
        #endregion

        #region IdNotaTipo
        public int IdNotaTipo { get; set; }
        #endregion

        #region IdNotaConcepto
        public int IdNotaConcepto { get; set; }
        #endregion

        #region CodigoTipo
        public string CodigoTipo { get; set; }
        #endregion

        #region NombreTipo
        public string NombreTipo { get; set; }
        #endregion

        #region CodigoConcepto
        public string CodigoConcepto { get; set; }
        #endregion

        #region NombreConcepto
        public string NombreConcepto { get; set; }
        #endregion
    }
}
