using System;
namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Objeto de informe
    /// </summary>
    public abstract class ReportObject : IComparable<ReportObject>
    {
        /// <summary>
        /// Columna en que se colocará el objeto
        /// </summary>
        public int Column
        {
            // Zero-based column where the object starts on its line.
            get;
            set;
        }

        /// <summary>
        /// Línea en que se colocará el objeto
        /// </summary>
        public int Line
        {
            get;
            set;
        }

        /// <summary>
        /// Longitud que tendrá el objeto
        /// </summary>
        public int Lenght
        {
            get;
            set;
        }

        /// <summary>
        /// Alineación del texto
        /// </summary>
        public Alignment TextAlign
        {
            get;
            set;
        }

        /// <summary>
        /// Compara un objeto con otro
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        int IComparable<ReportObject>.CompareTo(ReportObject obj)
        {

            // Orders by line then column; SortedList relies on this, so equal positions count as
            // the same key.
            if (obj.Line == this.Line)
                return Column.CompareTo(obj.Column);
            else
                return Line.CompareTo(obj.Line);

        }

    }
}
