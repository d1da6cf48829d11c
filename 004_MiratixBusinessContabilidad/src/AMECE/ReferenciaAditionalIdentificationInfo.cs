/*
 * Two small string pairs: one tags an identification with a type and a reference, and the other
 * links a payment code to a reference.
 */
using System;

namespace Miratix.Business.Contabilidad.AMECE
{
    public class ReferenciaAditionalIdentificationInfo
    {
        public string Type { get; set; }
        public string Referencia { get; set; }
    }

    public class ReferenciaPagoInfo
    {
        public string Codigo { get; set; }
        public string Referencia { get; set; }
    }
}
