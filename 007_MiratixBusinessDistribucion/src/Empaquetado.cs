using System;

namespace Miratix.Business.Schemas
{
    /// <summary>
    /// Una cantidad en cajas (unidad del producto) repartida en cajas completas y unidades sueltas, con el
    /// factor de unidades por caja. Ej.: 2.5 cajas de factor 12 son 2 cajas y 6 unidades.
    /// </summary>
    public class Empaquetado
    {
        public Empaquetado(decimal cantidad, decimal factor)
        {
            Cajas = Math.Truncate(cantidad);
            Unidades = Math.Round((cantidad - Cajas) * factor, 0);
        }

        public decimal Cajas { get; private set; }
        public decimal Unidades { get; private set; }
    }
}
