/*
 * Holds the distribution-side view of a client, serialized by Json.NET with every public member
 * included. It implements IClasificable through its Clasificaciones list. It also embeds the
 * sales-side record of the same simple name from Miratix.Business.Ventas. The constructor fills
 * every string with an empty value and creates both object members, so a new instance has no null
 * references until a setter replaces them.
 */
using System.Collections.Generic;
using Miratix.Business.Ventas;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ClienteInfo : CatalogInfo, IClasificable
    {        

        #region Constructors
        public ClienteInfo() { 
            CodigoBarras = string.Empty;
            Atiende = string.Empty;
            TipoBonificacion = string.Empty;
            Referencia = string.Empty;
            AltaOrigen = string.Empty;

            Clasificaciones = new List<ClasificacionValor>();
            // The full namespace is required here: a bare ClienteInfo would mean this class, and
            // the constructor would then call itself until the stack overflows.
            ClienteVentas = new Miratix.Business.Ventas.ClienteInfo();
        }
        #endregion

        #region Propiedades
        /// <summary>
        /// Nothing in this class keeps IdClienteVentas equal to the id inside ClienteVentas, so
        /// code that changes one has to set the other.
        /// </summary>
        public int IdClienteVentas { get; set; }
        public string CodigoBarras { get; set; }
        public string Atiende { get; set; }
        public bool ManejaPaquetes { get; set; }
        public int IdClienteCategoria { get; set; }
        public int IdGrupoBeneficio { get; set; }
        public int IdGama { get; set; }
        public int IdCelula { get; set; }        
        public decimal PorcBonificacion { get; set; }
        public decimal SaldoBonificacion { get; set; }
        public string TipoBonificacion { get; set; }
        public bool AutVale { get; set; }
        public bool AutDescVale { get; set; }
        public bool AutDoctos { get; set; }
        public int IdReferencia { get; set; }
        public string Referencia { get; set; }
        public string AltaOrigen { get; set; }
        public int IdCuentaContable { get; set; }

        /// <summary>
        /// Fully qualified for the same name clash as in the constructor.
        /// </summary>
        public Miratix.Business.Ventas.ClienteInfo ClienteVentas { get; set; }
        public List<ClasificacionValor> Clasificaciones { get; set; }
        #endregion
    }
}
