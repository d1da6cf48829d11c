/*
 * Pairs a computed amount with a debtor id and a debtor-group id. The constructor sets all three
 * to zero, which are already their default values.
 */
namespace Miratix.Business.Credito
{
    public class ImporteCalculado
    {
        public decimal importeCalculado { get; set; }
        public int idDeudor { get; set; }
        public int idGrupoDeudor { get; set; }

        public ImporteCalculado()
        {
            importeCalculado = decimal.Zero;
            idDeudor = 0;
            idGrupoDeudor = 0;
        }
    }
}
