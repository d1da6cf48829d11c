/*
 * Base for addenda converters; by default loading does nothing and CreateInstance returns null.
 */
using System.Xml;

namespace Miratix.Business.Contabilidad
{
    public abstract class AdendaConverter
    {
        public virtual void CargarAdenda(Addenda adenda, XmlElement xmlElement, XmlNamespaceManager ns) { }

        public virtual Addenda CreateInstance() { return null; }
    }
}
