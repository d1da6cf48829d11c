/*
 * Carries one stock article's id, code, name and standard cost, with change tracking inherited
 * from TrackableItem.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Inventario
{
    public class ArticuloCostoEstandar : TrackableItem
    {

        #region Properties
        public int IdArticuloStock { get; set; }
        public String Codigo { get; set; }
        public String Nombre { get; set; }
        public Decimal CostoEstandar { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Gives a blank record id 0, cost 0 and empty rather than null strings.
        /// </summary>
        public ArticuloCostoEstandar()
        {
            IdArticuloStock = 0;
            Codigo = string.Empty;
            Nombre = string.Empty;
            CostoEstandar = decimal.Zero;
        }
        #endregion

    }
}
