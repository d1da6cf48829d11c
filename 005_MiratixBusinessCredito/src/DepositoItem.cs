/*
 * Carries a short list entry: an id and a name plus status and workflow tag strings, all null
 * until assigned.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using DataMember = Newtonsoft.Json.JsonPropertyAttribute;

namespace Miratix.Business.Credito
{
    public class DepositoItem
    {
        public string Id {get;set;}
        public string Nombre { get; set; }
        public string status { get; set; }
        public string workflowTag { get;set;}

        public DepositoItem()
        {}
    }
}
