/*
 * Flat catalog-row form of a field. It has the ICatalogItem members and Activo and Estatus, plus
 * the same properties as CampoInfo, except that TipoDato is a TipoDatoItem. Parametros reuses the
 * CampoInfo.Parametro type. There is no constructor, so strings, lists and objects start null,
 * unlike on CampoInfo.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Kernel.BPM
{
    public class CampoItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Etiqueta { get; set; }
        public string XmlTag { get; set; }
        public string NombreLargo { get; set; }
        public int IdTipoDato { get; set; }
        public long Longitud { get; set; }
        public int IdDataset { get; set; }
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
        public TipoDatoItem TipoDato { get; internal set; }
        public List<CampoInfo.Parametro> Parametros { get; internal set; }
        public int Referencia { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}
