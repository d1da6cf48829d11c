namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Representa la informacion de los folios de los CFD que se van a cancelar
    /// </summary>
    public class AcuseFolioInfo
    {
        public int IdAcuseFolio{ get; set; }
        public int IdAcuse{ get; set; }
        public string Folio{ get; set; }
        public string Estatus { get; set; }

        public AcuseFolioInfo()
        {
            this.Folio = string.Empty;
            this.Estatus = string.Empty;
        }
    }
}
