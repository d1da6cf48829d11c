namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Pre-registro de un cliente desde el portal (Sales.ClientesPreRegistro); IdCliente y FechaRegistro
    /// se llenan al marcarlo como registrado (PreRegistroMarcar).
    /// </summary>
    public class ClientePreRegistro
    {
        public int IdPreRegistro { get; set; }
        public System.DateTime Fecha { get; set; }
        public string RFC { get; set; }
        public string NombreComercial { get; set; }
        public string RazonSocial { get; set; }
        public string Correo { get; set; }
        public string Password { get; set; }
        public int IdCliente { get; set; }
        public System.DateTime FechaRegistro { get; set; }
        public ClientePreRegistro() { }
    }
}
