/*
 * Detail line that links a document to a payroll receipt by the receipt's id and date.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;

namespace Miratix.Business.RH
{
    public class ReciboNominaAdamDetail : DocumentDetail
    {
        public string IdReciboNomina { get; set; }
        public DateTime FechaReciboNomina { get; set; }
    }
}
