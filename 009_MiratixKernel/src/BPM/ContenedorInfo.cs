/*
 * A layout container of a form, nested through its HierarchyInfo base and marked serializable. It
 * holds the form id, three type strings, a column count and the controls placed in it. The
 * constructor sets the strings to empty and the control list to a new empty list.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Kernel.BPM
{
    [System.Serializable]
    public class ContenedorInfo : HierarchyInfo<ContenedorInfo>
    {
        public int IdFormulario { get; set; }
        public string Tipo { get; set; }
        public string TipoContenedor { get; set; }
        public string TipoSeccion { get; set; }
        public int Columnas { get; set; }
        /// <summary>
        /// Because the list is typed to the base class FormControl, it can also hold subclasses
        /// such as CarouselControl or MultiPointMap.
        /// </summary>
        public List<FormControl> Controles { get; set; }

        public ContenedorInfo() : base()
        {
            Tipo = string.Empty;
            TipoContenedor = string.Empty;
            TipoSeccion = string.Empty;
            Controles = new List<FormControl>();
        }
    }
}
