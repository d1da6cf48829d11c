using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Translator
{
    /// <summary>Clase fachada para la gestión de los datasets</summary>
    public class DatasetFacade : CatalogFacade<DatasetInfo, DatasetService>
    {
        #region Constructores
        /// <summary>Constructor de la clase</summary>
        public DatasetFacade() : base(new DatasetService()) { }
        #endregion
    }
}
