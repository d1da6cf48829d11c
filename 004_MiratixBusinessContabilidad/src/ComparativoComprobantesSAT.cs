using System;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// IdStatus is 1 while the report is being built and 2 once it is done. FileServer is empty
    /// until then.
    /// </summary>
    public class ComparativoComprobantesSAT
    {
        public int IdProgramacion { get; set; }
        public DateTime Fecha { get; set; }
        public int IdStatus { get; set; }
        public string FileServer { get; set; }
    }
}
