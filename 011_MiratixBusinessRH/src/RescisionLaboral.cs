/*
 * A termination type returned by the facade's LoadRescisiones, with an id and a Descripcion that
 * starts empty.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
     public class RescisionLaboral
    {
        public int IdRescisionLaboral
        {
            get; set;
        }

        public string Descripcion
        { get; set; }
        public RescisionLaboral()
        {
            Descripcion = string.Empty;
        }


}
}
