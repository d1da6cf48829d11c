namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Codes start at 1, so default value 0 matches no member.
    /// </summary>
    public enum ServicioTipo { Automotriz = 1, Industrial = 2, Refrigeracion = 3, Informatica = 4 }
}
