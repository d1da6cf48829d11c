/*
 * Holds the definition of one field: its data type, length, occurrence counts and numeric limits,
 * its validation and correlation expressions, its dataset binding and its path strings. It also
 * nests under a parent through its HierarchyInfo base. The constructor fills every string, list
 * and object property declared here, so a new instance has none of them null. GetMemberPath joins
 * the member path and the XML tag into one dotted path.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// With JsonObject and no member attributes, Json.NET serializes every public property,
    /// including the nested Dataset, TipoDato and Parametros objects.
    /// </summary>
    [JsonObject]
    public class CampoInfo : HierarchyInfo<CampoInfo>
    {
        /// <summary>
        /// Ties a named parameter to a source field, held both as an id and as an object; the
        /// constructor sets only Nombre, so CampoOrigen is null until someone assigns it.
        /// </summary>
        public class Parametro
        {
            public int IdParametro { get; set; }
            public string Nombre { get; set; }
            public int IdCampoOrigen { get; set; }
            public CampoInfo CampoOrigen { get; set; }

            public Parametro()
            {
                Nombre = string.Empty;
            }
        }

        public int IdDocumento { get; set; }
        public int Version { get; set; }
        public string Etiqueta { get; set; }
        public string XmlTag { get; set; }
        public string NombreLargo { get; set; }
        public int IdTipoDato { get; set; }
        public long Longitud { get; set; }
        public int IdDataset { get; set; }
        /// <summary>
        /// The internal setters on this and on XmlPath, ClassPath, MemberPath, TipoDato and
        /// Parametros let only code in this assembly replace the value; other callers can only read
        /// it.
        /// </summary>
        public DatasetInfo Dataset { get; internal set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public bool ComplexType { get; set; }
        public string XmlPath { get; internal set; }
        public string ClassPath { get; internal set; }
        public string MemberPath { get; internal set; }
        public bool Coleccion { get; set; }
        public int OcurrenciaMinima { get; set; }
        public int OcurrenciaMaxima { get; set; }
        public decimal LimiteInferior { get; set; }
        public decimal LimiteSuperior { get; set; }
        public string RegularExpression { get; set; }
        public int CampoCorrelacion { get; set; }
        public string ExpresionCorrelacion { get; set; }
        public string ExpresionValidacion { get; set; }
        public TipoDatoInfo TipoDato { get; internal set; }
        public List<Parametro> Parametros { get; internal set; }
        public int Referencia { get; set; }

        /// <summary>
        /// With MemberPath "Cliente.Direccion" and XmlTag "Calle" the result is
        /// "Cliente.Direccion.Calle"; with the empty MemberPath set by the constructor it is just
        /// "Calle", with no leading dot.
        /// </summary>
        public string GetMemberPath()
        {
            if (MemberPath != string.Empty)
                return MemberPath + "." + XmlTag;
            else
                return XmlTag;
        }

        public CampoInfo() : base()
        {
            Etiqueta = string.Empty;
            XmlTag = string.Empty;
            NombreLargo = string.Empty;
            DisplayMember = string.Empty;
            ValueMember = string.Empty;
            ClassPath = string.Empty;
            MemberPath = string.Empty;
            XmlPath = string.Empty;
            ExpresionValidacion = string.Empty;
            RegularExpression = string.Empty;
            ExpresionCorrelacion = string.Empty;
            TipoDato = new TipoDatoInfo();
            Parametros = new List<Parametro>();
            Dataset = new DatasetInfo();
        }
    }
}
