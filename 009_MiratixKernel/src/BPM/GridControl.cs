/*
 * A form control that carries an ordered list of grid columns.
 */
using Miratix.Data;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Miratix.Kernel.BPM
{
    public class GridControl : FormControl
    {
        public List<GridColumn> Columns { get; set; }

        public GridControl()
        {
            // Starts empty, so columns can be added without a null check.
            Columns = new List<GridColumn>();
        }
    }
}
