/*
 * Holds one Concepto record: name, account id and a list of ImpuestoAsignacionInfo entries, all
 * serialized by Newtonsoft.Json.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Tesoreria
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ConceptoInfo : CatalogInfo
    {
        public ConceptoInfo()
        {
            Nombre = String.Empty;
            // The list starts empty, so callers can add to it or loop over it without a null
            // check.
            Impuestos = new List<ImpuestoAsignacionInfo>();
        }
        public string Nombre
        {
            get;
            set;

        }

        public int IdCuenta
        {
            get;
            set;

        }

        public List<ImpuestoAsignacionInfo> Impuestos
        {
            get;
            set;
        }

    }


}
