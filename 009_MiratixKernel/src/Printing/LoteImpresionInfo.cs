/*
 * Plain data holder for one print batch as returned by LoteImpresionFacade.Create and GetDetail;
 * it has only auto-properties and no logic.
 */
using Newtonsoft.Json;
using System;

namespace Miratix.Kernel.Printing
{
    public class LoteImpresionInfo
    {
        #region Propiedades

        public int ID { get; set; }
        public DateTimeOffset Fecha { get; set; }
        public int IdEmpresa { get; set; }
        public int IdSucursal { get; set; }
        public int IdJobQueue { get; set; }
        public int Cantidad { get; set; }
        public string Archivos { get; set; }
        public int IdUsuario { get; set; }
        public string Referencia { get; set; }
        #endregion
    }
}
