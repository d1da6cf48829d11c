/*
 * A plain holder for three strings that are all null until assigned.
 */
using Newtonsoft.Json;
using System;

namespace Miratix.Business.Compras
{
    public class PresupuestoItem
    {
        
        public String Id { get; set; }

        public String Nombre { get; set; }

        public String WorkFlowStepTag { get; set; }

    }
}
