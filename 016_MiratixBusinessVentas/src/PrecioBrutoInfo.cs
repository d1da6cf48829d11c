/*
 * Pairs a gross price amount with the currency it is expressed in.
 */
using Miratix.Business.Contabilidad;
using System;

namespace Miratix.Business.Ventas
{
    public class PrecioBrutoInfo
    {
        public Decimal Importe { get; set; }

        public DivisaInfo Divisa { get; set; }
    }
}
