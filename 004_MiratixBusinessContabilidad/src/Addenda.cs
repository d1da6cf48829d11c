/*
 * Abstract base whose virtual hooks do nothing by default: CreateAdenda and LoadInfo are empty,
 * and GetXsd returns null unless overridden.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public abstract class Addenda
    {
        public virtual void CreateAdenda(System.Xml.XmlDocument xmlDoc, System.Xml.XmlElement xmlAdenda, string ns) { }

        public virtual void LoadInfo(ComprobanteFiscalInfo comprobante) { }

        public virtual string GetXsd()
        {
            return null;
        }
    }
}
