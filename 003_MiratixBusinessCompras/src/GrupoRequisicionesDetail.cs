/*
 * A document detail line that links a requisition group to one requisition by its identifier and
 * date.
 */
using System;
using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Compras
{
    public class GrupoRequisicionesDetail : DocumentDetail
    {

        public string IdRequisicion { get; set; }
        public DateTime FechaRequisicion { get; set; }

        public GrupoRequisicionesDetail()
        {
            this.IdRequisicion = string.Empty;

        }

    }
}
