/*
 * Holds pairs of an RFC and a time percentage, and a collection class that wraps a list of them
 * and starts empty.
 */
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad.Nomina
{
    public class SubContratacionInfo
    {
        public string RfcLabora { get; set; }
        public decimal PorcentajeTiempo { get; set; }
    }
    public class SubContratacionInfoCollection
    {
        public List<SubContratacionInfo> SubContrataciones { get; set; }
        public SubContratacionInfoCollection() { SubContrataciones = new List<SubContratacionInfo>(); }
    }
}
