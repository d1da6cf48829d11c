/*
 * One row of an area's turnos; UpdateTurnos saves only those marked Selected.
 */
namespace Miratix.Business.Inventario
{
    public class TurnoItem
    {
        public TurnoItem()
        {
        }

        public int IdArea { get; set; }
        public int IdTurno { get; set; }
        public string Nombre { get; set; }
        public bool Selected { get; set; }
    }
}
