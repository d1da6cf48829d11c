using System.Collections;
using System.Collections.Generic;

namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Colección de objetos
    /// </summary>
    public class ReportObjectCollection : SortedList<ReportObject, ReportObject>
    {
    }
}
