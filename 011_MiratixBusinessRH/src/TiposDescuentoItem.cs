/*
 * Plain item with an id, a code, a name, an active flag and a status string; no member is
 * initialized.
 */
namespace Miratix.Business.RH
{
	public class TiposDescuentoItem
	{
		public int ID { get; set; }

		public string Codigo { get; set; }

		public string Nombre { get; set; }

		public bool Activo { get; set; }

		public string Estatus { get; set; }
	}
}
