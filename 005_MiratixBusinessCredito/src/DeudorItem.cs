/*
 * Debtor row implementing ICatalogItem, carrying code, name, loan debt, active flag, status text
 * and branch name.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto DeudorItem
    /// </summary>
    public class DeudorItem : ICatalogItem
    {
        #region Propiedades
        public int ID { get; set; }

        public string Codigo { get; set; }

        public string Nombre { get; set; }

        /// <summary>
        /// Outstanding loan balance of the debtor.
        /// </summary>
        public decimal AdeudoPrestamo { get; set; }

        public bool Activo { get; set; }
        
        public string Estatus { get; set; }
        
        public string Sucursal { get; set; }

        #endregion
    }
}
