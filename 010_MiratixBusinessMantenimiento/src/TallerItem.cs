/*
 * A workshop summary row with id, code, name, active flag and status. Unlike RefaccionArticulo and
 * SubMarca, it does not derive from TrackableItem.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
	#region TallerItem
	public class TallerItem 
	{
		#region "Constructor"
		
		public TallerItem()
		{
		}
		#endregion
		
		#region "Property"
		
		public int IdTaller { get; set; } 
		
		public string Codigo { get; set; }
		
		public string Nombre { get; set; }
		
		public bool activo { get; set; }
		
		public string Estatus { get; set; }

		#endregion
	}
	#endregion
}
