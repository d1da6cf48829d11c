/*
 * Purchasing settings for a company: sender ids, a POP mailbox for receiving CFD documents, an
 * account, budget and order formats, a fiscal-year type and two workflow step ids. It wraps the
 * kernel security company as EmpresaBase.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EmpresaInfo : CatalogInfo
    {
        public int IdRemitentePortal { get; set; }
        public int IdRemitenteOrdenes { get; set; }
        public string CorreoRecepcionCFD { get; set; }
        public string ServidorPopCFD { get; set; }
        public int PuertoPopCFD { get; set; }
        public string PasswordPopCFD { get; set; }
        public int IdCuenta { get; set; }
        public int IdFormatoPresupuesto { get; set; }
        public int IdFormatoOrden { get; set; }
        public int IdEjercicioTipo { get; set; }
        public int IdWorkflowStepRequisicionOrdenar { get; set; }
        public int IdWorkflowStepOrdenRecibir { get; set; }
        /// <summary>
        /// Serialized through its internal setter via [JsonProperty]. The constructor gives it a
        /// fresh kernel EmpresaInfo, so it is not null on a new instance.
        /// </summary>
        [JsonProperty]
        public Kernel.Security.EmpresaInfo EmpresaBase { get; internal set; }

        public EmpresaInfo()
        {
            CorreoRecepcionCFD = string.Empty;

            ServidorPopCFD = string.Empty;

            PasswordPopCFD = string.Empty;

            EmpresaBase = new Kernel.Security.EmpresaInfo();
        }
    }
}
