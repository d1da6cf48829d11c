/*
 * Trackable link between a user id and a department id, with the department object attached.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
	public class DepartamentoAcceso : TrackableItem
	{
		public int IdUsuario { get; set; }

		public int IdDepartamento { get; set; }

		/// <summary>
		/// Only code in this assembly can replace it; the constructor gives an empty
		/// DepartamentoInfo.
		/// </summary>
		public DepartamentoInfo Departamento { get; internal set; }

		public DepartamentoAcceso()
		{
			Departamento = new DepartamentoInfo();
		}
	}
}
