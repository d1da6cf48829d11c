/*
 * In-memory table layout returned by ReportFacade.LoadTable: columns that carry cell styling, rows
 * made of cells, and the source data attached to each row.
 */
using System;
using System.Collections.Generic;

namespace Miratix.Business.Analytic
{
    public class CellInfo : ICloneable
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public string Background { get; set; }
        public string Color { get; set; }
        public FontInfo Font { get; set; }
        public int TextAlign { get; set; }
        public bool Visible { get; set; }
        public string Formato { get; set; }
        public string Text { get; set; }
        public int Index { get; set; }

        public CellInfo()
        {
            this.Width = -1;
            this.Height = -2;
            this.Text = string.Empty;
            this.TextAlign = -1;
            this.Font = new FontInfo();
        }

        /// <summary>
        /// The copy is made field by field and then given its own FontInfo clone, so changing the
        /// copy's font leaves the original untouched. Other reference members are shared between
        /// the two.
        /// </summary>
        public virtual Object Clone()
        {
            CellInfo info = this.MemberwiseClone() as CellInfo;
            if(info.Font != null) info.Font = info.Font.Clone() as FontInfo;

            return info;
        }
    }

    public class ColumnInfo : CellInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// This Index hides CellInfo.Index, so code that treats a ColumnInfo as a CellInfo reads
        /// and writes a separate value.
        /// </summary>
        public int Index { get; set; }
        public Object View { get; set; }
        /// <summary>
        /// The inherited Clone copies CellRow and View as references only, so a cloned column
        /// shares them with the original.
        /// </summary>
        public CellInfo CellRow { get; set; }

        public ColumnInfo() { }
    }

    public class RowInfo
    {
        public List<CellInfo> Cells { get; set; }
        public object Data { get; set; }
        public int DataIndex { get; set; }

        public RowInfo()
        {
            this.Cells = new List<CellInfo>();
        }
    }

    public class TableInfo
    {
        public List<ColumnInfo> Columns { get; set; }
        public List<RowInfo> Rows { get; set; }
        private List<object> Data;

        public TableInfo()
        {
            this.Columns = new List<ColumnInfo>();
            this.Rows = new List<RowInfo>();
            this.Data = new List<object>();
        }
    }
}
