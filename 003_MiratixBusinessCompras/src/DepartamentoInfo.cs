/*
 * Department catalog record tied to a cash box, an account, a cost center and a budget type.
 * DepartamentoItem is the flat row shape used for catalog lists, with a status text and the budget
 * type's description.
 */
using Miratix.Business.Tesoreria;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class DepartamentoInfo : CatalogInfo
    {
        public DepartamentoInfo()
        {
            Nombre = string.Empty;

			TipoPresupuesto = string.Empty;

            Caja = new CajaInfo();
        }

        public string Nombre { get; set; }

        public int IdCaja { get; set; }

		public string TipoPresupuesto { get; set; }

		public bool CapturaDetallada { get; set; }

        public int IdCuenta { get; set; }

        public int IdCentroCosto { get; set; }

        /// <summary>
        /// [JsonProperty] lets Json.NET set Caja through its internal setter when deserializing.
        /// Outside this assembly it can only be read, and it starts as an empty CajaInfo.
        /// </summary>
        [JsonProperty]
        public CajaInfo Caja { get; internal set; }
    }

	public class DepartamentoItem : ICatalogItem
	{
		public int ID { get; set; }

		public string Codigo { get; set; }

		public string Nombre { get; set; }

		public string TipoPresupuesto { get; set; }

		public bool CapturaDetallada { get; set; }

		public string descripcionTipoPresupuesto { get; set; }

		public bool Activo { get; set; }

		public string Estatus { get; set; }

		public DepartamentoItem()
		{
		}
	}
}
