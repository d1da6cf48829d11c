namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Codes start at 1; Desconocido (0) is the value of an unset service type.
    /// </summary>
    public enum ServicioTipo { Desconocido = 0, Automotriz = 1, Industrial = 2, Refrigeracion = 3, Informatica = 4 }
}
