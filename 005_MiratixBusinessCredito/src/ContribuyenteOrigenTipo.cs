namespace Miratix.Business.Credito
{
    /// <summary>
    /// Origen del contribuyente (Contribuyente.IdContribuyenteOrigen): 2 proveedores, 3 deudores y 5 empleados
    /// se asignan con su número en Compras, Crédito y RH; los grupos de deudores van entre deudores y empleados.
    /// </summary>
    public enum ContribuyenteOrigenTipo
    {
        GruposDeudores = 4
    }
}
