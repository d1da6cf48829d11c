namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto CorteInfo
    /// </summary>
    [System.Serializable()]
    public class CorteInfo
    {
        #region IdCaja

        /// <summary>
        /// Caja a la que corresponde el corte
        /// </summary>
        public int IdCaja { get; set; }

        #endregion IdCaja

        #region IdCajero

        /// <summary>
        /// Id del cajero
        /// </summary>
        public int IdCajero { get; set; }
        #endregion IdCajero

        #region FechaApertura

        /// <summary>
        /// Fecha de Apertura
        /// </summary>
        public System.DateTime FechaApertura { get; set; }

        #endregion

        #region FechaCierre

        /// <summary>
        /// Fecha de cierre
        /// </summary>
        public System.DateTime FechaCierre { get; set; }

        #endregion

        #region Cerrado

        /// <summary>
        /// Estatus del corte (abierto/cerrado)
        /// </summary>
        public bool Cerrado { get; set; }

        #endregion
    }
}
