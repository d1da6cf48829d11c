namespace Miratix.Business.Contabilidad.WalMart
{
    /// <summary>
    /// Comprador o proveedor de la addenda WalMart: razón social, RFC, domicilio y código EAN (GLN).
    /// </summary>
    public class EntidadInfo
    {
        public string RFC { get; set; }
        public string RazonSocial { get; set; }
        public string Calle { get; set; }
        public string NumExt { get; set; }
        public string Colonia { get; set; }
        public string Localidad { get; set; }
        public string Estado { get; set; }
        public string CodigoPostal { get; set; }
        public string EAN { get; set; }
    }
}
