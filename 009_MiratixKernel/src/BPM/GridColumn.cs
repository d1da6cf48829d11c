/*
 * A tracked definition of one grid column bound to a field: its header, width, format, integer
 * column type, read-only flag, alignment, option-source members and display order.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class GridColumn : TrackableItem
    {
        /// <summary>
        /// These are private, so outside this class Type is just an integer; for example 1 is the
        /// text column set by the constructor and 7 is a date column.
        /// </summary>
        private class ColumnType
        {
            public const int TEXT_COLUMN = 1;
            public const int BUTTON_COLUMN = 2;
            public const int CHECKBOX_COLUMN = 3;
            public const int EDIT_COLUMN = 4;
            public const int COMBOBOX_COLUMN = 5;
            public const int NUMERIC_COLUMN = 6;
            public const int DATE_COLUMN = 7;
        }

        public int IdCampo { get; set; }
        public string Header { get; set; }
        public int Width { get; set; }
        public string Format { get; set; }
        public int Type { get; set; }
        public bool ReadOnly { get; set; }
        public string HorizontalAlignment { get; set; }
        public string OptionsMember { get; set; }
        public string OptionsText { get; set; }
        public string OptionsValue { get; set; }
        public int Order { get; set; }
        public CampoInfo Field { get; set; }

        /// <summary>
        /// The defaults give a text column 100 wide, left-aligned, not read-only and at order 0,
        /// with empty strings; Field and IdCampo stay at null and zero.
        /// </summary>
        public GridColumn() : base()
        {
            Header = string.Empty;
            Width = 100;
            Format = string.Empty;
            Type = ColumnType.TEXT_COLUMN;
            HorizontalAlignment = "left";
            OptionsMember = string.Empty;
            OptionsText= string.Empty;
            OptionsValue= string.Empty;
            Order = 0;
        }
    }
}
