/// <summary>
/// The explicit values start at 1, so 0 is not a defined member.
/// </summary>
public enum EventLogType
{
    Information = 1,
    Warning = 2,
    Error = 3,
    // Mensajes de depuración (los usan los transpiladores de Crédito, Inventario y Tesorería)
    Debug = 4
}
