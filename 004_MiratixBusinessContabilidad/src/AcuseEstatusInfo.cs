/*
 * Holds the status and description for an acuse code. A new instance starts as an error with an
 * empty status and a "code not defined" description, so it reads as a failure until a known code
 * overwrites all three fields.
 */
namespace Miratix.Business.Contabilidad
{
    public class AcuseEstatusInfo
    {
        public string Estatus { get; set; }
        public string Descripcion { get; set; }
        public bool Error { get; set; }

        public AcuseEstatusInfo()
        {
            this.Estatus = string.Empty;
            this.Descripcion = "Código del SAT no definido";
            this.Error = true;
        }

    }
}
