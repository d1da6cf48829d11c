/*
 * Holds one node of the concept hierarchy, adding Afectador and a read-only Operador to
 * HierarchyInfo; Operador is backed by the internal field _Operador, which only code in this
 * assembly, such as ConceptoService.GetDetail, can set.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [Serializable()]
    public class ConceptoInfo : HierarchyInfo<ConceptoInfo>
    {
        #region Internal Fields
        internal String _Operador;
        #endregion
        /// <summary>
        /// Identificador del tipo de afectador.
        /// </summary>

        #region Properties
        public String Afectador { get; set; }

        public String Operador { get { return _Operador; } }

        #endregion

        #region Constructors
        public ConceptoInfo() : base()
        {
            Afectador = String.Empty;
        }
        #endregion
    }
}
