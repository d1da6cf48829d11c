/*
 * Carries an event id, a name and a source job id; Nombre starts null.
 */
namespace Miratix.Business.RH
{
	public class ChecadorEventoInfo
	{
		public int IdChecadorEvento { get; set; }

		public string Nombre { get; set; }

		public int IdJobOrigen { get; set; }

		public ChecadorEventoInfo()
		{
		}
	}
}
