/*
 * A decimal value per company, worker and Secuencia number. Compania and Trabajador start empty,
 * so a new instance never serializes them as null.
 */
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class Variable
    {
        public string Compania
        {
            get; set;
        }
        
        public string Trabajador
        {
            get; set;
        }
        
        public int Secuencia
        {
            get; set;
        }
        
        public decimal VariableTrabajador
        {
            get; set;
        }

        public Variable()
        {
            Compania = string.Empty;
            Trabajador = string.Empty;
        }
    }
}
