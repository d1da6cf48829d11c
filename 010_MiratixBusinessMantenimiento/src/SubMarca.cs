/*
 * A tracked sub-brand row with its ids, name, account, status and active flag. The empty
 * constructor leaves every property at its default value.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
	#region Submarca
	public class SubMarca : TrackableItem
	{
		#region "Constructor"
		
		public SubMarca()
		{
		}
		#endregion
		
		#region "Property"
		
		public int ID { get; set; }

		public int IdSubMarca { get; set; }
		
		public string Nombre { get; set; }
		
		public int IdCuenta { get; set; }
		
		public string Estatus { get; set; }
		
		public bool Activo { get; set; }

		#endregion
	}
	#endregion
}
