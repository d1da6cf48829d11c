using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region SistemaOperativoInfo

	/// <summary>
	/// Represents the business entity with the information of the list Sistemas Operativos.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class SistemaOperativoInfo : CatalogInfo
	{
		#region Constructors

		/// <summary>
		/// Nombre starts empty. IdCuenta defaults to 0 until it is assigned.
		/// </summary>
		public SistemaOperativoInfo()
		{
			Nombre = string.Empty;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Obtiene y establece el Nombre del Sistema Operativo
		/// </summary>
		public string Nombre { get; set; }

		/// <summary>
		/// Obtiene y establece el ID de la Cuenta del Sistema Operativo
		/// </summary>
		public int IdCuenta { get; set; }
		#endregion

	}
	#endregion
}
