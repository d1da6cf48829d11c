/*
 * Carries one finiquito authorization between the RH services and JSON. OptOut serializes every
 * public property, and the constructor sets the four text fields to empty strings, so a new
 * instance has no null text.
 */
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class FiniquitoAutorizacionInfo
    {
        public FiniquitoAutorizacionInfo()
        {
            this.Autoriza = string.Empty;
            this.ClaseNomina = string.Empty;
            this.Compania = string.Empty;
            this.Elabora = string.Empty;
        }

        public int IdFiniquitoAutorizacion { get; set; }
        public int IdClaseNomina { get; set; }
        public int IdUsuarioElabora { get; set; }
        public string Autoriza { get; set; }
        public string ClaseNomina { get; set; }
        public string Compania { get; set; }
        public string Elabora { get; set; }
    }
}
