/*
 * Holds a unit of measure catalog record: name, abbreviation, unit type as id and object, base
 * flag, factor, fiscal category as id and object, and fractionable and package flags.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Inventario
{
    public class UnidadMedidaInfo : CatalogInfo
    {
        #region Propiedades
        public string Nombre { get; set; }
        public string Abreviatura { get; set; }
        public int IdUnidadMedidaTipo { get; set; }
        [JsonProperty]
        public UnidadMedidaTipoInfo TipoUnidad { get; internal set; }
        public bool Base { get; set; }
        public decimal Factor { get; set; }
        public int IdCategoriaFiscal { get; set; }
        public CategoriaUnidadesMedidaInfo CategoriaFiscal { get; internal set; }
        public bool Fraccionable { get; set; }
        public bool Paquete { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Both nested objects are created here and have internal setters, so callers outside the
        /// assembly cannot replace them and start with non-null TipoUnidad and CategoriaFiscal;
        /// Abreviatura stays null until set.
        /// </summary>
        public UnidadMedidaInfo()
        {
            TipoUnidad = new UnidadMedidaTipoInfo() ;
            Nombre = string.Empty;
            CategoriaFiscal = new CategoriaUnidadesMedidaInfo();
        }
        #endregion
    }
}
